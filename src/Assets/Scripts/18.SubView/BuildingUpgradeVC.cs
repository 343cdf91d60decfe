using UnityEngine;

public class BuildingUpgradeVC : NetworkObject
{
	[HideInInspector]
	public Building bldg;

	public void OpenVC()
	{
		gameObject.SetActive(true);
	}
}
