using UnityEngine;

public class BuildingUpgradeUnlockVC : NetworkObject
{
	[HideInInspector]
	public Building bldg;

	public void OpenVC()
	{
		gameObject.SetActive(true);
	}
}
