/*
 * Drives one building sprite: on start it records the building and floor positions, collects the
 * floor's sprite renderers and, for size-2 buildings, loads and loops an animation frame sequence.
 * Selecting a building restarts a short scale bounce and a looping darken-and-brighten color
 * pulse. Unselecting stops the pulse and restores white. Coroutines are started and stopped by
 * name, so each must keep being started with its string name for the stops to find it.
 */
using UnityEngine;
using System.Collections;

public class Building2D : MonoBehaviour {

	public Transform building;
	public Transform floor;
	public Vector3 building_pos;
	public Vector3 building_center;
	public SpriteRenderer sprite_building;
    public SpriteRenderer sprite_building_ani;
	public SpriteRenderer[] sprite_floor;
	public int type;
	public int size;
	public int floor_size;
	public bool is_moving;
	public bool is_selected;
	public float default_scale;
	public float size_up;

	public Sprite[] ani_resources;
	public int ani_length = 5;

	void Start() {

		setBuildingInfo();
		initBuilding();

		// Only size-2 buildings get the extra animated sprite; the frame paths end in the index 0
		// to ani_length-1.
		if(size == 2 && ani_length > 0) {
			ani_resources = new Sprite[ani_length];
			for(int i=0; i<ani_length; i++) ani_resources[i] = Resources.Load<Sprite>("Sprite/BuildingAni40/building_ani40_2_"+i);
			sprite_building_ani.gameObject.SetActive(true);
			StartCoroutine("buildingAnimation");
		}

	}

	public void setBuildingInfo(string arg="") {

	}

	void initBuilding() {

		building_pos = building.position;
		building_center = floor.position;
		sprite_floor = floor.GetComponentsInChildren<SpriteRenderer>();
        Debug.Log("LENGTH = " + this.sprite_floor.Length);
	}

	public void selectBuilding() {

		is_selected = true;
		// The running coroutines are stopped and the colors reset to white first, so a repeated
		// selection starts the bounce and pulse from full brightness instead of stacking on a
		// half-darkened color.
		StopCoroutine("buildingSizeUp");
		StopCoroutine("buildingGradient");
		sprite_building.color = Color.white;
		sprite_building_ani.color = Color.white;
        StopCoroutine("arrowFadeIn");
        StopCoroutine("arrowFadeOut");
		StartCoroutine("buildingSizeUp");
		StartCoroutine("buildingGradient");
		
	}

	public void unSelectBuilding() {

		// An early return makes repeated unselects harmless.
		if(!is_selected) return;
		is_selected = false;
		
        StopCoroutine("buildingGradient");
        sprite_building.color = Color.white;
        sprite_building_ani.color = Color.white;

        StopCoroutine("floorGradient");
		
		sprite_floor = floor.GetComponentsInChildren<SpriteRenderer>();
	}

	IEnumerator buildingAnimation() {

		// A random delay of up to one second keeps several buildings from animating in step.
		yield return new WaitForSeconds(Random.value);

		// With the default ani_length of 5, one cycle is five 0.1 s frames plus a 2 s pause, so
		// 2.5 s in total.
		while(ani_length>0) {

			for(int i=0; i<ani_length; i++) {
				sprite_building_ani.sprite = ani_resources[i];
				yield return new WaitForSeconds(0.100f);
			}

			yield return new WaitForSeconds(2f);
		}

	}

	IEnumerator buildingSizeUp() {
		// Scale goes up by size_up/3 three times and then back down three times, ending at
		// default_scale; with default 1 and size_up 0.3: 1.1, 1.2, 1.3, 1.2, 1.1, 1.0.
		building.localScale = new Vector3(default_scale, default_scale);
		for(int i=0; i<6; i++) {
			if(i<3) building.localScale = new Vector3(building.localScale.x + (size_up/3f), building.localScale.y + (size_up/3f));
			else building.localScale = new Vector3(building.localScale.x - (size_up/3f), building.localScale.y - (size_up/3f));
			yield return new WaitForSeconds(0.001f);
		}
	}

	IEnumerator buildingGradient() {
		float gradient_value = 0.01f;
		// Each pass of 30 steps moves every channel by 0.3 over about 0.6 s, so from white it goes
		// to 0.7 and then back to 1 after the sign flips. is_selected is checked only between
		// passes.
		while(is_selected) {
			for(int i=1; i<=30; i++) {
                sprite_building.color = new Color(sprite_building.color.r - gradient_value, sprite_building.color.g - gradient_value, sprite_building.color.b - gradient_value);

                sprite_building_ani.color = new Color(sprite_building_ani.color.r - gradient_value, sprite_building_ani.color.g - gradient_value, sprite_building_ani.color.b - gradient_value);

                yield return new WaitForSeconds(0.02f);
			}
            gradient_value *= (-1);
		}
	}

    IEnumerator floorGradient() {
        float gradient_value = 0.01f;
        while(is_selected) {
            for(int i=1; i<=30; i++) 
            {
                sprite_building.color = new Color(sprite_building.color.r - gradient_value, sprite_building.color.g - gradient_value, sprite_building.color.b - gradient_value);

                sprite_building_ani.color = new Color(sprite_building_ani.color.r - gradient_value, sprite_building_ani.color.g - gradient_value, sprite_building_ani.color.b - gradient_value);

                yield return new WaitForSeconds(0.02f);
            }            
            gradient_value *= (-1);
        }
    }

	IEnumerator arrowFadeIn() {
		yield return new WaitForSeconds(0.02f);
	}

	IEnumerator arrowFadeOut() {
		yield return new WaitForSeconds(0.02f);
	}
	
}
