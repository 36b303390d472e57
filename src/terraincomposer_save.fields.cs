/*
 * Shared fields of the terraincomposer_save component, whose methods are split across several
 * partial files. The lists hold the layer model: prelayers own layers, while filters and
 * subfilters sit in flat pools that prefilters and presubfilters reference by integer position.
 * Because of this, erasing or copying a pool entry must keep those positions consistent. The loop
 * counters and per-sample fields pass state between generation methods instead of parameters, and
 * their values persist on the component between calls. The remaining groups hold output switches,
 * export settings and per-tool settings.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class terraincomposer_save : MonoBehaviour
{
	// lists / current objects
	public List<terrain_class> terrains = new List<terrain_class> { new terrain_class() };
	/// <summary>
	/// Prelayer pool. erase_prelayer rewrites each remaining entry's index to its new position and
	/// decrements object prelayer_index values that pointed past the removed slot.
	/// erase_unlinked_prelayer never erases entry 0.
	/// </summary>
	public List<prelayer_class> prelayers = new List<prelayer_class>();
	/// <summary>
	/// Filter pool shared by every prefilter through filter_index lists. Removing a filter moves
	/// the last one into the freed slot and relinks references to it, so filter positions are not
	/// stable across erasures.
	/// </summary>
	public List<filter_class> filter = new List<filter_class>();
	/// <summary>
	/// Subfilter pool referenced through each filter's presubfilter.subfilter_index. After a
	/// removal, relink_subfilter_index repoints references from the old last position.
	/// </summary>
	public List<subfilter_class> subfilter = new List<subfilter_class>();
	public List<raw_file_class> raw_files = new List<raw_file_class>();
	public prelayer_class prelayer;
	/// <summary>
	/// Terrain being processed; select_image_prelayer reads its index_old to choose per-terrain
	/// images.
	/// </summary>
	public terrain_class preterrain;
	public layer_class current_layer;
	public filter_class current_filter = new filter_class();
	public subfilter_class current_subfilter;
	public List<int> prelayer_stack = new List<int>();
	public List<Vector3> objects_placed = new List<Vector3>();
	/// <summary>
	/// check_object_distance reads the candidate position and the minimum spacing from here.
	/// </summary>
	public object_info_class object_info = new object_info_class();

	// sub-objects / references
	public terraincomposer_save script_base;
	/// <summary>
	/// erase_unlinked_prelayer logs settings.prelayers_linked when it is called without erasing.
	/// </summary>
	public settings_class settings = new settings_class();
	public heightmap_tool_class heightmap_tool = new heightmap_tool_class();
	public pattern_tool_class pattern_tool = new pattern_tool_class();
	public GameObject Combine_Children;

	// loop counters shared between methods
	public int count_value;
	public int count_prelayer;
	public int count_layer;
	public int count_filter;
	public int count_subfilter;
	public int count_tree;
	public int count_color_range;
	public int call_from;

	// per-sample generation state
	public float filter_input;
	public float filter_value;
	public float filter_strength;
	public float subfilter_value;
	public float local_x;
	public float local_y;
	public float local_x_rot;
	public float local_y_rot;
	public float layer_x;
	public float layer_y;
	public int heightmap_x;
	public int heightmap_y;
	public int heightmap_x_old;
	public int heightmap_y_old;
	public int map_x;
	public int map_y;
	public int detailmap_x;
	public int detailmap_y;
	public int h_local_x;
	public int h_local_y;
	public float degree;
	public float height;
	public float height_interpolated;
	public float random_range;
	public float random_range2;
	public Vector3 normal;
	public Vector3 scale;
	public Vector3 position;
	public Color tree_color = new Color(1, 1, 1, 1);
	public Color color1;

	// generation control
	public bool generate;
	public bool generate_error;
	public bool generate_pause;
	public bool generate_world_mode;
	public bool only_heightmap;
	public bool measure_normal;
	public bool break_x;
	public int break_x_step = 100;
	public int row_object_count;
	public bool area_stack_enabled;
	public bool heightmap_output_layer;
	public bool stitch_command;
	public bool smooth_command;
	public int generate_step = 10;
	public int tree_number;
	public float generate_time;
	public float generate_time_start;
	public float generate_call_time;
	/// <summary>
	/// get_terrain_settings with the (fir) tag overwrites this with the terrain's x size.
	/// </summary>
	public float resolution = 1000;
	public int tile_resolution;

	// output flags
	public bool heightmap_output;
	/// <summary>
	/// When set, get_terrains_position leaves out the (spl) tag, so splat textures and count are
	/// not refreshed.
	/// </summary>
	public bool color_output;
	public bool splat_output;
	public bool tree_output;
	public bool grass_output;
	public bool object_output;
	public bool line_output;
	public bool button_export;

	// export
	public string export_path = string.Empty;
	/// <summary>
	/// export_texture_to_file appends ".png" to the name it is given and overwrites any existing
	/// file.
	/// </summary>
	public string export_file = "export";
	public string export_name = string.Empty;
	public byte[] export_bytes;
	public Texture2D export_texture;
	public bool export_color_advanced;
	public bool export_color_curve_advanced;
	public Color export_color = new Color(1, 1, 1, 1);
	/// <summary>
	/// Identity curves by default: Linear(0, 0, 1, 1) maps 0 to 0 and 1 to 1, with straight-line
	/// values in between.
	/// </summary>
	public AnimationCurve export_color_curve = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve export_color_curve_red = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve export_color_curve_green = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve export_color_curve_blue = AnimationCurve.Linear(0, 0, 1, 1);
	public int byte_hi;
	public int byte_lo;
	public int byte_hi2;

	// meshcapture tool
	public GameObject meshcapture_tool_object;
	public Transform meshcapture_tool_pivot;
	public int meshcapture_tool_image_width = 256;
	public int meshcapture_tool_image_height = 256;
	public float meshcapture_tool_scale = 1;
	public bool meshcapture_tool_shadows;
	public bool meshcapture_tool_save_scale;
	public Color meshcapture_tool_color = new Color(1, 1, 1, 1);
	public Color meshcapture_background_color = new Color(0, 0, 0, 1);

	// slice tool
	public bool slice_tool_active;
	public Terrain slice_tool_terrain;
	public Rect slice_tool_rect;
	public Vector2 slice_tool_offset;
	public float slice_tool_min_height;

	// smooth tool
	public float smooth_tool_layer_strength = 1;

	// swap / copy flags
	public bool swap_layer_select;
	public bool swap_filter_select;
	public bool swap_subfilter_select;
	public bool swap_object_select;
	public bool swap_color_range_select;
	public bool swap_description_select;
	public bool copy_layer_select;
	public bool copy_filter_select;
	public bool copy_subfilter_select;
	public bool copy_object_select;
	public bool copy_color_range_select;
	public bool copy_description_select;

	// paths / names / GUI state
	public string filename = string.Empty;
	public string raw_path = string.Empty;
	public string raw_save_path = string.Empty;
	public string terrain_path = string.Empty;
	public string terrain_text = string.Empty;
	public string terrain_scene_name = "Terrain";
	public bool terrains_active = true;
	public bool terrains_foldout2;
	public int software_id;
}
