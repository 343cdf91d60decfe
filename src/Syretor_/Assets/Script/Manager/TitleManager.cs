public class TitleManager : NetworkObject
{
	public void OnTouchPlay()
	{
	}
}
