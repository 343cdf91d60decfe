using UnityEngine;

public class UnitLabelManager : MonoBehaviour
{
	public void unitMovingFadeOut()
	{
	}

	public void unitMovingFadeIn()
	{
	}
}
