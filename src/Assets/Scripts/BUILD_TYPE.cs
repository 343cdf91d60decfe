/// <summary>
/// Building categories; CAPITOL, with value 0, is the only member.
/// </summary>
public enum BUILD_TYPE
{
    CAPITOL = 0
}
