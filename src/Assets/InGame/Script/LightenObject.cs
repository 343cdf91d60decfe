/*
 * Steps a child SpriteRenderer through the sprites array every 0.1 seconds, wrapping back to index
 * 0 after the last one, and restarts that loop each time the object is enabled.
 */
using UnityEngine;
using System.Collections;

public class LightenObject : MonoBehaviour
{
	public Sprite[]	sprites;

	////////////////////////////////////////////////////////////////////////////

	SpriteRenderer sr;
	int sprite_idx = 0;

	////////////////////////////////////////////////////////////////////////////

	void OnEnable()
	{
		Start();
	}

	void Start()
	{
		if(sr == null)
			sr = GetComponentInChildren<SpriteRenderer>();

		// Unity can call this both from OnEnable and as Start, so stopping existing coroutines
		// first keeps only one sprite loop running.
		StopAllCoroutines();
		StartCoroutine(UpdateSprite());
	}

	IEnumerator UpdateSprite()
	{
		while(true)
		{
			sprite_idx++;
			if(sprite_idx >= sprites.Length)
				sprite_idx = 0;

			yield return new WaitForSeconds(0.1f);

			sr.sprite = sprites[sprite_idx];
		}
	}
}
