/*
 * Fades a cloud sprite each physics step and hides it once it is nearly transparent.
 */
using UnityEngine;

public class Cloud : MonoBehaviour
{
	public Transform tr;
	public SpriteRenderer img;

	////////////////////////////////////////////////////////////////////////////

	Bounds cloud_bound;
	Vector3 direction;

	public Bounds CLOUD_BOUNDS
	{
		get { return cloud_bound;}
		set { cloud_bound = value;}
	}

	public Vector3 DIRECTION
	{
		get { return direction;}
		set { direction = value;}
	}

	void Start()
	{
	}

	void FixedUpdate()
	{
		// While the bomber moves outside nuclear mode, the fade scales with speed, 0.007 per step
		// at BomberSpeed 3; otherwise alpha drops 0.03, hiding a full sprite after about 30 steps.
		if(g.bm.BomberSpeed > 0.0f && !g.bm.IsNuclearMode)
		{
			img.color = new Color(img.color.r, img.color.g, img.color.b,
									img.color.a - 0.007f * g.bm.BomberSpeed / 3.0f);
		}
		else
		{
			img.color = new Color(img.color.r, img.color.g, img.color.b,
									img.color.a - 0.03f);
		}

		if(img.color.a <= 0.1f)
			gameObject.SetActive(false);
	}
}
