/*
 * Holds what each layer writes: colour ranges, splat and grass entries, trees and placed objects.
 * Splat and grass outputs keep four parallel per-entry lists (ids, calc values, curves and a
 * value_class of weights), and their erase methods remove one index from all four, so code that
 * adds an entry must add to each list too. Trees and objects carry their own settings classes, a
 * tree even its own prefilter, and object_material_class chooses a random material for each object
 * it is given.
 */
using UnityEngine;
using System.Collections.Generic;

public class color_output_class
{
	/// <summary>
	/// Starts with one colour range set.
	/// </summary>
	public List<precolor_range_class> precolor_range = new List<precolor_range_class> { new precolor_range_class() };
}

public class splat_output_class
{
	public List<int> splat = new List<int>();
	public List<float> splat_calc = new List<float>();
	public List<animation_curve_class> curves = new List<animation_curve_class>();
	public value_class splat_value = new value_class();

	/// <summary>
	/// Removes the same index from all four lists so they stay aligned; erase_value then rebuilds
	/// the weight curve from what is left. An out-of-range index throws at the first RemoveAt,
	/// before any list changes.
	/// </summary>
	public virtual void erase_splat(int splat_number)
	{
		splat.RemoveAt(splat_number);
		splat_calc.RemoveAt(splat_number);
		curves.RemoveAt(splat_number);
		splat_value.erase_value(splat_number);
	}
}

public class grass_output_class
{
	public List<grass_class> grass = new List<grass_class>();
	public List<float> grass_calc = new List<float>();
	public List<animation_curve_class> curves = new List<animation_curve_class>();
	public value_class grass_value = new value_class();

	/// <summary>
	/// Same four-list removal as erase_splat, for grass entries.
	/// </summary>
	public virtual void erase_grass(int grass_number)
	{
		grass.RemoveAt(grass_number);
		grass_calc.RemoveAt(grass_number);
		curves.RemoveAt(grass_number);
		grass_value.erase_value(grass_number);
	}
}

public class grass_class
{
	public int prototypeindex;
}

public class tree_output_class
{
	public List<tree_class> tree = new List<tree_class>();
	public value_class tree_value = new value_class();
	public float scale = 1;
	public int placed;
	public bool trees_active = true;
	public bool trees_foldout;
	public bool foldout;

	/// <summary>
	/// erase_filters must run before RemoveAt because it reads the tree's prefilter through
	/// tree[tree_number]; afterwards that index would name the next tree or lie past the end.
	/// </summary>
	public virtual void erase_tree(int tree_number, terraincomposer_save script)
	{
		script.erase_filters(tree[tree_number].prefilter);
		tree.RemoveAt(tree_number);
		tree_value.erase_value(tree_number);
	}
}

public class tree_class
{
	public int prototypeindex;
	public prefilter_class prefilter = new prefilter_class();
	public precolor_range_class precolor_range = new precolor_range_class();
	public float height_start = 1;
	public float height_end = 1;
	public float width_start = 1;
	public float width_end = 1;
	public float unlink;
	public bool random_position;
	public distance_level_enum distance_level;
	public Vector3 min_distance;
	public bool distance_include_scale;
	public bool distance_include_scale_group;
	public distance_rotation_mode_enum distance_rotation_mode;
	public distance_mode_enum distance_mode;
	public List<Vector3> objects_placed = new List<Vector3>();
	public int placed;
	public Color color_tree = new Color(1, 1, 1, 1);
	public bool foldout;
	public bool scale_foldout;
	public bool distance_foldout;
	public bool data_foldout;
}

public class object_output_class
{
	public List<object_class> @object = new List<object_class>();
	public value_class object_value = new value_class();
	public string object_text = string.Empty;
	public object_mode_enum object_mode;
	public line_placement_class line_placement = new line_placement_class();
	public object_output_class placed_reference;
	public rotation_map_class rotation_map = new rotation_map_class();
	public bool group_rotation;
	public bool group_rotation_steps;
	public Vector3 group_rotation_step;
	public float min_distance_x_rot;
	public float min_distance_z_rot;
	public List<Vector3> objects_placed = new List<Vector3>();
	public List<Vector3> objects_placed_rot = new List<Vector3>();
	public float scale = 1;
	public int placed;
	public GameObject search_object;
	public bool search_erase_doubles;
	public bool objects_active = true;
	public bool objects_foldout;
	public bool foldout;

