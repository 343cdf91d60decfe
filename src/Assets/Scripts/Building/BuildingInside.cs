/*
 * Shows a rotating interior view for a building. enableBuildingInside resets the camera pivot,
 * turns off two cameras on g.gmm and activates this object; disableBuildingInside undoes those
 * steps. While the object is active, Update spins the pivot and the audio source follows
 * g.gl.SoundOn. SetBomberFBX loads a bomber model into this view.
 */
using UnityEngine;
using System.Xml.Serialization;

public class BuildingInside : MonoBehaviour {

	public Transform _cameraCenter;
	public Transform _cameraMain;

	public Transform inside_hunger;

	public AudioSource _audio_source;

	public Vector3 init_camera_rot;

	public GameObject inside_model;

	void OnEnable() {
		// If g.gl is null, the audio source keeps whatever enabled state it already had.
		if (g.gl != null) {
			if (g.gl.SoundOn == 0) {
				_audio_source.enabled = false;
			} else {
				_audio_source.enabled = true;
			}
		}
	}

	void OnDisable() {
		_audio_source.enabled = false;
	}

	void Update () {
		// Yaw drops by 30 degrees per second, so one full turn takes 12 seconds; at 60 fps that is
		// about 0.5 degrees per frame. Roll is pinned to zero.
		_cameraCenter.localEulerAngles = new Vector3(_cameraCenter.localEulerAngles.x, (_cameraCenter.localEulerAngles.y - 30f*Time.deltaTime), 0f);
	}

	public void enableBuildingInside(int model) {
		_cameraCenter.localEulerAngles = init_camera_rot;
		switch(model) {
			case 9:	inside_hunger.gameObject.SetActive(true); break;
		}
		g.gmm._mainCamera.enabled = false;
		g.gmm._buildingCamera.enabled = false;
		gameObject.SetActive(true);
	}

	public void SetBomberFBX(int model_num) {
		if (model_num < 0) {
			return;
		}
		inside_model = (GameObject)Instantiate(Resources.Load(string.Format("Models/Airplane/airplane_{0}_{1}", model_num, g.gl.UserBomberLevel[model_num])));
        inside_model.transform.parent = this.transform;
        inside_model.transform.localPosition = Vector3.zero;
		inside_model.transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
        // The base factor is 0.021 × 0.8 = 0.0168, which is then multiplied by the ratio for this
        // model.
        inside_model.transform.localScale = Vector3.one * 0.021f * 0.8f * g.GetBomberFBXScaleRatio(model_num);
        inside_model.GetComponent<MeshRenderer>().receiveShadows = false;
		g.gl.SetLayer(inside_model, "BuildingInsideModel");
	}

	public void disableBuildingInside() {
		inside_hunger.gameObject.SetActive(false);
		gameObject.SetActive(false);
		g.gmm._mainCamera.enabled = true;
		g.gmm._buildingCamera.enabled = true;
	}
}
