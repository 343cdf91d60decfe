/// <summary>
/// Integer codes for the two message box button layouts, OK and OK/Cancel.
/// </summary>
public static class MessageBoxType
{
	public const int OK = 1;
	public const int OK_CANCEL = 3;
}
