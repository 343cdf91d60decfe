// Stand-in for Vectrosity (Starscene Software): the scripts name only its namespace (`using Vectrosity;`).
namespace Vectrosity
{
	static class VectorLine { }
}
