/*
 * Holds a prelayer's ordered layers and their grouping: each description lists layers by their
 * position in the layer list, and each layer carries its own output settings. Filters are not
 * stored inside layers; prefilter and presubfilter hold only integer indexes, which Program
 * resolves through the script's filter list.
 */
using UnityEngine;
using System.Collections.Generic;

public class prelayer_class
{
	public area_class prearea = new area_class();
	/// <summary>
	/// Order matters, since description layer_index values refer to positions in this list.
	/// </summary>
	public List<layer_class> layer = new List<layer_class>();
	public predescription_class predescription = new predescription_class();
	public List<Vector3> objects_placed = new List<Vector3>();
	public int index;
	public int count_terrain;
	public bool view_heightmap_layer = true;
	public bool view_color_layer = true;
	public bool view_splat_layer = true;
	public bool view_tree_layer = true;
	public bool view_grass_layer = true;
	public bool view_object_layer = true;
	public float x;
	public float y;
	public float counter_y;
	public float break_x_value;
	public bool foldout;
	public bool linked;

	/// <summary>
	/// Creates length layers and one description that lists all of them, so length 3 gives
	/// layer_index 0, 1, 2.
	/// </summary>
	public prelayer_class(int length, int index)
	{
		this.index = index;
		predescription.description.Add(new description_class());
		for (int i = 0; i < length; i++) {
			layer.Add(new layer_class());
			predescription.description[0].layer_index.Add(i);
		}
	}
}

public class predescription_class
{
	public List<description_class> description = new List<description_class>();
}

public class description_class
{
	public string swap_text = "S";
	public bool swap_select;
	public bool copy_select;
	public bool foldout;
	public List<int> layer_index = new List<int>();
}

public class layer_class
{
	/// <summary>
	/// Defaults to the first member, heightmap, so other outputs must be set explicitly.
	/// </summary>
	public layer_output_enum output;
	public bool active = true;
	public float strength = 1;
	public prefilter_class prefilter = new prefilter_class();
	public color_output_class color_output = new color_output_class();
	public splat_output_class splat_output = new splat_output_class();
	public tree_output_class tree_output = new tree_output_class();
	public grass_output_class grass_output = new grass_output_class();
	public object_output_class object_output = new object_output_class();
	public List<Vector3> objects_placed = new List<Vector3>();
	public bool stitch;
	public bool smooth;
	public int software_id;
	public string swap_text = "S";
	public string text_placed = string.Empty;
	public bool swap_select;
	public bool copy_select;
	public bool foldout;
}

public class prefilter_class
{
	public List<int> filter_index = new List<int>();
	public bool filters_active = true;
	public bool filters_foldout;
	public bool foldout;
}

public class presubfilter_class
{
	public List<int> subfilter_index = new List<int>();
	public bool subfilters_active = true;
	public bool subfilters_foldout;
	public bool foldout;
	public string subfilter_text = string.Empty;

	/// <summary>
	/// One gives "Subfilter(1)", three give "Subfilters(3)", and zero takes the singular form,
	/// "Subfilter(0)".
	/// </summary>
	public virtual void set_subfilter_text(int length)
	{
		subfilter_text = ((length > 1) ? "Subfilters(" : "Subfilter(") + length + ")";
	}
}
