/// <summary>
/// Box layouts for showMessageBox: 1 gives OK only, 3 gives OK and Cancel.
/// </summary>
public static class MessageViewVC
{
	public const int TYPE_OK = 1;
	public const int TYPE_OKCANCEL = 3;
}
