using UnityEngine;

public class AllianceVC : NetworkObject
{
	public enum Index_Tab { INFO, CHAT }

	[HideInInspector]
	public Building bldg;

	public void OpenVC(int tab)
	{
		gameObject.SetActive(true);
	}

	public void UpdateView()
	{
	}

	public void JoinAlliance(int idx)
	{
	}

	public void ViewOtherUser(int idx)
	{
	}

	public void SendDoctor(int idx)
	{
	}

	public void BanPlayer(int idx)
	{
	}
}
