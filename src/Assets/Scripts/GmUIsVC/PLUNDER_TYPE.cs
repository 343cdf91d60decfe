/// <summary>
/// Indexes text_defence_penalty for the resources lost in a failed defence.
/// </summary>
public enum PLUNDER_TYPE
{
	GOLD,
	IRON,
	DOCTOR
}