	/// <summary>
	/// One object gives "Object(1)", two give "Objects(2)", none gives "Object(0)".
	/// </summary>
	public virtual void set_object_text()
	{
		object_text = ((@object.Count > 1) ? "Objects(" : "Object(") + @object.Count + ")";
	}
}

public class line_placement_class
{
	public image_class preimage = new image_class();
	public List<line_list_class> line_list = new List<line_list_class> { new line_list_class() };
}

public class line_list_class
{
	public Color color = new Color(1, 1, 1, 1);
	// indexed by a pixel's blue value 0..255
	public List<Vector3> points = new List<Vector3>(new Vector3[256]);
}

public class rotation_map_class
{
	public bool active;
	public image_class preimage = new image_class();

	/// <summary>
	/// Only the red channel counts: red 0.25 gives 90 degrees, red 1 gives 360.
	/// </summary>
	public virtual float calc_rotation(Color color)
	{
		return color[0] * 360;
	}
}

public class object_class
{
	public GameObject object1;
	public GameObject object2;
	public string name = string.Empty;
	public Transform parent;
	public string parent_name = string.Empty;
	public bool parent_set;
	public bool parent_clear;
	public Vector3 parent_rotation;
	public bool prelayer_created;
	/// <summary>
	/// -1 until set, below any valid list index.
	/// </summary>
	public int prelayer_index = -1;
	public List<object_class> object_child = new List<object_class>();
	public int placed;
	public int placed_prelayer;
	public bool place_maximum;
	public bool place_maximum_total;
	public int place_max = 1;
	public Vector3 position_start;
	public Vector3 position_end;
	public bool random_position;
	public bool terrain_height = true;
	public bool terrain_rotate;
	public bool look_at_parent;
	public Vector3 rotation_start;
	public Vector3 rotation_end;
	public bool rotation_steps;
	public Vector3 rotation_step;
	public rotation_map_class rotation_map = new rotation_map_class();
	public Vector3 scale_start = new Vector3(1, 1, 1);
	public Vector3 scale_end = new Vector3(1, 1, 1);
	public float unlink_y;
	public float unlink_z;
	public distance_level_enum distance_level;
	public Vector3 min_distance;
	public bool distance_include_scale;
	public bool distance_include_scale_group;
	public distance_rotation_mode_enum distance_rotation_mode;
	public distance_mode_enum distance_mode;
	public List<Vector3> objects_placed = new List<Vector3>();
	public object_material_class object_material = new object_material_class();
	public int mesh_combine;
	public bool combine_total;
	public string combine_parent_name = string.Empty;
	public bool foldout;
	public bool data_foldout;
	public bool transform_foldout;
	public bool settings_foldout;
	public bool distance_foldout;
	public bool rotation_foldout;
	public bool rotation_map_foldout;
}

public class object_material_class
{
	public bool active;
	public List<Material> material = new List<Material>();
	// per material (at least one slot, used when no material is set)
	public List<int> combine_count = new List<int> { 0 };
	public List<GameObject> combine_parent = new List<GameObject> { null };

	/// <summary>
	/// Grows combine_count and combine_parent together until each has a slot per material; they
	/// never shrink here. With no materials it returns 0 and leaves the renderers alone. Otherwise
	/// Random.Range(0, Count) picks an index below Count, that material becomes sharedMaterial on
	/// every renderer GetComponentsInChildren finds, and the index is returned for the caller's
	/// combine slots. Three materials grow one-slot lists to three, and the pick is 0, 1 or 2.
	/// </summary>
	public virtual int set_material(GameObject @object, int material_number)
	{
		while (combine_count.Count < material.Count) {
			combine_count.Add(0);
			combine_parent.Add(null);
		}
		if (material.Count == 0) return 0;
		int index = Random.Range(0, material.Count);
		Renderer[] renderers = @object.GetComponentsInChildren<Renderer>();
		for (int i = 0; i < renderers.Length; i++) renderers[i].sharedMaterial = material[index];
		return index;
	}
}
