// Stand-in for MKGlowSystem (MK Glow): the scripts name only its namespace (`using MKGlowSystem;`).
namespace MKGlowSystem
{
	static class MKGlow { }
}
