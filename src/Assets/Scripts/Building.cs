/*
 * Runs one placed building on the player's base grid. It picks and spawns the visual prefab from
 * model, level, hp and build_time, and keeps the shared g.gl tables (UserBuilding, UserBuilder,
 * UserMine, user stock) in step as construction, upgrades and collection happen. Label widgets
 * (gauges, balloons, fade-out messages) are parented under labelTopRect and registered with the
 * BuildingLabelManager found through g.bdm.building_list_idx[idx]. Selection and move mode work
 * with g.gmm and g.gl.AvailableCell: the building frees its footprint while dragged, tests
 * candidate cells against the grid, and writes the footprint back once dropped. Every server call
 * sets request_idx first, and ResponseFromServer reads the reply according to that value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;

public class Building : NetworkObject
{
	public string name = "bldg";
	/// <summary>
	/// Column of this building in g.gl.UserBuilding[0, ...]. Every record write below goes through
	/// it, so it must be valid before buildBuilding, completeBuildBuilding or unsetMoveMode runs.
	/// </summary>
	public int user_building_idx = -1;
	/// <summary>
	/// Slot in g.gl.UserMine holding this building's stored amount and rates. The value -1 means no
	/// slot, and updateProductResources then returns at once. A mine gets its slot on first
	/// completion in afterCompleteBuildingInfoChange.
	/// </summary>
	public int collection_balloon_timer_idx = -1;
	/// <summary>
	/// Slot in g.gl.UserBuilder claimed by the running construction or upgrade. updateBuildBuilding
	/// reads the remaining seconds from this slot.
	/// </summary>
	public int build_guage_timer_idx = -1;
	public int laboratory_idx = -1;

	public Transform building;
	public Transform labelManagerRect;
	public Transform labelTopRect;
	public GameObject	building_model;
	public GameObject	building_fence;
	public GameObject	particle_dust;
	public GameObject	particle_collect;
	public BuildingCollectionBalloon	collection_balloon;
	public BuildingProduceGuage	produce_guage;
	public BuildingBuildGuage build_guage;
	public BuildingRepairGuage	repair_guage;
	public Transform	floor;
	public Transform	arrow;
	public Transform area;
	public Material	area_mat;

	public Vector3	building_pos;
	public Vector3	building_center;
	public BoxCollider building_coll;
	public int 			mesh_count;
	/// <summary>
	/// Filled in setBuildingModel with every renderer under `building`, and refreshed whenever the
	/// model is swapped.
	/// </summary>
	public MeshRenderer[]	building_mesh;
	/// <summary>
	/// Materials of building_mesh, reset to white on each model swap. buildingGradient tints all of
	/// them, using the first entry as the reference value.
	/// </summary>
	public List<Material>	building_mat = new List<Material>();
	public SpriteRenderer[]	sprite_floor;
	public SpriteRenderer[]	sprite_arrow;
	/// <summary>
	/// Rest offsets of the arrow sprites, captured in initBuildingData. arrowPing pushes the arrows
	/// out to 1.5 times these offsets and arrowPong brings them back.
	/// </summary>
	private Vector2[]		arrow_pos;
	/// <summary>
	/// updateFloorColor uses only the RGB parts of these colours and keeps each sprite's own alpha.
	/// The 0.4 alpha matters only for the first colouring in initBuildingData.
	/// </summary>
	private Color green_color = new Color(	0.2f, 1.0f, 0.4f, 0.4f );
	private Color red_color = new Color(	1.0f, 0.2f, 0.2f, 0.4f );

	public int	idx;
	public int type;
	public int model;
	public int hp;
	public int level;
	public int build_time;
	public int produce_time;
	public int size;
	public int floor_size;
	/// <summary>
	/// The committed grid cell, taken from the local x and z of the transform. move_cell_pos
	/// follows the building while it is dragged, and becomes cell_pos only when unsetMoveMode
	/// accepts the spot.
	/// </summary>
	public Vector2 cell_pos;
	public Vector2 move_cell_pos;
	public bool is_broken;
	public bool is_moving;
	public bool is_selected;
	/// <summary>
	/// Any value above zero marks the current spot as blocked. unsetMoveMode then refuses to drop
	/// the building, and updateFloorColor paints the floor red. resetPosition sets it back to zero.
	/// </summary>
	public int overlab_cnt;
	/// <summary>
	/// Set by areaCheck when the footprint leaves the lot or hits occupied cells. It blocks the
	/// drop in the same way overlab_cnt does.
	/// </summary>
	public bool impossible_area;
	public float size_up;
	public bool is_build_mode;
	public bool is_repair_mode;

	/// <summary>
	/// Names the server call that is pending, so that ResponseFromServer knows which status token
	/// to expect.
	/// </summary>
	enum REQUEST
	{
		MOVE_BUILDING,
		COLLECT_RESOURCES,
		HIRE_DOCTOR
	}
	
	private REQUEST request_idx;

	/// <summary>
	/// Scratch state shared by snailChecker and snailOverlapCheck. snailChecker stores the size
	/// before the search starts and reads the overlap result after each step.
	/// </summary>
	private bool add_bldg_overlap;
	private int add_bldg_size;

	void	Start()
	{
		// The range area starts fully transparent. It is faded in and scaled to the building's
		// range later, on selection or on completion.
		if ( area != null )
		{
			area_mat = area.GetComponent<MeshRenderer>().material;
			area_mat.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		}

		setBuildingModel();
		initBuildingData();
	}

	/// <summary>
	/// Destroys the current model and fence, chooses a prefab path from hp, build_time, level and
	/// model, then parents, orients and relayers the result and rebuilds building_mesh and
	/// building_mat. It does nothing while g.gl is unset.
	/// </summary>
	public void setBuildingModel()
	{
		if ( g.gl == null )	return;

		if ( building_model != null )
		{
			Destroy( building_model );
			building_model = null;
		}
		if ( building_fence != null )
		{
			Destroy( building_fence );
			building_fence = null;
		}

		is_broken = false;

		// Below half of the table health for this model and level, the debris prefab for the
		// footprint size is used instead; model 16 is exempt from this test. With table health
		// 1000, hp 499 gives debris and hp 500 does not.
		if ( hp < g.gl.Building[model, level].health * 0.5f && model != 16 )
		{
			building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/debris_" + size ) );
			is_broken = true;

			if ( model == 0 )
			{
				CommandCenterMissileDestroy	cm = building_model.GetComponent<CommandCenterMissileDestroy>();
				// For model 0 debris, the missile child is switched on only at exactly zero hp.
				if ( hp == 0 )
				{
					cm.activeMissile( true );
				}
				else
				{
					cm.activeMissile( false );
				}
			}
		}
		else if ( build_time > 0 && level == 0 )
		{
			// A new building (level 0 with time still left) uses a shared under-construction
			// prefab chosen by size plus 100, so size 3 loads building_103.
			building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + ( 100 + size ) ) );
		}
		else
		{
			if ( model == 0 )
			{
				// Model 0 loads its iron variant when any laboratory slot holds a technology of
				// type 3 with active_time above zero. The first match loads the prefab and ends
				// the loop.
				bool is_iron_cc = false;
				for ( int i = 0; i < g.gl.UserLaboratoryNum; i++ )
				{
					if ( g.gl.UserLaboratory[i].technology > -1 && g.gl.Technology[g.gl.UserLaboratory[i].technology].type == 3 && g.gl.UserLaboratory[i].active_time > 0 )
					{
						building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level + "_iron" ) );
						is_iron_cc = true;
						break;
					}
				}

				if ( is_iron_cc == false )
				{
					building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level ) );
				}
			}
			else if ( model == 3 )
			{
				building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level ) );

				// Model 3's particles follow whether a produce gauge is currently attached.
				if( produce_guage != null )
				{
					building_model.GetComponent<BuildingParticleController>().EnableParticle();
				}
				else
				{
					building_model.GetComponent<BuildingParticleController>().DisableParticle();
				}
			}
			else if ( model == 7 || model == 8 )
			{
				// Random.value lies in [0, 1], so value * 2 truncates to 0, 1, or 2 when the value
				// is exactly 1. The % 2 folds that last case back to 0, so the variant suffix is
				// always 0 or 1.
				int randam = (int)( UnityEngine.Random.value * 2 ) % 2;
				building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level + "_" + randam ) );
			}
			else if ( model == 9 )
			{
				building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level ) );
				// The particle shows only while a bomber repair is in progress and this building's
				// idx appears among the registered hangar slots.
				bool is_repair_hangar = false;
				for ( int i = 0; i < g.gl.UserHangarNum; i++ )
				{
					if ( g.gl.UserHangar[i].b_idx == idx )
					{
						is_repair_hangar = true;
					}
				}

				if ( g.gl.UserHangarRepairBomberIdx > -1 && is_repair_hangar == true )
				{
					building_model.GetComponent<BuildingParticleController>().EnableParticle();
				}
				else
				{
					building_model.GetComponent<BuildingParticleController>().DisableParticle();
				}
			}
			else if ( model == 14 )
			{
				// The suffix is the silo_num of the user at g.gl.BaseIndex, and for model 15 below
				// it is thaad_num, so a change in those counts needs another setBuildingModel call
				// to show.
				building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level + "_" + g.gl.User[g.gl.BaseIndex].silo_num ) );
			}
			else if ( model == 15 )
			{
				building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level + "_" + g.gl.User[g.gl.BaseIndex].thaad_num ) );
			}
			else if ( model > 16 )
			{
				building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level ) );
			}
			else
			{
				building_model = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_" + model + "_" + level ) );
			}
		}

		// A fence is added only while an existing building (level above zero) is upgrading and not
		// broken. A new construction already shows the under-construction prefab.
		if ( is_broken == false && build_time > 0 && level > 0 )
		{
			building_fence = (GameObject)Instantiate( Resources.Load( "Prefabs/Building/building_fence_" + size ) );
		}

		if ( building_model != null )
		{
			// The model sits at the local origin of `building` with a world rotation of 90 degrees
			// around Y, so the jump and lift applied to `building` carry it along.
			building_model.transform.SetParent( building );
			building_model.transform.localPosition = Vector3.zero;
			building_model.transform.eulerAngles = new Vector3( 0.0f, 90.0f, 0.0f );
		}

		if ( building_fence != null )
		{
			// The fence is first parented under `building` to take its local position, then moved
			// under this object's own transform. SetParent keeps world pose by default, so the
			// fence stays where it is but does not scale or jump with `building`, and the renderer
			// lookup below does not find it.
			building_fence.transform.SetParent( building );
			building_fence.transform.localPosition = Vector3.zero;
			building_fence.transform.eulerAngles = new Vector3( 0.0f, 90.0f, 0.0f );
			building_fence.transform.SetParent( transform );
		}

		// The layer follows selection, so a model swapped while the building is selected stays on
		// the Building layer.
		if ( is_selected == true )
		{
			g.gl.SetLayer( gameObject, "Building" );			
		}
		else
		{
			g.gl.SetLayer( gameObject, "GameMain" );						
		}
		
		building_mat.Clear();

		// Materials are gathered from every renderer under `building` and set to white, so
		// buildingGradient can tint them together from a known start.
		building_mesh = building.gameObject.GetComponentsInChildren<MeshRenderer>();
		for ( int mc = 0; mc < building_mesh.Length; mc++ )
		{
			Material[] mats = building_mesh[mc].materials;
			for ( int sc = 0; sc < mats.Length; sc++ )
			{
				mats[sc].color = Color.white;
				building_mat.Add( mats[sc] );
			}
		}
	}

	/// <summary>
	/// Caches the rest position of `building` and the floor's world position, and seeds cell_pos
	/// and move_cell_pos from the local x and z of the transform.
	/// </summary>
	void	initBuildingData()
	{
		building_pos = building.localPosition;
		building_center = floor.position;

		cell_pos = move_cell_pos = new Vector2( transform.localPosition.x, transform.localPosition.z );

		// The collider stays a trigger until selectBuilding makes it solid.
		building_coll.isTrigger = true;

		// The floor is switched on only for the lookup, because GetComponentsInChildren without
		// includeInactive skips inactive objects. It is hidden again afterwards, and floorGradient
		// shows it during moves.
		floor.gameObject.SetActive( true );
		{
			sprite_floor = floor.gameObject.GetComponentsInChildren<SpriteRenderer>();
			for ( int i = 0; i < sprite_floor.Length; i++ )
			{
				sprite_floor[i].color = green_color;
				// The last sprite found is kept black rather than green, and updateFloorColor
				// keeps the same rule.
				if ( i == sprite_floor.Length - 1 )
				{
					sprite_floor[i].color = Color.black;
				}
			}
		}
		floor.gameObject.SetActive( false );

		arrow.gameObject.SetActive( true );
		{
			sprite_arrow = arrow.gameObject.GetComponentsInChildren<SpriteRenderer>();
			arrow_pos = new Vector2[sprite_arrow.Length];
			for ( int i = 0; i < sprite_arrow.Length; i++ )
			{
				// Arrows start invisible, and their present local positions are stored as rest
				// offsets for the ping-pong animation.
				sprite_arrow[i].color = new Color(1.0f, 1.0f, 1.0f, 0.0f );
				arrow_pos[i] = new Vector2( sprite_arrow[i].transform.localPosition.x, sprite_arrow[i].transform.localPosition.y );
			}
		}
		arrow.gameObject.SetActive( false );
	}

	/// <summary>
	/// Commits a newly placed building at move_cell_pos into its UserBuilding record. It charges
	/// the cost, claims a builder and attaches a build gauge, then leaves move mode, selection and
	/// add mode. It expects level to be one above the level to store, because it subtracts one
	/// before writing.
	/// </summary>
	public void	buildBuilding()
	{
		// Models 16 and above skip cost, builder and timer. The record gets level - 1, and
		// completeBuildBuilding raises it by one right away, so such a building placed at level 1
		// is finished at once with full health.
		if ( model >= 16 )
		{
			g.gl.UserBuilding[0, user_building_idx].idx			= idx;
			g.gl.UserBuilding[0, user_building_idx].model		= model;
			g.gl.UserBuilding[0, user_building_idx].cell_x		= (int)move_cell_pos.x;
			g.gl.UserBuilding[0, user_building_idx].cell_y		= (int)move_cell_pos.y;
			g.gl.UserBuilding[0, user_building_idx].level		= level - 1;
			g.gl.UserBuilding[0, user_building_idx].health		= hp;
			g.gl.UserBuilding[0, user_building_idx].build_time	= build_time;
			unsetMoveMode();
			g.gmm.unSelectObject( g.gmm.select_object );
			g.gmm.select_object = null;

			completeBuildBuilding();
			g.gmm.add_mode = false;
			return;
		}
		// Build time comes from the level-1 row of the table. Dropping level by one gives level 0
		// with build_time above zero, so setBuildingModel below picks the under-construction
		// prefab.
		build_time = g.gl.Building[model, 1].build_time;
		level = level - 1;
		g.gl.UserBuilding[0, user_building_idx].idx			= idx;
		g.gl.UserBuilding[0, user_building_idx].model		= model;
		g.gl.UserBuilding[0, user_building_idx].cell_x		= (int)move_cell_pos.x;
		g.gl.UserBuilding[0, user_building_idx].cell_y		= (int)move_cell_pos.y;
		g.gl.UserBuilding[0, user_building_idx].level		= 0;
		g.gl.UserBuilding[0, user_building_idx].health		= hp;
		g.gl.UserBuilding[0, user_building_idx].build_time	= build_time;

		// Models 2 and 8 pay their build_iron cost from gold, and every other model pays from
		// iron. Each balance is clamped at zero instead of going negative. Costs are read from row
		// level + 1, the level being built.
		if ( model == 2 || model == 8 )
		{
			if ( g.gl.Building[model, level + 1].build_iron > 0 )
			{
				g.gl.User[0].gold -= g.gl.Building[model, level + 1].build_iron;
				if ( g.gl.User[0].gold <= 0 ) g.gl.User[0].gold = 0;
			}
		}
		else
		{
			if ( g.gl.Building[model, level + 1].build_iron > 0 )
			{
				g.gl.User[0].iron -= g.gl.Building[model, level + 1].build_iron;

				if ( g.gl.User[0].iron <= 0 ) g.gl.User[0].iron = 0;
			}
		}

		if ( g.gl.Building[model, level + 1].upgrade_doctor > 0 )
		{
			g.gl.User[0].doctor -= g.gl.Building[model, level + 1].upgrade_doctor;
			
			if ( g.gl.User[0].doctor <= 0 ) g.gl.User[0].doctor = 0;
		}

		// Only the first free builder slot (b_idx below zero) within max_builder is claimed; the
		// idle flag stops later free slots from also being taken. The slot index becomes
		// build_guage_timer_idx.
		bool idle = false;
		for ( int j = 0; j < g.gl.User[0].max_builder; j++ )
		{
			if ( idle == false && g.gl.UserBuilder[j].b_idx < 0 )
			{
				g.gl.UserBuilder[j].b_idx		= idx;
				g.gl.UserBuilder[j].b_model		= model;
				g.gl.UserBuilder[j].b_level		= level;
				g.gl.UserBuilder[j].second		= build_time;

				idle = true;

				build_guage_timer_idx = j;
			}
		}
		g.gl.User[0].builder++;

		is_build_mode = true;
		g.moneyVC.updateMoneyVC();

		// The gauge goes under labelTopRect, and its CanvasGroup is added to the label manager's
		// otherCanvasGroup. destroyBuildGuage reverses both steps.
		GameObject build_guage = Instantiate( g.bdm._building_build_guage );
		build_guage.transform.SetParent( labelTopRect );		

		BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
		building_label.canvas_buildGuage = build_guage.GetComponent<CanvasGroup>();
		building_label.otherCanvasGroup.Add( building_label.canvas_buildGuage );

		BuildingBuildGuage bbg = build_guage.GetComponent<BuildingBuildGuage>();
		this.build_guage = bbg;
		bbg.bldg = this;

		bbg.setTime( build_guage_timer_idx );

		// setBuildingModel runs only after level and build_time are updated, since those pick the
		// prefab. unsetMoveMode then writes the footprint into AvailableCell and stores cell_x and
		// cell_y.
		setBuildingModel();

		unsetMoveMode();
		g.gmm.unSelectObject( g.gmm.select_object );
		g.gmm.select_object = null;
		g.gmm.add_mode = false;
	}
	
	/// <summary>
	/// Starts an upgrade from level to level + 1. build_time and the costs come from the level + 1
	/// row, while level itself stays unchanged until completeBuildBuilding. The branches differ
	/// only in that models 2 and 8 pay from gold. With level above zero and build_time set,
	/// setBuildingModel shows the fence. Unlike buildBuilding, add_mode is left as it is.
	/// </summary>
	public void	upgradeBuilding()
	{
		if ( model == 2 || model == 8 )
		{
			build_time = g.gl.Building[model, level + 1].build_time;
			if ( g.gl.Building[model, level + 1].build_iron > 0 )
			{
				g.gl.User[0].gold -= g.gl.Building[model, level + 1].build_iron;
				if ( g.gl.User[0].gold <= 0 ) g.gl.User[0].gold = 0;
			}
			if ( g.gl.Building[model, level + 1].upgrade_doctor > 0 )
			{
				g.gl.User[0].doctor -= g.gl.Building[model, level + 1].upgrade_doctor;
				if ( g.gl.User[0].doctor <= 0 ) g.gl.User[0].doctor = 0;
			}
		}
		else if ( model > 16 )
		{
			build_time = g.gl.Building[model, level + 1].build_time;
			if ( g.gl.Building[model, level + 1].build_iron > 0 )
			{
				g.gl.User[0].iron -= g.gl.Building[model, level + 1].build_iron;
				if ( g.gl.User[0].iron <= 0 ) g.gl.User[0].iron = 0;
			}
			if ( g.gl.Building[model, level + 1].upgrade_doctor > 0 )
			{
				g.gl.User[0].doctor -= g.gl.Building[model, level + 1].upgrade_doctor;
				if ( g.gl.User[0].doctor <= 0 ) g.gl.User[0].doctor = 0;
			}
		}
		else
		{
			build_time = g.gl.Building[model, level + 1].build_time;
			if ( g.gl.Building[model, level + 1].build_iron > 0 )
			{
				g.gl.User[0].iron -= g.gl.Building[model, level + 1].build_iron;
				if ( g.gl.User[0].iron <= 0 ) g.gl.User[0].iron = 0;
			}

			if ( g.gl.Building[model, level + 1].upgrade_doctor > 0 )
			{
				g.gl.User[0].doctor -= g.gl.Building[model, level + 1].upgrade_doctor;
				if ( g.gl.User[0].doctor <= 0 ) g.gl.User[0].doctor = 0;
			}
		}
		g.moneyVC.updateMoneyVC();
		bool idle = false;
		// Builder claim as in buildBuilding: the first free slot within max_builder becomes
		// build_guage_timer_idx.
		for ( int j = 0; j < g.gl.User[0].max_builder; j++ )
		{
			if ( idle == false && g.gl.UserBuilder[j].b_idx < 0 )
			{
				g.gl.UserBuilder[j].b_idx		= idx;
				g.gl.UserBuilder[j].b_model		= model;
				g.gl.UserBuilder[j].b_level		= level;
				g.gl.UserBuilder[j].second		= build_time;

				idle = true;

				build_guage_timer_idx = j;
			}
		}
		g.gl.User[0].builder++;

		is_build_mode = true;
		g.moneyVC.updateMoneyVC();

		GameObject build_guage = Instantiate( g.bdm._building_build_guage );
		build_guage.transform.SetParent( labelTopRect );

		BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
		building_label.canvas_buildGuage = build_guage.GetComponent<CanvasGroup>();
		building_label.otherCanvasGroup.Add( building_label.canvas_buildGuage );

		BuildingBuildGuage bbg = build_guage.GetComponent<BuildingBuildGuage>();
		this.build_guage = bbg;
		bbg.bldg = this;

		bbg.setTime( build_guage_timer_idx );

		setBuildingModel();

		unsetMoveMode();
		g.gmm.unSelectObject( g.gmm.select_object );
		g.gmm.select_object = null;
	}

	/// <summary>
	/// Copies the builder slot's remaining seconds into build_time and the gauge. Progress is
	/// elapsed time over total: max_build_time 600 with 150 seconds left gives (600 - 150) / 600 =
	/// 0.75.
	/// </summary>
	public void updateBuildBuilding()
	{
		build_time = g.gl.UserBuilder[build_guage_timer_idx].second;

		build_guage.guageProgress.value = (float)( build_guage.max_build_time - g.gl.UserBuilder[build_guage_timer_idx].second ) / (float)build_guage.max_build_time;
		build_guage.textBuildTime.text = get_timer.getHourTimer( (long)g.gl.UserBuilder[build_guage_timer_idx].second );
	}

	/// <summary>
	/// Finishes a construction or upgrade. The stored level rises by one and is copied back, health
	/// refills to the new level's table value, and build_time drops to zero. Table side effects run
	/// before the scene check, so they happen even outside GameMain or on another base. The visual
	/// steps after the check run only on the player's own base.
	/// </summary>
	public void	completeBuildBuilding()
	{
		g.gl.UserBuilding[0, user_building_idx].level++;
		level = g.gl.UserBuilding[0, user_building_idx].level;

		g.gl.UserBuilding[0, user_building_idx].health = g.gl.Building[model, level].health;
		hp = g.gl.UserBuilding[0, user_building_idx].health;

		g.gl.UserBuilding[0, user_building_idx].build_time = 0;
		build_time = g.gl.UserBuilding[0, user_building_idx].build_time;

		// 건설 완료 후 처리
		afterCompleteBuildingInfoChange();		

		// 씬 운용 관련 처리
		if ( Application.loadedLevelName.Contains( "GameMain" ) == false || g.gl.BaseIndex != 0 ) return;

		// The gauge is removed before the model swap. setBuildingModel then sees build_time 0 and
		// loads the finished prefab.
		if ( build_guage != null )
		{
			destroyBuildGuage();
			build_guage = null;
		}

		// 건물 모델 변경
		setBuildingModel();

		// A stored level above 1 means an upgrade finished, and exactly 1 means a new building
		// finished.
		if ( g.gl.UserBuilding[0, user_building_idx].level > 1 )
		{
			addFadeoutMessage( g.sub_lang.getString("upgrade_complete") );
		}
		else if ( g.gl.UserBuilding[0, user_building_idx].level == 1 )
		{
			addFadeoutMessage( g.sub_lang.getString("build_complete") );
		}

		// 튜토리얼 처리
		if ( g.gl.TutorialOn )
		{
			// Each listed tutorial step advances by one when a construction finishes. The focus
			// marker is removed before the index changes, because destroyTutorialBuildingFocus
			// acts only while the index is still one of its listed steps.
			if ( g.gl.TutorialIdx == 7 )
			{
				destroyTutorialBuildingFocus();
				g.gl.TutorialIdx = 8;
				g.tutorial.updateView();
			}
			else if ( g.gl.TutorialIdx == 11 )
			{
				destroyTutorialBuildingFocus();
				g.gl.TutorialIdx = 12;
				g.tutorial.updateView();
			}
			else if ( g.gl.TutorialIdx == 15 )
			{
				destroyTutorialBuildingFocus();
				g.gl.TutorialIdx = 16;
				g.tutorial.updateView();
				g.bdm.unSelectBuilding( this.gameObject );
				g.gmm.before_select_object = null;
				g.gmm.select_object = null;
			}
			else if ( g.gl.TutorialIdx == 18 )
			{
				destroyTutorialBuildingFocus();
				g.gl.TutorialIdx = 19;
				g.tutorial.updateView();
			}

			// While the tutorial runs, a still-selected building is also unselected after
			// completion.
			if ( is_selected == true )
			{
				g.bdm.unSelectBuilding( this.gameObject );
				g.gmm.before_select_object = null;
				g.gmm.select_object = null;
			}
		}

		// The upgrade particle is chosen by footprint size and placed at the model, rotated -90
		// degrees on X like the dust and collect particles.
		UnityEngine.Object particle = Instantiate( Resources.Load( "Prefabs/Building/Particle/upgrade_" + size ), building_model.transform.position, Quaternion.Euler( new Vector3( -90.0f, 0.0f, 0.0f ) ) );

		if ( is_selected == true )
		{
			// 건설 완료 후 빌딩 정보창 갱신
			labelManagerRect.GetComponent<BuildingLabelManager>().updateLabelManager();
		}

		// 효과 범위 녹화기능 ( CC, DEFEN, MISSILE )
		if ( area != null )
		{
			g.gl.SetLayer( area.gameObject, "GameMain" );
			// The area scales to the new level's range. offAreaAnimation runs when the tween
			// starts, and onAreaAnimation runs when it ends but acts only if the building is still
			// selected.
			int range = g.gl.Building[model, level].range;
			area.DOScale( new Vector3( range, range, range ), g.gmm.bldg_tween_time ).SetEase( Ease.InOutSine ).OnStart( offAreaAnimation ).OnComplete( onAreaAnimation );
			area_mat.DOKill();
			area_mat.DOFade( 1.0f, g.gmm.bldg_tween_time ).SetEase( Ease.InOutSine );
		}
	}

	// 건설 완료 후 처리
	public void afterCompleteBuildingInfoChange()
	{
		// Applies the model-specific table changes for the level just reached. Several cases
		// return early when not on the home base in GameMain, and in those cases the table writes
		// come first, so only the UI refresh is skipped.
		switch ( model )
		{
			case 0:		// CC
				// Model 0 mirrors its level into record column 0. When fake_cc_idx points at a
				// registered building, that building's record level is raised too, and on the home
				// scene its model is refreshed.
				g.gl.UserBuilding[0, 0].level = level;
				if ( g.bdm.fake_cc_idx > -1 )
				{
					g.gl.UserBuilding[0, g.bdm.building_list[g.bdm.fake_cc_idx].user_building_idx].level++;
					if ( Application.loadedLevelName.Contains( "GameMain" ) == true && g.gl.BaseIndex == 0 )
					{
						g.bdm.building_list[g.bdm.fake_cc_idx].level = g.gl.UserBuilding[0, g.bdm.building_list[g.bdm.fake_cc_idx].user_building_idx].level;
						g.bdm.building_list[g.bdm.fake_cc_idx].setBuildingModel();
					}
				}

				// On odd levels the lot becomes 20 + level (level 3 gives 23), and the available
				// cells are recomputed for the new size.
				if ( level % 2 == 1 )
				{
					g.gl.User[0].lot_size = 20 + level;
					g.gl.UpdateAvailableCell();
				}
				break;
			case 1:		// 금광			
			case 2:		// 철광
				if ( level == 1 )
				{
					// The first completion appends a mine slot at UserMineNum. Later levels reuse
					// collection_balloon_timer_idx, and the balloon is only spawned on the home
					// scene.
					collection_balloon_timer_idx = g.gl.UserMineNum;
					g.gl.UserMine[collection_balloon_timer_idx].b_idx		= idx;
					g.gl.UserMineNum++;
					if ( Application.loadedLevelName.Contains( "GameMain" ) == true && g.gl.BaseIndex == 0 ) addCollectBalloon();
				}
				// Production is stored per hour, so 7200 becomes 2 per second.
				g.gl.UserMine[collection_balloon_timer_idx].prod_per_second	= g.gl.Building[model, level].production / 3600.0f;
				g.gl.UserMine[collection_balloon_timer_idx].max_storage		= g.gl.Building[model, level].max_storage;
				break;
			case 3:		// 폭격기 공장
				if ( level == 1 )
				{
					g.gl.UserBomberFactory[g.gl.UserBomberFactoryNum].building_idx	= idx;
					g.gl.UserBomberFactoryNum++;
				}
				break;
			case 4:		// 병영
				if ( level == 1 )
				{
					g.gl.UserBarrackIdx = idx;
				}
				break;
			case 5:		// 무기고
				if ( level == 1 )
				{
					g.gl.UserArmoryIdx = idx;
				}
				break;
			case 6:		// 의료원
				if ( level == 1 )
				{
					g.gl.UserAcademyIdx = idx;
				}
				// The doctor cap becomes the max_storage value of the new level.
				g.gl.User[0].max_doctor = g.gl.Building[model, level].max_storage;
				if ( Application.loadedLevelName.Contains( "GameMain" ) == false || g.gl.BaseIndex != 0 ) return;
				g.moneyVC.updateMoneyVC();
				break;
			case 7:		// 금고
			case 8:		// 은행
				{
					// Only the gain between this level and the previous one is added to the user's
					// cap, so going from 3000 to 5000 adds 2000. At level 1 the level-0 row is the
					// base.
					int plus_user_storage = g.gl.Building[model, level].max_storage - g.gl.Building[model, level - 1].max_storage;
					if ( model == 7 )
					{
						g.gl.User[0].max_gold += plus_user_storage;
					}
					else if ( model == 8 )
					{
						g.gl.User[0].max_iron += plus_user_storage;
					}
				}
				if ( Application.loadedLevelName.Contains( "GameMain" ) == false || g.gl.BaseIndex != 0 ) return;
				g.moneyVC.updateMoneyVC();
				break;
			case 9:		// 격납고
				// Later levels add only the capacity gain. The first completion registers a hangar
				// slot and adds the full level-1 capacity, and if a repair is already running the
				// model is refreshed so the particle check sees this hangar.
				if ( level > 1 )
				{
					g.gl.User[0].hangar_capacity += (g.gl.Building[model, level].max_storage - g.gl.Building[model, level - 1].max_storage);
				}
				else if ( level == 1 )
				{
					g.gl.UserHangar[g.gl.UserHangarNum].b_idx = idx;
					g.gl.UserHangarNum++;

					if ( g.gl.UserHangarRepairBomberIdx > -1 )
					{
						setBuildingModel();
					}

					g.gl.User[0].hangar_capacity += g.gl.Building[model, level].max_storage;					
				}
				break;
			case 10:	// 기술센터
				if ( level == 1 )
				{
					g.gl.UserTechCenterIdx = idx;
				}
				break;
			case 11:	// 연구소
				if ( level == 1 )
				{
					g.gl.UserLaboratoryIdx = idx;
					// A new lab slot is appended with no technology (-1) and zeroed timers. The
					// tech slot UI is refreshed only on the home scene.
					g.gl.UserLaboratory[g.gl.UserLaboratoryNum].idx				= g.gl.UserLaboratoryNum;
					g.gl.UserLaboratory[g.gl.UserLaboratoryNum].technology		= -1;
					g.gl.UserLaboratory[g.gl.UserLaboratoryNum].develope_time	= 0;
					g.gl.UserLaboratory[g.gl.UserLaboratoryNum].active_count	= 0;
					g.gl.UserLaboratory[g.gl.UserLaboratoryNum].active_time		= 0;
					g.gl.UserLaboratoryNum++;
					if ( Application.loadedLevelName.Contains( "GameMain" ) == false || g.gl.BaseIndex != 0 ) return;
					g.moneyVC.updateTechSlot();
				}
				break;
			case 14:	// 핵미사일
				if ( level == 1 )
				{
					// Models 14 and 15 record idx as their order building and set the count to 1,
					// then refresh the model so the prefab suffix uses the new count.
					g.gl.SiloOrderBuildingIndex = idx;
					g.gl.User[0].silo_num = 1;
					if ( Application.loadedLevelName.Contains( "GameMain" ) == false || g.gl.BaseIndex != 0 ) return;
					setBuildingModel();
				}
				break;
			case 15:		// THAAD
				if ( level == 1 )
				{
					g.gl.ThaadOrderBuildingIndex = idx;
					g.gl.User[0].thaad_num = 1;
					if ( Application.loadedLevelName.Contains( "GameMain" ) == false || g.gl.BaseIndex != 0 ) return;
					setBuildingModel();
				}
				break;
			case 16:	// NEW CC
				// Model 16 only records its idx in fake_cc_idx, which case 0 uses on later
				// completions.
				g.bdm.fake_cc_idx = idx;
				break;
		}
	}

	/// <summary>
	/// Undoes the gauge registration made by buildBuilding or upgradeBuilding. The canvas group is
	/// removed from otherCanvasGroup before the gauge is destroyed, then build mode ends and the
	/// label manager switches its mode. Callers clear build_guage themselves, as
	/// completeBuildBuilding does.
	/// </summary>
	public void	destroyBuildGuage()
	{
		BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
		building_label.otherCanvasGroup.Remove( building_label.canvas_buildGuage );
		building_label.canvas_buildGuage = null;

		Destroy( build_guage.gameObject );

		is_build_mode = false;
		building_label.setBuildingMode();
	}

	/// <summary>
	/// Refreshes the balloon flags for models 1, 2 and 6 and redraws the balloon. The early return
	/// on a missing mine slot applies to every branch.
	/// </summary>
	public void	updateProductResources()
	{
		if ( collection_balloon_timer_idx == -1 ) return;

		if ( model == 1 )
		{
			// The stored amount is clamped to the current level's max_storage.
			if ( g.gl.UserMine[collection_balloon_timer_idx].amount >= g.gl.Building[model, level].max_storage )
			{
				g.gl.UserMine[collection_balloon_timer_idx].amount = g.gl.Building[model, level].max_storage;
			}

			// The balloon is disabled while the user's gold is at or above max_gold, and enabled
			// otherwise.
			if ( g.gl.User[0].gold >= g.gl.User[0].max_gold )
			{
				if ( collection_balloon.is_enabled == true )
				{
					collection_balloon.is_enabled = false;
				}
			}
			else
			{
				if ( collection_balloon.is_enabled == false )
				{
					collection_balloon.is_enabled = true;
				}
			}

			// The balloon turns active once the stored amount exceeds one twelfth of hourly
			// production (production 1200 gives a threshold of 100) and the mine's building,
			// looked up by b_idx, is not under construction.
			if ( g.gl.UserMine[collection_balloon_timer_idx].amount > g.gl.Building[model, level].production / 12.0f && g.bdm.building_list[g.gl.UserMine[collection_balloon_timer_idx].b_idx].build_time <= 0 )
			{
				if ( collection_balloon.is_active == false )
				{
					collection_balloon.is_active = true;
				}
			}
			else
			{
				if ( collection_balloon.is_active == true )
				{
					collection_balloon.is_active = false;
				}
			}

			collection_balloon.updateBalloon();
		}
		else if ( model == 2 )
		{
			if ( g.gl.UserMine[collection_balloon_timer_idx].amount >= g.gl.Building[model, level].max_storage )
			{
				g.gl.UserMine[collection_balloon_timer_idx].amount = g.gl.Building[model, level].max_storage;
			}

			// The same rules as model 1 apply here, but checked against iron and max_iron.
			if ( g.gl.User[0].iron >= g.gl.User[0].max_iron )
			{
				if ( collection_balloon.is_enabled == true )
				{
					collection_balloon.is_enabled = false;
				}
			}
			else
			{
				if ( collection_balloon.is_enabled == false )
				{
					collection_balloon.is_enabled = true;
				}
			}

			if ( g.gl.UserMine[collection_balloon_timer_idx].amount > g.gl.Building[model, level].production / 12.0f && g.bdm.building_list[g.gl.UserMine[collection_balloon_timer_idx].b_idx].build_time <= 0 )
			{
				if ( collection_balloon.is_active == false )
				{
					collection_balloon.is_active = true;
				}
			}
			else
			{
				if ( collection_balloon.is_active == true )
				{
					collection_balloon.is_active = false;
				}
			}

			collection_balloon.updateBalloon();
		}
		else if ( model == 6 && collection_balloon != null )	// doctor
		{
			if ( g.gl.User[0].doctor >= g.gl.User[0].max_doctor )
			{
				if ( collection_balloon.is_enabled == true )
				{
					collection_balloon.is_enabled = false;
				}
			}
			else
			{
				if ( collection_balloon.is_enabled == false )
				{
					collection_balloon.is_enabled = true;
				}
			}

			// The balloon turns active when DoctorEduSecond has run out, doctor_end_time is set,
			// and the building at UserAcademyIdx is not under construction.
			if ( g.gl.DoctorEduSecond <= 0 && g.gl.User[0].doctor_end_time > 0 && g.bdm.building_list[g.gl.UserAcademyIdx].build_time <= 0 )
			{
				if ( collection_balloon.is_active == false )
				{
					collection_balloon.is_active = true;
				}
			}
			else
			{
				if ( collection_balloon.is_active == true )
				{
					collection_balloon.is_active = false;
				}
			}

			collection_balloon.updateBalloon();
		}
	}

	/// <summary>
	/// Moves the mine's stock into gold (model 1) or iron (model 2), limited by free capacity. It
	/// then reports to the server and shows feedback. Ignored in add mode.
	/// </summary>
	public void	collectResources( bool particle )
	{
		if ( g.gmm.add_mode == true ) return;

		int storage = 0;
		int amount	= 0;
		if ( model == 1 )
		{
			// Free space is cap minus stock, and the amount taken is the smaller of that and the
			// floored stored amount. With max_gold 1000, gold 950 and 80.7 stored, storage is 50,
			// amount is 50, and 30.7 stays in the mine.
			storage = g.gl.User[0].max_gold - g.gl.User[0].gold;
			if ( storage >= Mathf.FloorToInt( g.gl.UserMine[collection_balloon_timer_idx].amount ) )
			{
				amount = Mathf.FloorToInt( g.gl.UserMine[collection_balloon_timer_idx].amount );
			}
			else
			{
				amount = storage;
			}

			// Less than one unit returns before any request, sound or message.
			if ( amount < 1 )
			{
				return;
			}

			g.gl.User[0].gold += amount;
			g.gl.UserMine[collection_balloon_timer_idx].amount -= amount;

			g.gl.PlaySound_gold_collect();
		}
		else if ( model == 2 )
		{
			storage = g.gl.User[0].max_iron - g.gl.User[0].iron;
			if ( storage >= Mathf.FloorToInt( g.gl.UserMine[collection_balloon_timer_idx].amount ) )
			{
				amount = Mathf.FloorToInt( g.gl.UserMine[collection_balloon_timer_idx].amount );
			}
			else
			{
				amount = storage;
			}

			if ( amount < 1 )
			{
				return;
			}

			g.gl.User[0].iron += amount;
			g.gl.UserMine[collection_balloon_timer_idx].amount -= amount;

			g.gl.PlaySound_iron_collect();
		}

		// The fields are joined by "` ". request_idx is set before the call so that the reply is
		// read as a collect response.
		string value = string.Format( "{0}` {1}` {2}` {3}` {4}", idx, amount, g.gl.UserMine[collection_balloon_timer_idx].amount, g.gl.UserID, g.gl.Passwd );
		request_idx = REQUEST.COLLECT_RESOURCES;
		RequestToServer( "building/collect_resources.php", value, false );

		// The collect particle is optional, so callers can take resources without the effect.
		if ( particle == true )
		{			
			Instantiate( particle_collect, building_model.transform.position, Quaternion.Euler( new Vector3( -90.0f, 0.0f, 0.0f ) ) );
		}

		addFadeoutMessage( model, amount );
		g.moneyVC.updateMoneyVC();
	}

	/// <summary>
	/// Spawns a fade-out message under labelTopRect, registers its CanvasGroup with the label
	/// manager, and passes the model and amount to setResources. Each call replaces
	/// canvas_fadeoutMessage with the newest message.
	/// </summary>
	public void	addFadeoutMessage( int model, int prod_amount )
	{
		GameObject fadeout_message = Instantiate( g.bdm._building_fadeout_message );
		fadeout_message.transform.SetParent( labelTopRect );

		BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
		building_label.canvas_fadeoutMessage = fadeout_message.GetComponent<CanvasGroup>();
		building_label.otherCanvasGroup.Add( building_label.canvas_fadeoutMessage );

		BuildingFadeoutMessage bfom = fadeout_message.GetComponent<BuildingFadeoutMessage>();
		bfom.bldg = this;
		bfom.setResources( model, prod_amount );
	}

	/// <summary>
	/// Registers a fade-out message the same way as the other overload, but the message shows a
	/// ready-made string.
	/// </summary>
	public void addFadeoutMessage( string value )
	{
		GameObject fadeout_message = Instantiate( g.bdm._building_fadeout_message );
		fadeout_message.transform.SetParent( labelTopRect );

		BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
		building_label.canvas_fadeoutMessage = fadeout_message.GetComponent<CanvasGroup>();
		building_label.otherCanvasGroup.Add( building_label.canvas_fadeoutMessage );

		BuildingFadeoutMessage bfom = fadeout_message.GetComponent<BuildingFadeoutMessage>();
		bfom.bldg = this;
		bfom.setText( value );
	}

	/// <summary>
	/// Only models 3, 4, 5, 6, 10, 14 and 15 get a produce gauge; any other model leaves this as a
	/// no-op. The gauge is linked to this building before its image and time are set. Model 3 turns
	/// its particles on, matching the produce_guage test in setBuildingModel.
	/// </summary>
	public void	addProduceGuage()
	{
		if ( model == 3 ||
			   model == 4 ||
			   model == 5 ||
			   model == 6 ||
			   model == 10 ||
			   model == 14 ||
			   model == 15 )
		{
			GameObject produce_guage = Instantiate( g.bdm._building_produce_guage );
			produce_guage.transform.SetParent( labelTopRect );

			BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
			building_label.canvas_produceGuage = produce_guage.GetComponent<CanvasGroup>();
			building_label.otherCanvasGroup.Add( building_label.canvas_produceGuage );

			BuildingProduceGuage bpg = produce_guage.GetComponent<BuildingProduceGuage>();
			bpg.bldg = this;
			this.produce_guage = bpg;

			bpg.setImage();
			bpg.setTime();

			if (model == 3)
			{
				building_model.GetComponent<BuildingParticleController>().EnableParticle();
			}
		} 
	}

	/// <summary>
	/// Progress follows the same formula as the build gauge: max_produce_time 300 with 60 left
	/// gives 0.8. The text shows the time still left.
	/// </summary>
	public void	updateProduceGuage( int time )
	{
		produce_time = time;

		produce_guage.guageProgress.value = (float)( produce_guage.max_produce_time - produce_time ) / (float)produce_guage.max_produce_time;
		produce_guage.textProdTime.text = get_timer.getHourTimer( (long)produce_time );
	}

	/// <summary>
	/// Removes the gauge for the same model set as addProduceGuage. The label manager and the gauge
	/// are each null-checked, and model 3 turns its particles off.
	/// </summary>
	public void	destroyProduceGuage()
	{
		if ( model == 3 ||
			   model == 4 ||
			   model == 5 ||
			   model == 6 ||
			   model == 10 ||
			   model == 14 ||
			   model == 15 )
		{
			BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
			if ( building_label != null )
			{
				building_label.otherCanvasGroup.Remove( building_label.canvas_produceGuage );
				building_label.canvas_produceGuage = null;
			}

			if ( produce_guage != null )
			{
				Destroy( produce_guage.gameObject );
			}

			if (model == 3)
			{
				building_model.GetComponent<BuildingParticleController>().DisableParticle();	
			}
		}
	}

	/// <summary>
	/// Only models 1, 2, 5, 6, 14 and 15 get a balloon. The new balloon is linked to this building,
	/// and its CanvasGroup is registered like the other widgets.
	/// </summary>
	public void	addCollectBalloon()
	{
		if ( model == 1 ||
			   model == 2 ||
			   model == 5 ||
			   model == 6 ||
			   model == 14 ||
			   model == 15 )
		{
			GameObject collection_balloon = Instantiate( g.bdm._building_collection_balloon );
			collection_balloon.transform.SetParent( labelTopRect );

			BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
			building_label.canvas_collectionBallon = collection_balloon.GetComponent<CanvasGroup>();
			building_label.otherCanvasGroup.Add( building_label.canvas_collectionBallon );

			BuildingCollectionBalloon cbg = collection_balloon.GetComponent<BuildingCollectionBalloon>();
			cbg.bldg = this;
			cbg.setImage();

			this.collection_balloon = cbg;

			// && binds tighter than ||, so this covers models 1, 2 and 6, which take their collect
			// particle from g.bdm.particle_collect indexed by model.
			if ( model >= 1 && model <= 2 || model == 6 )
			{
				particle_collect = g.bdm.particle_collect[model];
			}
		}
	}

	public void	destroyCollectionBalloon()
	{
		// Only models 5, 6, 14 and 15 remove their balloon here. Mines keep theirs, and
		// updateProductResources toggles its flags instead.
		if ( model == 5 ||
			   model == 6 ||
			   model == 14 ||
			   model == 15 )
		{
			BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
			building_label.otherCanvasGroup.Remove( building_label.canvas_collectionBallon );
			building_label.canvas_collectionBallon = null;

			Destroy( collection_balloon.gameObject );
		}
	}

	/// <summary>
	/// Model 5 turns finished production into a new building for the player to place. Model 6 hires
	/// one doctor. Both are ignored in add mode.
	/// </summary>
	public void	collectProduction()
	{
		if ( g.gmm.add_mode == true )
		{
			return;
		}

		// 무기고새로만들기
		if ( model == 5 )
		{
			// The current selection is dropped first, so the new building can become the selection
			// in SelectDelay.
			if ( g.gmm.select_object != null )
			{
				g.gmm.unSelectObject( g.gmm.select_object );
				g.gmm.select_object = null;
			}

			g.gl.PrintAvailableCell();
			// A free 2x2 spot is searched for; a 9999 coordinate means none was found, and a
			// message box is shown with nothing else changed.
			Vector2 snail_cell_pos = snailChecker( 2 );
			if ( snail_cell_pos.x >= 9999 || snail_cell_pos.y >= 9999 )
			{
				Debug.Log( "공간없음" );
				showMessageBox( 2, 183 );
				return;
			}

			// The camera is zoomed to 15 and centred, and add_mode is turned on, so
			// collectResources, resetPosition and the other add-mode checks stay out of the way
			// during placement.
			g.gmm._mainCamera.orthographicSize = 15.0f;
			g.gmm._mainCamera.transform.localPosition = Vector3.zero;
			g.gmm.add_mode = true;

			// The new idx is the idx of the last entry in building_obj_list plus one. It is mapped
			// in building_list_idx to the current number of entries.
			int last_building_idx = g.bdm.building_obj_list[g.bdm.building_obj_list.Count - 1].GetComponent<Building>().idx;
			int add_bldg_build_time = 0;
			// The new building starts at level 1 with zero build time and the level-1 health of
			// the armory's production_model.
			int add_bldg_health = g.gl.Building[g.gl.UserArmory.production_model, 1].health;
			
			g.bdm.building_list_idx.Add( last_building_idx + 1, g.bdm.building_list_idx.Count );
			g.bdm.addBuilding( g.gl.UserBuildingNum[0], last_building_idx + 1, g.gl.UserArmory.production_model, 1, (int)snail_cell_pos.x, (int)snail_cell_pos.y, add_bldg_build_time, add_bldg_health );
			destroyCollectionBalloon();

			// SelectDelay waits one frame, so the new building's Start has run and its cell_pos
			// and sprite arrays exist before it is selected and moved.
			StartCoroutine( "SelectDelay" );
		}
		// 의료원
		else if ( model == 6 )
		{
			// At the doctor cap nothing happens: no sound, request or balloon change.
			if( g.gl.User[0].max_doctor <= g.gl.User[0].doctor )
			{
				Debug.Log( "MAX DOCTOR!" );
				return;
			}

			g.gl.PlaySound_doctor_collect();

			// The count rises locally before the request is sent. doctor_end_time is reset to 0,
			// so the balloon condition in updateProductResources fails until it is set again.
			g.gl.User[0].doctor++;

			string value = string.Format( "{0}` {1}", g.gl.UserID, g.gl.Passwd );
			request_idx = REQUEST.HIRE_DOCTOR;
			RequestToServer( "building/hire_doctor.php", value );
			destroyCollectionBalloon();

			addFadeoutMessage( 3, 1 );

			Instantiate( particle_collect, building_model.transform.position, Quaternion.Euler( new Vector3( -90.0f, 0.0f, 0.0f ) ) );

			g.gl.User[0].doctor_end_time = 0L;
			g.moneyVC.updateMoneyVC();
		}
	}

	/// <summary>
	/// Walks outward in a square spiral and returns the first cell where a size x size footprint
	/// fits with its one-cell margin. It returns (9999, 9999) once rings up to lot_size / 2 are
	/// used up. Directions are 0 for +x, 1 for +y, 2 for -x and 3 for -y.
	/// </summary>
	private Vector2 snailChecker( int size )
	{
		int direction = 0;
		int max = g.gl.User[0].lot_size / 2;

		int iter_x = 0;
		int iter_y = 0;

		// With r = 1 the cells tested are (1,0), (1,1), (0,1), (-1,1), (-1,0) and (-1,-1). Then
		// direction 3 overruns, steps back and right to (0,-1), r becomes 2, and that cell is
		// tested next.
		int r = 1;

		add_bldg_overlap = false;
		add_bldg_size = size;

		while ( r <= max )
		{
			switch ( direction )
			{
				case 0 :
					{
						iter_x++;
						// A step past the ring radius, or past max - size + 1 on the positive
						// sides, is undone and the direction turns. With max 12 and size 2, x
						// stops at 11, so the footprint covers cells 11 and 12. add_bldg_overlap
						// keeps its last value, which is true because otherwise the search would
						// have returned, so the loop goes on.
						if ( iter_x > r || iter_x > max - size + 1 )
						{
							iter_x--;
							direction = ( direction + 1 ) % 4;
						}
						else
						{
							add_bldg_overlap = snailOverlapCheck( iter_x, iter_y );
						}
					}
					break;
				case 1 :
					{
						iter_y++;
						if ( iter_y > r || iter_y > max - size + 1 )
						{
							iter_y--;
							direction = ( direction + 1 ) % 4;
						}
						else
						{
							add_bldg_overlap = snailOverlapCheck( iter_x, iter_y );
						}
					}
					break;
				case 2 :
					{
						iter_x--;
						if ( iter_x < r * (-1) || iter_x < max * (-1) )
						{
							iter_x++;
							direction = ( direction + 1 ) % 4;
						}
						else
						{
							add_bldg_overlap = snailOverlapCheck( iter_x, iter_y );
						}
					}
					break;
				case 3 :
					{
						iter_y--;
						if ( iter_y < r * (-1) || iter_y < max * (-1) )
						{
							iter_y++;
							iter_x++;
							direction = ( direction + 1 ) % 4;
							r++;
						}
						// Unlike the other directions, this test also runs on a turn, so the first
						// cell of each new ring is checked.
						add_bldg_overlap = snailOverlapCheck( iter_x, iter_y );
					}
					break;
			}

			if ( add_bldg_overlap == false )
			{
				return new Vector2( (float)iter_x, (float)iter_y );
			}
		}

		// out
		return new Vector2( 9999, 9999 );
	}

	/// <summary>
	/// Reports whether a footprint of add_bldg_size, whose lowest cell is (x, y), collides with
	/// anything. It scans the (size + 2) square that adds a one-cell margin. Cells outside the lot
	/// are skipped, margin cells holding 2 are ignored, and any other cell above zero counts as a
	/// collision.
	/// </summary>
	private bool snailOverlapCheck( int x, int y )
	{
		for ( int j = 0; j < add_bldg_size + 2; j++ )
		{
			for ( int i = 0; i < add_bldg_size + 2; i++ )
			{
				if ( (y - 1 + j) < g.gl.User[0].lot_size / 2 * (-1) || (y - 1 + j) > g.gl.User[0].lot_size / 2 ) continue;
				if ( (x - 1 + i) < g.gl.User[0].lot_size / 2 * (-1) || (x - 1 + i) > g.gl.User[0].lot_size / 2 ) continue;

				// AvailableCell is indexed [y + half, x + half], where half is lot_size / 2, so
				// with lot_size 24 the cell x = -12 is column 0.
				if ( ( j == 0 || j == (add_bldg_size + 1) || i == 0 || i == (add_bldg_size + 1) ) && g.gl.AvailableCell[y + g.gl.User[0].lot_size / 2 - 1 + j, x + g.gl.User[0].lot_size / 2 - 1 + i] == 2 ) continue;

				if ( g.gl.AvailableCell[y + g.gl.User[0].lot_size / 2 - 1 + j, x + g.gl.User[0].lot_size / 2 - 1 + i] > 0 )
				{					
					return true;
				}
			}
		}

		return false;
	}

	public void	addTutorialBuildingFocus()
	{
		if ( g.gl.TutorialOn == true )
		{
			if ( g.gl.TutorialIdx == 7 || g.gl.TutorialIdx == 11 || g.gl.TutorialIdx == 15 || g.gl.TutorialIdx == 18 || g.gl.TutorialIdx == 19 || g.gl.TutorialIdx == 40 )
			{
				BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
				if ( building_label.canvas_tutorialFocus != null )
				{
					Destroy( building_label.canvas_tutorialFocus.gameObject );
				}

				GameObject obj = (GameObject)Instantiate( Resources.Load("Prefabs/Misc/TutorialUnblockFocus") );
				obj.SendMessage( "startBuildingFocusAnimation", labelManagerRect );
				building_label.canvas_tutorialFocus = obj.GetComponent<CanvasGroup>();
			}
		}
	}

	public void	destroyTutorialBuildingFocus()
	{
		if ( g.gl.TutorialOn == true )
		{
			if ( g.gl.TutorialIdx == 7 || g.gl.TutorialIdx == 11 || g.gl.TutorialIdx == 15 || g.gl.TutorialIdx == 18 || g.gl.TutorialIdx == 19 || g.gl.TutorialIdx == 40 )
			{
				BuildingLabelManager building_label = g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>();
				if ( building_label.canvas_tutorialFocus != null )
				{
					Destroy( building_label.canvas_tutorialFocus.gameObject );
				}
			}
		}
	}

	/// <summary>
	/// Selects the newest object in building_obj_list through objectSelectChecker, as if it had
	/// been tapped. It sets add_mode again, puts the building into move mode, checks its area, and
	/// moves it onto its own cell_pos so move_cell_pos and the visuals agree.
	/// </summary>
	private IEnumerator SelectDelay()
	{
		// 무기고 생산.
		yield return null;
		g.gmm.hit_obj = g.bdm.building_obj_list[g.bdm.building_obj_list.Count - 1];
		g.gmm.objectSelectChecker();

		g.gmm.add_mode = true;

		Building add_bldg = g.gmm.select_object.GetComponent<Building>();
		add_bldg.setMoveMode();
		add_bldg.areaCheck();
		add_bldg.moveBuilding( new Vector2( add_bldg.cell_pos.x, add_bldg.cell_pos.y ) );
	}

	/// <summary>
	/// Works on the home base only. It places the object at set_pos, with x going to local x and y
	/// to local z, and updates move_cell_pos while cell_pos keeps the committed spot. While moving,
	/// it cancels the selection jump, resets the scale, and raises building_center by the 0.3 lift
	/// used in move mode.
	/// </summary>
	public void	moveBuilding( Vector2 set_pos )
	{
		if ( g.gl.BaseIndex != 0 )
		{
			return;
		}

		transform.localPosition = new Vector3( set_pos.x, 0.0f, set_pos.y );
		building_pos = building.localPosition;

		if ( is_moving == true )
		{
			DOTween.Kill( "sizeUpBuilding" );
			building.localScale = Vector3.one;

			building_center = new Vector3( floor.position.x, floor.position.y + 0.3f, floor.position.z );
		}
		else
		{
			building_center = floor.position;
		}

		move_cell_pos = new Vector2( transform.localPosition.x, transform.localPosition.z );
	}

	/// <summary>
	/// Runs only in add mode or while selected. The footprint from move_cell_pos to move_cell_pos +
	/// size - 1 must lie within plus or minus lot_size / 2, so with lot 24 and size 3 valid x runs
	/// from -12 to 10. Each outcome sets impossible_area, recolours the floor, and in add mode
	/// toggles the OK button.
	/// </summary>
	public void areaCheck()
	{
		if ( g.gmm.add_mode == true || is_selected == true )
		{
			if ( move_cell_pos.x < g.gl.User[0].lot_size / 2 * (-1)
					|| move_cell_pos.x + size - 1 > g.gl.User[0].lot_size / 2
					|| move_cell_pos.y < g.gl.User[0].lot_size / 2 * (-1)
					|| move_cell_pos.y + size - 1 > g.gl.User[0].lot_size / 2 )
			{
				impossible_area = true;
				updateFloorColor();
				if (  g.gmm.add_mode == true )
				{
					g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>().buildingOkButtonDisable();
				}
			}
			else if ( overlapCheck( (int)move_cell_pos.x, (int)move_cell_pos.y ) == true )
			{
				impossible_area = true;
				updateFloorColor();
				if (  g.gmm.add_mode == true )
				{
					g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>().buildingOkButtonDisable();
				}
			}
			else
			{
				impossible_area = false;
				updateFloorColor();
				if (  g.gmm.add_mode == true )
				{
					g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>().buildingOkButtonEnable();
				}
			}
		}
	}

	/// <summary>
	/// Runs the same test as snailOverlapCheck but with this building's own size. Outside add mode,
	/// setMoveMode has already freed the building's cells, so it does not collide with its own
	/// footprint.
	/// </summary>
	private bool overlapCheck( int x, int y )
	{
		for ( int j = 0; j < size + 2; j++ )
		{
			for ( int i = 0; i < size + 2; i++ )
			{
				if ( ( y - 1 + j ) < g.gl.User[0].lot_size / 2 * (-1) || ( y - 1 + j ) > g.gl.User[0].lot_size / 2 ) continue;
				if ( ( x - 1 + i ) < g.gl.User[0].lot_size / 2 * (-1) || ( x - 1 + i ) > g.gl.User[0].lot_size / 2 ) continue;

				if ( ( j == 0 || j == ( size + 1 ) || i == 0 || i == ( size + 1 ) ) && g.gl.AvailableCell[y + g.gl.User[0].lot_size / 2 - 1 + j, x + g.gl.User[0].lot_size / 2 - 1 + i] == 2 ) continue;

				if ( g.gl.AvailableCell[y + g.gl.User[0].lot_size / 2 - 1 + j, x + g.gl.User[0].lot_size / 2 - 1 + i] > 0 )
				{					
					return true;
				}
			}
		}

		return false;
	}

	public void	moveEndedBuilding()
	{
	}

	/// <summary>
	/// Home base only. Only the first call sets is_moving, frees the footprint in AvailableCell
	/// (outside add mode), hides the label, starts the floor pulse and shows the grid. The 0.3 lift
	/// runs on every call.
	/// </summary>
	public void	setMoveMode()
	{
		if ( g.gl.BaseIndex != 0 )
		{
			return;
		}

		if ( is_moving == false )
		{
			is_moving = true;

			if ( g.gmm.add_mode == false )
			{
				g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>().buildingMovingFadeOut();
				// 점유한 타일 영역을 MOVE STATUS 로 변환
				availableCellEdit( 0 );
			}

			StopCoroutine( "floorGradient" );
			StartCoroutine( "floorGradient" );

			g.gmm.fadeInMapGrid();
		}

		building.localPosition = new Vector3( building.localPosition.x, 0.3f, building.localPosition.z );
	}

	public void	unsetMoveMode()
	{
		if ( g.gl.BaseIndex != 0 )
		{
			return;
		}

		// Leaving move mode is refused while the spot is blocked; the building stays moving and no
		// cells are rewritten.
		if ( overlab_cnt > 0 || impossible_area == true ) return;

		if ( is_moving == true )
		{
			if ( g.gl != null ) g.gl.PlaySound_building_replacement();

			building_center = floor.position;

			bool is_original = false;
			// Comparing the committed cell with the transform detects a drop in the same place,
			// which skips the server request.
			if ( cell_pos == new Vector2( transform.localPosition.x, transform.localPosition.z ) )
			{
				is_original = true;
			}

			// 원본 위치 자료 갱신
			cell_pos = move_cell_pos = new Vector2( transform.localPosition.x, transform.localPosition.z );

			// Any earlier FALL tween is killed so two drops do not fight over the height. The
			// building then falls to 0 in 0.2 seconds.
			DOTween.Kill( "FALL" );
			building.DOLocalMoveY( 0.0f, 0.2f ).SetEase( Ease.InQuad ).SetId( "FALL" );

			g.gmm.fadeOutMapGrid();

			// 점유한 타일 영역을 available cell 로 다시 변환
			availableCellEdit( 1 );


			// 사용자 위치 자료 갱신
			g.gl.UserBuilding[0, user_building_idx].cell_x = (int)cell_pos.x;
			g.gl.UserBuilding[0, user_building_idx].cell_y = (int)cell_pos.y;

			// 위치만 변경 되었을 때 통신 하는 부분..
			if ( g.gmm.add_mode == false && is_original == false )
			{
				string value = string.Format( "{0}` {1}` {2}` {3}` {4}", idx, cell_pos.x, cell_pos.y, g.gl.UserID, g.gl.Passwd );
				request_idx = REQUEST.MOVE_BUILDING;
				RequestToServer( "building/move_building.php", value, false );
			}

			Instantiate( particle_dust, building_model.transform.position, Quaternion.Euler( new Vector3( -90.0f, 0.0f, 0.0f ) ) );

			if ( g.gmm.add_mode == false )
			{
				g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].GetComponent<BuildingLabelManager>().buildingMovingFadeIn();
			}
		}

		is_moving = false;
	}

	/// <summary>
	/// Writes value into every cell of the size x size footprint at cell_pos, offset by lot_size /
	/// 2. setMoveMode passes 0 to free it and unsetMoveMode passes 1 to occupy it. Because it reads
	/// cell_pos, unsetMoveMode must update cell_pos first, or the old spot would be marked instead.
	/// </summary>
	public void	availableCellEdit( int value )
	{
		for ( int j = 0; j < size; j++ )
		{
			for ( int i = 0; i < size; i++ )
			{
				g.gl.AvailableCell[(int)cell_pos.y + g.gl.User[0].lot_size / 2 + j, (int)cell_pos.x + g.gl.User[0].lot_size / 2 + i] = value;
			}
		}
	}

	/// <summary>
	/// Cancels a move by snapping the transform back to cell_pos and clearing both blocked flags so
	/// unsetMoveMode accepts the drop. The transform then matches cell_pos, so no move request is
	/// sent. Does nothing in add mode.
	/// </summary>
	public void resetPosition()
	{
		if ( g.gmm.add_mode == true )
		{
			return;
		}

		overlab_cnt = 0;
		impossible_area = false;

		transform.localPosition = new Vector3( cell_pos.x, 0.0f, cell_pos.y ); 

		unsetMoveMode();
		updateFloorColor();
	}

	/// <summary>
	/// Makes the collider solid and grows it by 2 in x and z. unSelectBuilding shrinks it by the
	/// same amount, so the two calls must pair up.
	/// </summary>
	public void selectBuilding()
	{	
		building_coll.isTrigger = false;
		is_selected = true;
		building_coll.size = new Vector3( building_coll.size.x + 2, building_coll.size.y, building_coll.size.z + 2 );

		g.gl.SetLayer( gameObject, "Building" );
		g.gl.SetLayer( floor.gameObject, "Building" );
		g.gl.SetLayer( arrow.gameObject, "Building" );

		// 효과 범위 녹화기능 ( CC, DEFEN, MISSILE )
		if ( area != null )
		{
			g.gl.SetLayer( area.gameObject, "GameMain" );
			int range = g.gl.Building[model, level].range;
			area.DOScale( new Vector3( range, range, range ), g.gmm.bldg_tween_time ).SetEase( Ease.InOutSine ).OnStart( offAreaAnimation ).OnComplete( onAreaAnimation );
			area_mat.DOKill();
			area_mat.DOFade( 1.0f, g.gmm.bldg_tween_time ).SetEase( Ease.InOutSine );
		}

		// 라벨 Layer 변경
		g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].layer = LayerMask.NameToLayer( "Building" );
		// Moving the label to the parent and back makes it the last child of _building_canvas, so
		// it draws after the other labels. The scale is reset afterwards because the reparenting
		// can change it.
		g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].transform.SetParent( g.bdm._building_canvas.parent );
		g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].transform.SetParent( g.bdm._building_canvas );
		g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].transform.localScale = Vector3.one;

		// 건물 사이즈 변경
		if ( g.gmm.add_mode == true )
		{
			building.localPosition = new Vector3( building.localPosition.x, 0.3f, building.localPosition.z );
		}
		else
		{
			sizeUpBuilding();
		}

		if ( g.gl.BaseIndex == 0 )
		{
			StopCoroutine( "arrowFadeOut" );
			StopCoroutine( "arrowPingPong" );
			StartCoroutine( "arrowPingPong" );
		}

		StopCoroutine( "buildingGradient" );
		StartCoroutine( "buildingGradient" );

		// The selection sound depends on the model; a model without a case, such as 12, plays
		// nothing.
		switch ( model )
		{
			case 0:		// CC
			case 16:		// NEW CC
				g.gl.PlaySound_building_command_center();
				break;
			case 1:		// 금광
				g.gl.PlaySound_building_gold_mine();
				break;
			case 2:		// 철광
				g.gl.PlaySound_building_iron_mine();
				break;
			case 3:		// 공장
				g.gl.PlaySound_building_bomber_factory();
				break;
			case 4:		// 병영
				g.gl.PlaySound_building_barrack();
				break;
			case 5:		// 무기고
				g.gl.PlaySound_building_armory();
				break;
			case 6:		// 의료원
				g.gl.PlaySound_building_academy();
				break;
			case 7:		// 골드 창고
				g.gl.PlaySound_building_gold_storage();
				break;
			case 8:		// 철광 창고
				g.gl.PlaySound_building_iron_storage();
				break;
			case 9:		// 격납고
				g.gl.PlaySound_building_hangar();
				break;
			case 10:	// 기술센터
				g.gl.PlaySound_building_tech_center();
				break;
			case 11:	// 연구소
				g.gl.PlaySound_building_laboratory();
				break;
			case 13:	// CFC 저장고
				g.gl.PlaySound_building_cfc();
				break;
			case 17:	// 강화기지
			case 18:	// 강화대포
			case 19:	// 강화미사일
			case 22:	// 로켓런쳐
				g.gl.PlaySound_building_defensive1();
				break;
			case 23:	// 레일건
				g.gl.PlaySound_building_defensive2();
				break;
			case 14:	// 핵미사일
			case 15:	// THAAD
			case 20:	// 자동화 로켓런쳐
			case 21:	// 대공 레이저
			case 24:	// 자동화 레일건
			case 25:	// 대공 레일건
				g.gl.PlaySound_building_defensive3();
				break;
		}
	}

	/// <summary>
	/// Returns when the building is not selected, so the collider is never shrunk twice. It leaves
	/// move mode first, then reverses the collider, layer and area changes and fades the arrows on
	/// the home base. Floor and arrow stay on the Building layer.
	/// </summary>
	public void unSelectBuilding()
	{
		if ( is_selected == false )
		{
			return;
		}

		unsetMoveMode();

		building_coll.isTrigger = true;
		is_selected = false;
		building_coll.size = new Vector3( building_coll.size.x - 2, building_coll.size.y, building_coll.size.z - 2 );

		g.gl.SetLayer( gameObject, "GameMain" );
		g.gl.SetLayer( floor.gameObject, "Building" );
		g.gl.SetLayer( arrow.gameObject, "Building" );

		// 효과 범위 녹화기능 ( CC, DEFEN, MISSILE )
		if ( area != null )
		{
			g.gl.SetLayer( area.gameObject, "GameMain" );
			area.DOScale( Vector3.zero, g.gmm.bldg_tween_time ).SetEase( Ease.InOutSine ).OnStart( offAreaAnimation );
			area_mat.DOKill();
			area_mat.DOFade( 0.0f, g.gmm.bldg_tween_time ).SetEase( Ease.InOutSine );
		}

		// 라벨 Layer 변경
		g.bdm.building_canvas_obj_list[g.bdm.building_list_idx[idx]].layer = LayerMask.NameToLayer( "GameMain" );

		if ( g.gl.BaseIndex == 0 )
		{
			StartCoroutine( "arrowFadeOut" );
		}
	}

	/// <summary>
	/// Called when the area scale tween completes. It does nothing if the building was unselected
	/// during the tween.
	/// </summary>
	public void	onAreaAnimation()
	{
		if ( is_selected == false ) return;

		area.GetComponent<BuildingAreaAnimation>().onAnimation();
	}

	public void offAreaAnimation()
	{
		area.GetComponent<BuildingAreaAnimation>().offAnimation();
	}

	/// <summary>
	/// The reply is split on "` ", and its last token is the status. Success needs no action. Only
	/// the collect call has a failure token, which logs out for a poor connection. Any other reply
	/// shows a network error.
	/// </summary>
	protected override void ResponseFromServer( string content )
	{
		switch ( request_idx )
		{
			case REQUEST.MOVE_BUILDING:
				{
					string[] split = Regex.Split( content, "` " );
					if ( split [split.Length - 1].Equals( "move_building_ok" ) )
					{

					}
					else
					{
						ShowNetworkErrorMsg( content );
					}
				}
				break;
			case REQUEST.COLLECT_RESOURCES :
				{
					string[] split = Regex.Split( content, "` " );
					if ( split [split.Length - 1].Equals( "collect_resources_ok" ) )
					{
					}
					else if ( split [split.Length - 1].Equals( "collect_resources_fail" ) )
					{
						g.game_mgr.logOut( GameManager.LOGOUT.POOR_CONNECTION );
					}
					else
					{
						ShowNetworkErrorMsg( content );
					}
				}
				break;
			case REQUEST.HIRE_DOCTOR :
					{
						string[] split = Regex.Split( content, "` " );
						if ( split [split.Length - 1].Equals( "hire_doctor_ok" ) )
						{
						}
						else
						{
							ShowNetworkErrorMsg( content );
						}
					}
					break;
		}
	}

	/// <summary>
	/// Tints the building while it is selected. From white it darkens by 0.05 every 0.01 seconds
	/// until red falls to 0.8, taking about four steps. It then pulses by 0.01 between 0.6 and 0.8,
	/// reversing at each bound. After unselection it takes ten steps back to white, so red at 0.7
	/// climbs by 0.03 per step. building_mat[0] is the reference, so the list needs at least one
	/// entry.
	/// </summary>
	IEnumerator	buildingGradient()
	{
		for ( int i = 0; i < building_mat.Count; i++ )
		{
			building_mat[i].color = new Color( 1.0f, 1.0f, 1.0f );
		}

		float gradient_value = -0.05f;
		while ( is_selected == true && building_mat[0].color.r > 0.8f )
		{
			for ( int i = 0; i < building_mat.Count; i++ )
			{
				building_mat[i].color = new Color( building_mat[i].color.r + gradient_value, building_mat[i].color.g + gradient_value, building_mat[i].color.b + gradient_value, 1.0f );
			}
			yield return new WaitForSeconds( 0.01f );
		}

		gradient_value = -0.01f;
		while ( is_selected == true )
		{
			for ( int i = 0; i < building_mat.Count; i++ )
			{
				building_mat[i].color = new Color( building_mat[i].color.r + gradient_value, building_mat[i].color.g + gradient_value, building_mat[i].color.b + gradient_value, 1.0f );
			}
			yield return new WaitForSeconds( 0.01f );

			if ( building_mat[0].color.r > 0.8f )
			{
				for ( int i = 0; i < building_mat.Count; i++ )
				{
					building_mat[i].color = new Color( building_mat[i].color.r, building_mat[i].color.g, building_mat[i].color.b, 0.8f );
				}
				gradient_value *= -1.0f;
			}
			else if ( building_mat[0].color.r < 0.6f )
			{
				for ( int i = 0; i < building_mat.Count; i++ )
				{
					building_mat[i].color = new Color( building_mat[i].color.r, building_mat[i].color.g, building_mat[i].color.b, 0.6f );
				}
				gradient_value *= -1.0f;
			}
		}

		gradient_value = ( 1.0f - building_mat[0].color.r ) / 10.0f;
		for ( int i = 0; i < 10; i++ )
		{
			for ( int j = 0; j < building_mat.Count; j++ )
			{
				building_mat[j].color = new Color( building_mat[j].color.r + gradient_value, building_mat[j].color.g + gradient_value, building_mat[j].color.b + gradient_value, 1.0f );	
			}

			yield return new WaitForSeconds( 0.01f );
		}
	}

	/// <summary>
	/// Kills any running jump and resets height and scale, so repeated selections always start from
	/// rest. It then plays one jump of height 0.2 in place, lasting bldg_tween_time.
	/// </summary>
	public void	sizeUpBuilding()
	{
		DOTween.Kill( "sizeUpBuilding" );

		building.localPosition = new Vector3( building.localPosition.x, 0.0f, building.localPosition.z );
		building.localScale = Vector3.one;

		building.DOLocalJump( building.localPosition, 0.2f, 1, g.gmm.bldg_tween_time ).SetId( "sizeUpBuilding" ).OnUpdate( updateBuildingJumpScale );
	}

	private void	updateBuildingJumpScale()
	{
		// Scale grows with jump height, so the peak height of 0.2 gives a scale of 1.2.
		building.localScale = new Vector3( 1.0f + building.localPosition.y, 1.0f + building.localPosition.y, 1.0f + building.localPosition.y );
	}

	/// <summary>
	/// With fall_cnt 2, the first step sets y to 2 * 2 * 0.01 = 0.04, and the second step (odd
	/// remainder) sets y to 0, with 0.01 seconds before each.
	/// </summary>
	IEnumerator fallBuilding()
	{
		building.localScale = Vector3.one;

		int fall_cnt = 2;
		for ( int i = 0; i < fall_cnt; i++ )
		{
			yield return new WaitForSeconds( 0.01f );

			if ( ( fall_cnt - i ) % 2 == 0 )
			{
				building.localPosition = new Vector3( building.localPosition.x, ( fall_cnt - i ) * ( fall_cnt - i ) * 0.01f, building.localPosition.z );	
			}
			else
			{
				building.localPosition = new Vector3( building.localPosition.x, 0.0f, building.localPosition.z );	
			}
		}
	}

	/// <summary>
	/// Paints the floor red when blocked and green otherwise, keeping each sprite's alpha so the
	/// floorGradient pulse carries on. The last sprite stays black.
	/// </summary>
	private void	updateFloorColor()
	{
		if ( overlab_cnt > 0 || impossible_area == true )
		{
			for ( int i = 0; i < sprite_floor.Length; i++ )
			{
				sprite_floor[i].color = new Color( red_color.r, red_color.g, red_color.b, sprite_floor[i].color.a );
				if ( i == sprite_floor.Length - 1 )
				{
					sprite_floor[i].color = new Color( 0.0f, 0.0f, 0.0f, sprite_floor[i].color.a );
				}
			}
		}
		else
		{
			for ( int i = 0; i < sprite_floor.Length; i++ )
			{
				sprite_floor[i].color = new Color( green_color.r, green_color.g, green_color.b, sprite_floor[i].color.a );
				if ( i == sprite_floor.Length - 1 )
				{
					sprite_floor[i].color = new Color( 0.0f, 0.0f, 0.0f, sprite_floor[i].color.a );
				}
			}
		}
	}
	
	/// <summary>
	/// Shows the arrows, resets their scale, position and alpha, starts the ping tweens, and fades
	/// them in by 0.1 every 0.02 seconds until alpha reaches 1, about ten steps. The ping-pong
	/// itself continues through iTween callbacks, not through this coroutine.
	/// </summary>
	private IEnumerator arrowPingPong()
	{
		arrow.gameObject.SetActive( true );

		// 첫 출력 좌표 및 알파값 보정
		for ( int i = 0; i < sprite_arrow.Length; i++ )
		{
			sprite_arrow[i].transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
			sprite_arrow[i].transform.localPosition = new Vector3( arrow_pos[i].x, arrow_pos[i].y, 0.0f);
			sprite_arrow[i].color = new Color(1.0f, 1.0f, 1.0f, 0.0f );			

			arrowPing();
		}

		// fade in
		float fade_in_value = 0.1f;
		while ( sprite_arrow[0].color.a < 1.0f )
		{
			for ( int i = 0; i < sprite_arrow.Length; i++ )
			{
				sprite_arrow[i].color = new Color( 1.0f, 1.0f, 1.0f, sprite_arrow[i].color.a + fade_in_value );
			}
			yield return new WaitForSeconds( 0.02f );
		}
	}

	/// <summary>
	/// Moves each arrow out to 1.5 times its rest offset and shrinks it to half size over 0.3
	/// seconds. Only the first arrow's tween calls arrowPong when done, so one callback drives the
	/// whole set. The loop stops once is_selected is false.
	/// </summary>
	private void arrowPing()
	{
		if ( is_selected == false ) return;

		for ( int i = 0; i < sprite_arrow.Length; i++ )
		{
			if ( i == 0 )
			{
				iTween.MoveTo( sprite_arrow[i].gameObject, iTween.Hash( "x", arrow_pos[i].x * 1.5f, "y", arrow_pos[i].y * 1.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.3f, "oncomplete", "arrowPong", "oncompletetarget", gameObject ) );
			}
			else
			{
				iTween.MoveTo( sprite_arrow[i].gameObject, iTween.Hash( "x", arrow_pos[i].x * 1.5f, "y", arrow_pos[i].y * 1.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.3f ) );
			}

			iTween.ScaleTo( sprite_arrow[i].gameObject, iTween.Hash( "x", 0.5f, "y", 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInOutQuint, "time", 0.3f ) );
		}
	}

	/// <summary>
	/// Returns the arrows to their rest offsets and full scale. The first arrow's completion calls
	/// arrowPing again.
	/// </summary>
	private void arrowPong()
	{
		if ( is_selected == false ) return;

		for ( int i = 0; i < sprite_arrow.Length; i++ )
		{
			if ( i == 0 )
			{
				iTween.MoveTo( sprite_arrow[i].gameObject, iTween.Hash( "x", arrow_pos[i].x, "y", arrow_pos[i].y, "islocal", true, "easetype", iTween.EaseType.easeOutQuint, "time", 0.3f, "oncomplete", "arrowPing", "oncompletetarget", gameObject ) );
			}
			else
			{
				iTween.MoveTo( sprite_arrow[i].gameObject, iTween.Hash( "x", arrow_pos[i].x, "y", arrow_pos[i].y, "islocal", true, "easetype", iTween.EaseType.easeOutQuint, "time", 0.3f ) );
			}

			iTween.ScaleTo( sprite_arrow[i].gameObject, iTween.Hash( "x", 1.0f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint, "time", 0.3f ) );
		}
	}

	/// <summary>
	/// Stops the fade-in coroutine, fades the arrows by 0.1 every 0.01 seconds, and hides them. The
	/// iTween loop ends on its own through the is_selected check.
	/// </summary>
	private IEnumerator arrowFadeOut()
	{
		StopCoroutine( "arrowPingPong" );

		// fade out
		float fade_out_value = -0.1f;
		while ( sprite_arrow[0].color.a > 0.0f )
		{
			for ( int i = 0; i < sprite_arrow.Length; i++ )
			{
				sprite_arrow[i].color = new Color( 1.0f, 1.0f, 1.0f, sprite_arrow[i].color.a + fade_out_value );
			}
			yield return new WaitForSeconds( 0.01f );
		}

		arrow.gameObject.SetActive( false );
	}

	/// <summary>
	/// Starts from alpha 0 and shows the floor, then rises by 0.05 every 0.01 seconds up to 0.2.
	/// While selected and moving, it pulses by 0.02 every 0.03 seconds between 0.2 and 0.8.
	/// Afterwards it fades out in ten steps from the current alpha, so 0.5 drops by 0.05 per step,
	/// and then hides the floor.
	/// </summary>
	private IEnumerator floorGradient()
	{
		for ( int i = 0; i < sprite_floor.Length; i++ )
		{
			sprite_floor[i].color = new Color( sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, 0.0f );
		}

		floor.gameObject.SetActive( true );

		float gradient_value = 0.05f;
		while ( is_selected == true  && is_moving == true && sprite_floor[0].color.a < 0.2f )
		{
			for ( int i = 0; i < sprite_floor.Length; i++ )
			{
				sprite_floor[i].color = new Color( sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, sprite_floor[i].color.a + gradient_value );
			}
			yield return new WaitForSeconds( 0.01f );
		}

		gradient_value = 0.02f;
		while ( is_selected == true && is_moving == true )
		{
			for ( int i = 0; i < sprite_floor.Length; i++ )
			{
				sprite_floor[i].color = new Color( sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, sprite_floor[i].color.a + gradient_value );
			}
			yield return new WaitForSeconds( 0.03f );

			if ( sprite_floor[0].color.a > 0.8f )
			{
				for ( int i = 0; i < sprite_floor.Length; i++ )
				{
					sprite_floor[i].color = new Color( sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, 0.8f );
				}
				gradient_value *= -1.0f;
			}
			else if ( sprite_floor[0].color.a < 0.2f )
			{
				for ( int i = 0; i < sprite_floor.Length; i++ )
				{
					sprite_floor[i].color = new Color( sprite_floor[i].color.r, sprite_floor[i].color.g, sprite_floor[i].color.b, 0.2f );
				}
				gradient_value *= -1.0f;
			}
		}

		gradient_value = -( sprite_floor[0].color.a / 10.0f );
		for ( int i = 0; i < 10; i++ )
		{
			for ( int j = 0; j < sprite_floor.Length; j++ )
			{
				sprite_floor[j].color = new Color( sprite_floor[j].color.r, sprite_floor[j].color.g, sprite_floor[j].color.b, sprite_floor[j].color.a + gradient_value );	
			}

			yield return new WaitForSeconds( 0.01f );
		}

		floor.gameObject.SetActive( false );
	}
}
