/*
 * Drives a ground unit that shoots at the bomber. The model index comes from the renderer's name,
 * and the level comes from g.gl. A coroutine runs every fixed step. It picks IDLE or ATTACK from
 * the bomber's distance, resets animator triggers when that state changes, and reskins the unit
 * when its level changes. In ATTACK it faces and damages the bomber, then waits before the next
 * step. Die stops that coroutine.
 */
using UnityEngine;
using System.Collections;

public class UnitBehaviour : MonoBehaviour
{
	public Transform _tr;
	public Animator _ani;
	public Renderer	_rend;
	public GameObject[] _weapon;
	public GameObject muzzle_flash;
	public Transform hp_spawn_point;

	int editor_unit_model = 0;

	////////////////////////////////////////////////////////////////////////////

	const string prefab_name = "Unit_";

	enum FSM
	{
		IDLE,
		MOVE,
		ATTACK,
		DIE,
	};

	FSM _fsm;
	/// <summary>
	/// Starts as DIE, which SetFSM never returns, so the first loop step always sees a state change
	/// and sets an animator trigger.
	/// </summary>
	FSM past_fsm = FSM.DIE;
	int model_idx = 0;
	int current_level = 0;

	public int EditorUnitModel
	{
		get { return editor_unit_model;}
		set { editor_unit_model = value;}
	}

	////////////////////////////////////////////////////////////////////////////

	void Start()
	{
		string model_name = _rend.name;

		if(model_name.Contains("(Clone)"))
		{
			model_name = model_name.Replace("(Clone)", string.Empty);
		}

		// For example, "Unit_3(Clone)" becomes "Unit_3" and then "3", so model_idx is 3. A name
		// without a number gives -1, which skips both the reskin and the loop.
		if(!int.TryParse(model_name.Replace(prefab_name, string.Empty), out model_idx))
		{
			model_idx = -1;
		}

		if(model_idx >= 0)
		{
			if(g.gl != null)
			{
				current_level = g.gl.UserUnitLevel[g.gl.BaseIndex, model_idx];
			}
			else
			{
				// Without g.gl the level defaults to 5, which ChangeTexture maps to _weapon[4].
				current_level = 5;
			}

			ChangeTexture();
		}

		if(_ani != null && model_idx >= 0)
			StartCoroutine("fixedUpdate");
	}

	IEnumerator fixedUpdate()
	{
		while(true)
		{
			SetFSM();
			CheckFSMDifference();
			CheckLevelDifference();

			switch(_fsm)
			{
				case FSM.IDLE:
				break;

				case FSM.ATTACK:
				_ani.SetTrigger("attack");
				muzzle_flash.SetActive(true);
				TowardPlayer();

				if(g.gl != null)
				{
					g.gl.PlaySound_stinger_attack();
				}

				// Damage uses half the attack_range on both x and z, a square around the unit. An
				// invisible bomber takes no damage even when stealth radar lets SetFSM pick
				// ATTACK.
				if(g.gl != null && g.bm.BomberHP > 0.0f && !g.bm.IsInvisibility)
				{
					if(Mathf.Abs(_tr.position.x - g.bm.bomber.position.x) < g.gl.Unit[model_idx, current_level].attack_range * 0.5f)
					{
						if(Mathf.Abs(_tr.position.z - g.bm.bomber.position.z) < g.gl.Unit[model_idx, current_level].attack_range * 0.5f)
						{
							g.bm.DamageBomber(g.gl.Unit[model_idx, current_level].attack);
						}
					}
				}

				// The muzzle flash stays visible for 0.6 seconds, and then the reload wait
				// follows.
				yield return new WaitForSeconds(0.6f);

				muzzle_flash.SetActive(false);

				if(g.gl != null)
					yield return new WaitForSeconds(g.gl.Unit[model_idx, current_level].reload);
				break;
			}

			past_fsm = _fsm;

			yield return new WaitForFixedUpdate();
		}
	}

	public void Die()
	{
		StopCoroutine("fixedUpdate");

		muzzle_flash.SetActive(false);
		_fsm = FSM.DIE;

		_ani.ResetTrigger("idle");
		_ani.ResetTrigger("move");
		_ani.ResetTrigger("attack");
		_ani.ResetTrigger("die");

		_ani.SetTrigger("die");
	}

