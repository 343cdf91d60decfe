using UnityEngine;

public class UnitInfoVC : NetworkObject
{
	[HideInInspector]
	public Unit unit;

	public void OpenVC()
	{
		gameObject.SetActive(true);
	}
}
