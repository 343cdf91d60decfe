/*
 * Stops any missile on the UnFriendlyBullet layer that strikes this object; only missiles that
 * rolled a hit pass their Attack to g.bm.DamageBomber.
 */
using UnityEngine;

public class BomberCollisionDetection : MonoBehaviour
{

	////////////////////////////////////////////////////////////////////////////

	void OnCollisionEnter(Collision col)
	{
		if(col.gameObject.layer.Equals(LayerMask.NameToLayer("UnFriendlyBullet")))
		{
			Missle missle = col.transform.GetComponent<Missle>();
			missle.Stop();

			if(missle.isHit)
			{
				g.bm.DamageBomber(missle.Attack);
			}
		}
	}
}
