using System.Collections.Generic;
using UnityEngine;

public class CommandCenterVC : NetworkObject
{
	[HideInInspector]
	public Building bldg;
	public List<CanvasGroup> otherLabels;

	public void OpenVC()
	{
		g.cc = this;
		gameObject.SetActive(true);
	}

	public void OnTouchModel()
	{
	}

	public void OnTouchModelInfo()
	{
	}
}
