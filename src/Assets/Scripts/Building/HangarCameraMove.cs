/*
 * Orbits this object by left-mouse dragging, turning each frame's drag delta into pitch and yaw,
 * and keeps the camera transform a fixed distance back along its local Z.
 */
using UnityEngine;

public class HangarCameraMove : MonoBehaviour {

	public Transform cameraTr;

	public float distance	= 10f;
	public float sensitivity = 0.5f;

	private Vector3 touch_pos, past_touch_pos, touch_vec;
	private float rotate_X, rotate_Y;

	void Awake() {
		useGUILayout = false;
	}

	void Update () {
		if (Input.GetMouseButtonDown(0)) {
			touch_pos = Input.mousePosition;
			past_touch_pos = touch_pos;
		} 

		if (Input.GetMouseButton(0)) {
			touch_pos = Input.mousePosition;
			touch_vec = touch_pos - past_touch_pos;
			// A zero drag ends the frame early, which also skips the camera distance update below.
			if (touch_vec.magnitude == 0) {
				return;
			}
			cameraRotate(touch_vec);
			past_touch_pos = touch_pos;
		}

		if (Input.GetMouseButtonUp(0)) {
			touch_pos = Input.mousePosition;
		}
		cameraTr.localPosition = new Vector3(0, 0, -distance);
	}

	private void cameraRotate(Vector2 v) {
        float fRotActionX = v.y * sensitivity;
		float fRotActionY = v.x * sensitivity;
		// Yaw per frame is capped at ±25 degrees, so a 100-pixel horizontal drag at 0.5
		// sensitivity gives 50, cut to 25.
		if (fRotActionY >= 25f) {
			fRotActionY = 25f;
		} else if (fRotActionY <= -25f) {
			fRotActionY = -25f;
		}
		
		rotate_X += fRotActionX;
		rotate_Y += fRotActionY;
		
		rotate_X %= 360;
		rotate_Y %= 360;

		// Pitch stays within ±65 degrees and is negated when applied.
		rotate_X = Mathf.Clamp(rotate_X, -65f, 65f);

		this.transform.eulerAngles = new Vector3(-rotate_X, rotate_Y, 0);
	}
}
