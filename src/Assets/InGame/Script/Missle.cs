/*
 * Flies one enemy missile toward a weak point of the bomber. LaunchMissle stores the attack value,
 * releases the rigidbody and starts a coroutine that decides hit or miss once, then steers and
 * advances the missile each fixed step. Stop halts flight and hides it. Reset also restores the
 * local pose captured in Start, so Start must run before the other methods.
 */
using UnityEngine;
using System.Collections;

public class Missle : MonoBehaviour
{
	public ParticleSystem missle_fog;

	////////////////////////////////////////////////////////////////////////////

	Vector3 default_local_position;
	Vector3 default_local_euler;
	MeshRenderer _mesh_renderer;
	Transform _tr;

	int attack = 0;
	bool is_hit = false;

	public int Attack { get{return attack;} }
	public bool isHit { get{return is_hit;} }

	void Start()
	{
		// In the GameMain scene the collider is disabled, so the missile raises no collisions
		// there.
		if(Application.loadedLevelName.Equals("GameMain"))
			gameObject.GetComponent<BoxCollider>().enabled = false;

		_tr = transform;

		_mesh_renderer = GetComponent<MeshRenderer>();

		default_local_position = _tr.localPosition;
		default_local_euler = _tr.localEulerAngles;
	}

	public void LaunchMissle(Transform home, int missle_attack)
	{
		if(g.gl != null)
			g.gl.PlaySound_missile_passing_by();

		attack = missle_attack;
		_tr.GetComponent<Rigidbody>().isKinematic = false;
		StartCoroutine(LaunchMissleCoroutine());
	}

	public void Stop()
	{
		StopAllCoroutines();

		_tr.GetComponent<Rigidbody>().isKinematic = true;
		_mesh_renderer.enabled = false;
		missle_fog.gameObject.SetActive(false);
	}

	public void Reset()
	{
		StopAllCoroutines();

		_tr.GetComponent<Rigidbody>().isKinematic = true;
		_mesh_renderer.enabled = true;
		missle_fog.gameObject.SetActive(false);

		_tr.localPosition = default_local_position;
		_tr.localEulerAngles = default_local_euler;
	}

	IEnumerator LaunchMissleCoroutine()
	{
		missle_fog.gameObject.SetActive(true);

		// 적 미사일이 보너스 타겟에 맞을 확률 약 75%.
		if(Random.Range(0, 20) >= 5)
		{
			is_hit = true;
		}
		else
		{
			is_hit = false;
		}

		while(true)
		{
			Quaternion current_rotation = _tr.rotation;

			////////////////////////////////////////////////////////////////////

			// 각 보너스 타겟에 맞는 위치를 계산.
			Transform target = null;

			// Below the bomber's altitude minus 7 a hit aims at the top weak point, above it at
			// the left; a miss aims at the right.
			if(_tr.position.y < g.bm.BOMBER_LATITUDE - 7.0f)
			{
				if(is_hit)
				{
					// 위쪽.
					target = g.bm.bomber_weak_point[0];
				}
				else
				{
					// 오른쪽 .
					target = g.bm.bomber_weak_point[2];
				}
			}
			else
			{
				if(is_hit)
				{
					// 왼쪽.
					target = g.bm.bomber_weak_point[1];
				}
				else
				{
					// 오른쪽 .
					target = g.bm.bomber_weak_point[2];
				}
			}

			////////////////////////////////////////////////////////////////////

			_tr.LookAt(target);
			_tr.Rotate(0, -90, 0, Space.Self);

			// Turns only part way toward the target each step, by a fraction of deltaTime * 5, so
			// the path curves.
			current_rotation = Quaternion.Slerp(current_rotation, _tr.rotation, Time.deltaTime * 5.0f);
			_tr.rotation = current_rotation;

			// Advances 0.3 units along local x per 0.015 s of frame time, keeping speed steady at
			// other frame rates.
			Vector3 moving_distance = new Vector3(1.0f, 0.0f, 0.0f) * 0.5f * 0.6f * (Time.deltaTime / 0.015f);
			_tr.Translate(moving_distance, Space.Self);

			// Flight ends once the missile climbs 5 units above the right weak point.
			if(_tr.position.y >= g.bm.bomber_weak_point[2].position.y + 5.0f)
			{
				Stop();
			}

			yield return new WaitForFixedUpdate();
		}
	}
}
