using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BomberFactoryFuncVC : NetworkObject
{
	[HideInInspector]
	public Building bldg;

	public List<CurrentProduceContentPointer> current_produce;
	public RectTransform current_produce_scroll_layer;
	public Sprite[] produce_list_sprite;
	public Button button_order;
	public Button button_instant;

	public int FactoryArrIdx;
	public int SelectedBomber = -1;

	public void OpenVC()
	{
		g.bomber_factory_vc = this;
		gameObject.SetActive(true);
	}

	public void SelectBomber(int model, bool same)
	{
	}

	public void CancelFirstBomber()
	{
	}

	public void UpdateTotalCapacity(int value)
	{
	}

	public void UpdateTotalTime(int value)
	{
	}

	public void UpdateTotalCost(int value)
	{
	}
}
