namespace TG
{
	/// <summary>
	/// The values are explicit and not contiguous, so adding or renumbering entries must keep them.
	/// </summary>
	public enum ACHIEVEMENT
	{
		사령관 = 0,	// command center level (GameMainUI checks it when a building is done)
		전랑 = 1,		// battles won
		정복자 = 3,	// campaign stars, in percent of 150
		개척자 = 8		// gold mines at level 2 or more (GameMainUI checks it when a building is done)
	}

	public enum BUILDINGMODEL
	{
		GFC = 1
	}
}

namespace TGExtensions { }
namespace TGModel { }
namespace TGem { }
namespace TGNetwork { }
