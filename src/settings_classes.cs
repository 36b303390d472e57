/*
 * Plain setting holders: general terrain options with three colour splat prototypes, export paths
 * for two tools, and a record of a placed object's position, spacing and rotation.
 */
using UnityEngine;

public class settings_class
{
	/// <summary>
	/// Three separate instances, not one shared object, so changing one leaves the others as they
	/// are.
	/// </summary>
	public splatPrototype_class[] color_splatPrototypes = { new splatPrototype_class(), new splatPrototype_class(), new splatPrototype_class() };
	public bool colormap;
	public bool resolution_density;
	public bool colormap_auto_assign;
	public bool normalmap_auto_assign;
	public bool triplanar;
	public float resolution_density_conversion = 1;
	public float resolution_density_min = 128;
	public float smooth_angle;
	public float grass_density = 1;
	public int prelayers_linked;
	public int filters_linked;
	public int subfilters_linked;
}

public class heightmap_tool_class
{
	public string export_path = string.Empty;
}

public class pattern_tool_class
{
	public string export_path = string.Empty;
}

public class object_info_class
{
	public Vector3 position;
	public Vector3 min_distance;
	public Vector3 rotation;
	public distance_rotation_mode_enum distance_rotation;
	public distance_mode_enum distance_mode;
}
