/*
 * Plays a smoke effect and hides the missile, or sets the missile's visibility directly.
 */
using UnityEngine;

public class CommandCenterMissileDestroy : MonoBehaviour {

	public GameObject missile;
	public ParticleSystem comSmoke;

	public void destroyMissile()
	{
		comSmoke.Play();
		missile.SetActive(false);
	}

	public void activeMissile (bool value)
	{
		missile.SetActive (value);
	}
}
