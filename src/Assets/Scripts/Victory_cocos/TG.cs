namespace TG
{
	public enum ACHIEVEMENT
	{
		사령관 = 0,
		전랑 = 1,
		정복자 = 2,
		개척자 = 8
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
