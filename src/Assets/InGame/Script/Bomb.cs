/*
 * Drives one dropped weapon from release to impact. BombFalling picks a flight mode from
 * g.bm.bomb_category and starts the BombAction coroutine, which moves the transform each frame
 * until it goes below ground level. OnTriggerEnter stops that coroutine, reports the blast
 * position to g.bm once, and parks the object. ReInit restores the parked start state so the same
 * object can be dropped again.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class Bomb : MonoBehaviour
{
	public Transform _tr;
	public ParticleSystem missle_fog;

	////////////////////////////////////////////////////////////////////////////

	Transform _aircraft;
	Vector3 INIT_BOMB_EULER_ANGLE = new Vector3(270, 0, 0);
	Vector3 bomb_speed = Vector3.zero;
	Vector3 fall_point = Vector3.zero;
	float y_acceleration = 0.0f;

	/// <summary>
	/// Guards OnTriggerEnter so camera shake and damage run once per drop; only ReInit clears it.
	/// </summary>
	bool is_explosed = false;

	public Vector3 FallPoint
	{
		get { return fall_point;}
		set { fall_point = value;}
	}

	void Start()
	{
		ReInit();
	}

	public void ReInit()
	{
		if(_aircraft == null)
			_aircraft = GameObject.FindGameObjectWithTag("Aircraft").transform;

		// Parks the object at (50, 50, 50) while unused; OnTriggerEnter returns it here too.
		_tr.position = Vector3.one * 50.0f;
		_tr.eulerAngles = INIT_BOMB_EULER_ANGLE;
		_tr.localScale = Vector3.one;
		bomb_speed = Vector3.zero;
		fall_point = Vector3.zero;
		y_acceleration = 0.0f;
		is_explosed = false;
	}

	public void BombFalling(Vector3 speed, Vector3 fall_pos)
	{
		if(g.bm.bomb_category == 1 || g.bm.bomb_category == 3)
		{
			missle_fog.gameObject.SetActive(true);
			bomb_speed = Vector3.zero;
		}
		else
		{
			missle_fog.gameObject.SetActive(false);
			bomb_speed = speed * 2.0f;
			// Gravity grows with the square of launch speed: a speed of magnitude 3 doubles to 6,
			// giving (6 / 6)^2 * 5.53 = 5.53 units per second squared.
			y_acceleration = Mathf.Pow(bomb_speed.magnitude / 6.0f, 2) * 5.53f;
		}
		fall_point = fall_pos;

		StartCoroutine("BombAction");
	}

	IEnumerator BombAction()
	{
		while(true)
		{
			switch(g.bm.bomb_category)
			{
				// 폭탄
				case 0:
				_tr.Translate(bomb_speed * Time.deltaTime, Space.World);
				bomb_speed = new Vector3(bomb_speed.x, bomb_speed.y - y_acceleration * Time.deltaTime, bomb_speed.z);
				break;

				// 미사일 / 수소 폭탄
				case 1:
				case 3:
				// LookAt aims local z at the fall point, and turning -90 about y puts local x on
				// that line, so the x part of bomb_speed carries it toward the target.
				_tr.LookAt(fall_point);
				_tr.Rotate(0, -90, 0, Space.Self);
				_tr.Translate(bomb_speed * (Time.deltaTime / 0.015f), Space.Self);
				bomb_speed = new Vector3(bomb_speed.x + 1 * Time.deltaTime, bomb_speed.y, bomb_speed.z);
				break;
			}

			yield return null;

			if(_tr.position.y < 0.0f)
			{
				_tr.position = new Vector3(_tr.position.x, 0.0f, _tr.position.z);
				break;
			}
		}
	}

	void OnTriggerEnter(Collider col)
	{
		StopCoroutine("BombAction");

		if(!is_explosed)
		{
			is_explosed = true;

			_tr.DOKill();

			if(_tr.position.y < 0.0f)
			{
				_tr.position = new Vector3(_tr.position.x, 0.0f, _tr.position.z);
			}

			g.bm.ShakeCamera();
			g.bm.DamageEnemyBuildingAndUnit(_tr.position);
		}

		_tr.position = Vector3.one * 50.0f;
	}
}
