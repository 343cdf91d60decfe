using UnityEngine;

public class TutorialManager : MonoBehaviour
{
	void Awake()
	{
		g.tutorial = this;
	}

	public void updateView()
	{
	}
}
