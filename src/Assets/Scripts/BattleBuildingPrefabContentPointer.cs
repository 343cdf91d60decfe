/*
 * Holds scene references and per-building settings for a battle building prefab, exposed through
 * plain get/set properties that other code fills in. The only logic runs in Start, which sizes the
 * flame particle array to the spawn points.
 */
using UnityEngine;

public class BattleBuildingPrefabContentPointer : MonoBehaviour
{
	public Transform tr, model_spawn_point, hp_spawn_point;
	public Transform[] flame_spawn_point;

	private Transform[] flame_particle;
	private Transform model_fbx;
	private int restrict_particle_count, editor_building_model, editor_building_level;
	private bool is_resource_building;
	/// <summary>
	/// Starts at 1 unless changed through PrefabExtent.
	/// </summary>
	private int prefab_extent = 1;
	
    public Transform[] FlameParticle
    {
        get { return flame_particle; }
        set { flame_particle = value; }
    }
    
    public Transform ModelFBX
    {
        get { return model_fbx; }
        set { model_fbx = value; }
    }
    
    public int PrefabExtent
    {
        get { return prefab_extent; }
        set { prefab_extent = value; }
    }
    
    public int RestrictParticleCount
    {
        get { return restrict_particle_count; }
        set { restrict_particle_count = value; }
    }

	public bool IsResourceBuilding
	{
		get { return is_resource_building; }
		set { is_resource_building = value; }
	}
	
    public int EditorBuildingLevel
    {
        get { return editor_building_level; }
        set { editor_building_level = value; }
    }
    
    public int EditorBuildingModel
    {
        get { return editor_building_model; }
        set { editor_building_model = value; }
    }

    void Start()
    {
    	// Gives one slot per flame spawn point, all null until assigned. This replaces any array
    	// set through FlameParticle before Start runs, and throws if flame_spawn_point is
    	// unassigned.
    	flame_particle = new Transform[flame_spawn_point.Length];
    }
}
