using System.Collections.Generic;
using UnityEngine;

public class BattleManager : MonoBehaviour
{
	public Transform bomber;
	public Transform[] bomber_weak_point;
	public Sprite[] sprite_prefab_scroll_content;
	public List<AircraftScrollContent> unit_list;
	public List<int> SortedBomberIndex = new List<int>();

	public float BomberHP;
	public float BomberSpeed;
	public float BOMBER_LATITUDE;
	public bool IsInvisibility;
	public bool IsUseStealthRadar;
	public bool IsNuclearMode;
	public int bomb_category;
	public int BomberFlightCount;
	public int SelectedBomber = -1;
	public int PastSelectedBomber = -1;

	void Awake()
	{
		g.bm = this;
	}

	public int GetPrefabIndex(int bomber_idx)
	{
		return SortedBomberIndex.IndexOf(bomber_idx);
	}

	public void DamageBomber(int damage)
	{
	}

	public void DamageEnemyBuildingAndUnit(Vector3 pos)
	{
	}

	public void DestroyBuilding(int idx)
	{
	}

	public void DestroyUnit(int idx)
	{
	}

	public void ShakeCamera()
	{
	}
}