	void ChangeTexture()
	{
		// With model 2 and level 3, this loads "Models/Unit/Soldier/Texture/Unit_2_3". The same
		// pattern is used for the animator controller.
		Texture tex = Resources.Load<Texture>(string.Format("Models/Unit/Soldier/Texture/Unit_{0}_{1}", model_idx, current_level));
		_rend.sharedMaterial.SetTexture("_MainTex", tex);

		_ani.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(string.Format("Models/Unit/Soldier/Ani/Unit_{0}_{1}", model_idx, current_level));

		for(int i = 0; i < _weapon.Length; i++)
		{
			if(_weapon[i].activeSelf)
				_weapon[i].gameObject.SetActive(false);
		}

		// Levels are 1-based against the weapon array, so level 3 enables _weapon[2].
		_weapon[current_level - 1].SetActive(true);

		// Parenting the flash to the active weapon makes it follow that weapon. The local offsets
		// below are given per level.
		muzzle_flash.transform.SetParent(_weapon[current_level - 1].transform);

		switch(current_level)
		{
			case 1:
			muzzle_flash.transform.localPosition = new Vector3(-0.06f, -2.23f, 0.42f);
			break;

			case 2:
			muzzle_flash.transform.localPosition = new Vector3(-0.07f, -2.40f, 0.36f);
			break;

			case 3:
			muzzle_flash.transform.localPosition = new Vector3(-0.09f, -2.75f, 0.52f);
			break;

			case 4:
			muzzle_flash.transform.localPosition = new Vector3(0.02f, -3.18f, 0.85f);
			break;

			case 5:
			muzzle_flash.transform.localPosition = new Vector3(0.02f, -3.18f, 0.85f);
			break;
		}

		muzzle_flash.transform.localScale = Vector3.one;
	}

	void SetFSM()
	{
		float detect_range = 0.0f;

		if(g.gl == null)
		{
			detect_range = 12.0f;
		}
		else
		{
			// With an attack_range of 10, the unit detects within 14 on each axis but only damages
			// within 5.
			detect_range = g.gl.Unit[model_idx, current_level].attack_range + 4.0f;
		}

		if(g.bm == null)
		{
			_fsm = FSM.IDLE;
		}
		else
		{
			if(g.bm.BomberHP > 0.0f)
			{
				// Stealth radar lets units see the bomber even while it is invisible.
				if(!g.bm.IsInvisibility || g.bm.IsUseStealthRadar)
				{
					if(Mathf.Abs(_tr.position.x - g.bm.bomber.position.x) < detect_range)
					{
						if(Mathf.Abs(_tr.position.z - g.bm.bomber.position.z) < detect_range)
						{
							_fsm = FSM.ATTACK;
							return;
						}
					}
				}
			}

			// Reached when the bomber is dead, hidden or out of range.
			_fsm = FSM.IDLE;
		}
	}

	void CheckFSMDifference()
	{
		// Every trigger is cleared before the new one is set, so a trigger left over from the
		// previous state cannot fire after the switch.
		if(past_fsm != _fsm)
		{
			muzzle_flash.SetActive(false);

			_ani.ResetTrigger("idle");
			_ani.ResetTrigger("move");
			_ani.ResetTrigger("attack");
			_ani.ResetTrigger("die");

			switch(_fsm)
			{
				case FSM.IDLE:
				_ani.SetTrigger("idle");
				break;

				case FSM.MOVE:
				_ani.SetTrigger("move");
				break;

				case FSM.ATTACK:
				_ani.SetTrigger("attack");
				break;

				case FSM.DIE:
				_ani.SetTrigger("die");
				break;
			}
		}
	}

	void CheckLevelDifference()
	{
		if(g.gl == null)
			return;

		// The level is polled on each step, so an upgrade recorded in g.gl reskins the unit while
		// it is running.
		if(model_idx >= 0 && current_level != g.gl.UserUnitLevel[g.gl.BaseIndex, model_idx])
		{
			current_level = g.gl.UserUnitLevel[g.gl.BaseIndex, model_idx];
			ChangeTexture();
		}
	}

	void TowardPlayer()
	{
		// The target keeps the unit's own y, so the unit turns only around its vertical axis.
		Vector3 target_point = new Vector3(g.bm.bomber.position.x, _tr.position.y, g.bm.bomber.position.z);
		_tr.LookAt(target_point);
	}
}
