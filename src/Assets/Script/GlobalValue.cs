/// <summary>
/// Named constants for a defence building index and two cell values.
/// </summary>
public static class GlobalValue
{
	public enum DEFENCE_BUILDING_INDEX { INVISIBLE = 16 }
	public enum CELL_VALUE { BASE = 0, BOMB = 2 }
}
