/*
 * Spins and pulses the transparency of an area mesh, but only while the object's x scale is above
 * 1; both loops end on their own once it shrinks to 1 or less.
 */
using UnityEngine;
using System.Collections;

using DG.Tweening;

public class BuildingAreaAnimation : MonoBehaviour {

	public MeshRenderer area_mesh;
	Vector3 rot_y = new Vector3 (0f, 0f, 0.2f);

	public void onAnimation() {
		StopCoroutine ("areaRotate");
		StartCoroutine ("areaRotate");
		StopCoroutine ("areaGradient");

		StartCoroutine ("areaGradient");
	}
	public void offAnimation() {
		StopCoroutine ("areaRotate");
		StopCoroutine ("areaGradient");
	}

	IEnumerator areaRotate() {
		while (transform.localScale.x > 1) {
			yield return null;
			// This rotates the area by 0.2 degrees about the z axis once per frame.
			transform.Rotate (rot_y);
		}
	}

	IEnumerator areaGradient() {
		while (transform.localScale.x > 1) {
			if (area_mesh.material.color.a >= 1) {
				area_mesh.material.DOFade (0.5f, 1.5f).SetEase (Ease.InOutSine);
			} else {
				area_mesh.material.DOFade (1f, 1.5f).SetEase (Ease.InOutSine);
			}
			// The wait matches the tween length, so each fade finishes before the alpha is checked
			// again.
			yield return new WaitForSeconds (1.5f);
		}
	}
}
