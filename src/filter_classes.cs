/*
 * Holds the settings of filters and subfilters and of the curves, images, raw files and colour
 * ranges they draw on, plus value_class, which turns a list of weights into a selection curve.
 * value_class keeps value, active and select_value as parallel lists; add_value and erase_value
 * change value and active at one index and then call calc_value, which rebuilds select_value and
 * curve. precolor_range_class pairs its color_range list with color_range_value the same way, and
 * erase_color_range removes from both before rebuilding its colour curves. The auto-scale methods
 * fit an image or raw grid to an area by setting a per-pixel conversion step and resetting tiling.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class filter_class
{
	public bool active = true;
	public bool foldout;
	public bool linked;
	public bool swap_select;
	public bool copy_select;
	public string swap_text = "S";
	public filter_devices_enum device;
	public condition_type_enum type;
	public device2_type_enum type2;
	public change_mode_enum change_mode;
	public condition_output_enum output;
	public float strength = 1;
	public float curve_position = 0.5f;
	public float range_start = 0;
	public float range_end = 1000;
	public int color_output_index;
	/// <summary>
	/// Starts with one curve, so the first curve added afterwards gets index 1.
	/// </summary>
	public List<animation_curve_class> precurve_list = new List<animation_curve_class> { new animation_curve_class() };
	public animation_curve_class precurve_x_left = new animation_curve_class();
	public animation_curve_class precurve_x_right = new animation_curve_class();
	public animation_curve_class precurve_y = new animation_curve_class();
	public animation_curve_class precurve_z_left = new animation_curve_class();
	public animation_curve_class precurve_z_right = new animation_curve_class();
	public presubfilter_class presubfilter = new presubfilter_class();
	public image_class preimage = new image_class();
	public raw_class raw = new raw_class();
	// smooth/lerp subfilters: last values of the row and the previous sample
	public bool sub_strength_set;
	public bool last_value_declared;
	public float[] last_value_x = new float[1];
	public float[] last_value_y = new float[0];
	public int last_pos_x;
}

public class subfilter_class
{
	public bool active = true;
	public bool foldout;
	public bool linked;
	public bool swap_select;
	public bool copy_select;
	public string swap_text = "S";
	public Color color_subfilter = new Color(1, 1, 1, 1);
	public condition_type_enum type;
	public subfilter_mode_enum mode;
	public subfilter_output_enum output;
	public float strength = 1;
	public float curve_position = 0.5f;
	public float range_start = 0;
	public float range_end = 1000;
	public int range_count;
	public int output_count;
	public int output_max = 100;
	public float output_count_min;
	public bool from_tree;
	public List<animation_curve_class> precurve_list = new List<animation_curve_class> { new animation_curve_class() };
	public animation_curve_class precurve = new animation_curve_class();
	public animation_curve_class prerandom_curve = new animation_curve_class();
	public image_class preimage = new image_class();
	public raw_class raw = new raw_class();
}

public class animation_curve_class
{
	public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve default_curve = AnimationCurve.Linear(0, 0, 1, 1);
	public string curve_text = "Curve";
	public curve_type_enum type;
	public bool abs;
	public bool active = true;
	// Perlin
	public Vector2 offset;
	public float frequency = 0.01f;
	public float detail = 1;
	public float detail_strength = 0.5f;

	public virtual void set_as_default()
	{
		// Builds a new curve from the current keys instead of sharing the object, so later edits
		// to curve leave default_curve as saved.
		default_curve = new AnimationCurve(curve.keys);
	}
}

public class image_class
{
	public List<Texture2D> image = new List<Texture2D> { null };
	public int image_number;
	public list_condition_enum image_list_mode;
	public image_mode_enum image_mode;
	public bool image_auto_scale = true;
	public Vector2 conversion_step = new Vector2(1, 1);
	public float tile_x = 1;
	public float tile_y = 1;
	public float tile_offset_x;
	public float tile_offset_y;
	public bool flip_x;
	public bool flip_y;
	public bool rotation;
	public float rotation_value;
	public bool clamp;
	public Color image_color = new Color(1, 1, 1, 1);
	public bool rgb;
	public bool edge_blur;
	public float edge_blur_radius = 1;
	public select_mode_enum select_mode;
	public precolor_range_class precolor_range = new precolor_range_class();
	public bool output;
	public float output_pos;

	public virtual void set_image_auto_scale(terrain_class preterrain1, Rect area, int index)
	{
		// Nothing changes when index is past the end of image or its slot holds no texture; the
		// Texture2D's bool conversion is false for null.
		if (index > image.Count - 1 || !image[index]) return;
		float width = area.width;
		float height = area.height;
		if (image_mode == image_mode_enum.MultiTerrain) {
			width *= preterrain1.tiles.x;
			height *= preterrain1.tiles.y;
		}
		// The step is the area size over the gaps between pixels: a 1000-wide area and a 64-pixel
		// image give 1000 / 63 ≈ 15.87, and MultiTerrain with tiles.x 2 doubles it to 31.75.
		// Max(1, …) keeps a one-pixel image from dividing by zero.
		conversion_step = new Vector2(width / Mathf.Max(1, image[index].width - 1), height / Mathf.Max(1, image[index].height - 1));
		// Tiling goes back to one copy at no offset so the image spans the area exactly once.
		tile_x = tile_y = 1;
		tile_offset_x = tile_offset_y = 0;
	}
}

public class raw_class
{
	public List<int> file_index = new List<int>();
	public int raw_number;
	public list_condition_enum raw_list_mode;
	public image_mode_enum raw_mode;
	public auto_search_class auto_search = new auto_search_class();
	public Vector2 conversion_step = new Vector2(1, 1);
	public float tile_x = 1;
	public float tile_y = 1;
	public float tile_offset_x;
	public float tile_offset_y;
	public bool flip_x;
	public bool flip_y;
	public bool rotation;
	public float rotation_value;
	public float output_pos;

	public virtual void set_raw_auto_scale(terrain_class preterrain1, Rect area, List<raw_file_class> raw_files, int raw_number)
	{
		// raw_number picks an entry of file_index, which picks the file in raw_files; either index
		// out of range throws. One resolution serves both axes: 513 samples over a 1000-wide area
		// give 1000 / 512 ≈ 1.95.
		float resolution = Mathf.Max(1, raw_files[file_index[raw_number]].resolution - 1);
		float width = area.width;
		float height = area.height;
		if (raw_mode == image_mode_enum.MultiTerrain) {
			width *= preterrain1.tiles.x;
			height *= preterrain1.tiles.y;
		}
		conversion_step = new Vector2(width / resolution, height / resolution);
		tile_x = tile_y = 1;
		tile_offset_x = tile_offset_y = 0;
	}
}

public class raw_file_class
{
	public string file = string.Empty;
	public string filename = string.Empty;
	public int resolution;
	public raw_mode_enum mode;
	public byte[] bytes = new byte[0];
	public bool assigned;
	public bool created;
	public bool linked;
	public bool loaded;

	public virtual bool exists()
	{
		return File.Exists(file);
	}
}

public class auto_search_class
{
	public string path_full = string.Empty;
	public string format = "_x%x_y%y";
	public int digits = 1;
	public int start_x;
	public int start_y;
	public int start_n;
	public string filename = string.Empty;
	public string extension = string.Empty;
}

public class precolor_range_class
{
	public List<color_range_class> color_range = new List<color_range_class>();
	public value_class color_range_value = new value_class();
	public bool one_color;
	public bool color_ranges_active = true;
	public bool foldout;
	public AnimationCurve curve_red = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve curve_green = AnimationCurve.Linear(0, 0, 1, 1);
	public AnimationCurve curve_blue = AnimationCurve.Linear(0, 0, 1, 1);

	// color_range_value.curve selects range i as (i + 0.5) / Count: these curves give that range's colour
	public virtual void set_precolor_range_curve()
	{
		curve_red = color_curve(0);
		curve_green = color_curve(1);
		curve_blue = color_curve(2);
	}

	/// <summary>
	/// One key per range at i / count, valued by that range's channel: its start colour if
	/// one_color, else the midpoint of start and end. Infinite tangents hold each value until the
	/// next key, so with two ranges the keys sit at 0 and 0.5, 0.25 reads range 0 and 0.75 reads
	/// range 1. No ranges give the identity line.
	/// </summary>
	AnimationCurve color_curve(int channel)
	{
		int count = color_range.Count;
		if (count == 0) return AnimationCurve.Linear(0, 0, 1, 1);
		Keyframe[] keys = new Keyframe[count];
		for (int i = 0; i < count; i++) {
			Color color = color_range[i].one_color ? color_range[i].color_start : (color_range[i].color_start + color_range[i].color_end) * 0.5f;
			keys[i] = new Keyframe((float)i / count, color[channel], float.PositiveInfinity, float.PositiveInfinity);
		}
		return new AnimationCurve(keys);
	}

	public virtual void erase_color_range(int color_range_number)
	{
		// Removes the same index from both lists so color_range and color_range_value stay
		// aligned, then rebuilds the channel curves.
		color_range.RemoveAt(color_range_number);
		color_range_value.erase_value(color_range_number);
		set_precolor_range_curve();
	}
}

public class color_range_class
{
	public Color color_color_range = new Color(1, 1, 1, 1);
	public Color color_start = new Color(0, 0, 0, 1);
	public Color color_end = new Color(1, 1, 1, 1);
	public bool one_color;
	public bool invert;
	public float output = 1;
	public int select_output;
	public animation_curve_class precurve = new animation_curve_class();
}

public class value_class
{
	public List<float> value = new List<float>();
	public List<bool> active = new List<bool>();
	public List<float> select_value = new List<float>();
	public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

	// curve: filter value 0..1 -> (i + 0.5) / Count for entry i, each active entry getting a share of 0..1
	// in proportion to its value; select_value[i]: the filter value in the middle of entry i's share
	public virtual void calc_value()
	{
		float total = 0;
		for (int i = 0; i < value.Count; i++) {
			// active must have at least as many entries as value; add_value and erase_value keep
			// the two equal.
			if (active[i] && value[i] > 0) total += value[i];
		}
		select_value.Clear();
		// With no positive active weight, entries are spaced evenly (three give 1/6, 1/2 and 5/6)
		// and the curve falls back to the identity line; an empty list leaves select_value empty.
		if (total <= 0) {
			for (int i = 0; i < value.Count; i++) select_value.Add((i + 0.5f) / value.Count);
			curve = AnimationCurve.Linear(0, 0, 1, 1);
			return;
		}
		List<Keyframe> keys = new List<Keyframe>();
		float start = 0;
		// Example: values 50, 0, 30, all active, total 80. Entry 0 gets a key at 0 valued 0.5 / 3
		// ≈ 0.167 and select 25 / 80 = 0.3125; entry 1 gets select 0 and no key; entry 2 gets a
		// key at 50 / 80 = 0.625 valued 2.5 / 3 ≈ 0.833 and select 65 / 80 = 0.8125. Infinite
		// tangents make a step, so inputs below 0.625 give 0.167.
		for (int i = 0; i < value.Count; i++) {
			if (!active[i] || value[i] <= 0) {
				select_value.Add(0);
				continue;
			}
			keys.Add(new Keyframe(start / total, (i + 0.5f) / value.Count, float.PositiveInfinity, float.PositiveInfinity));
			select_value.Add((start + value[i] / 2) / total);
			start += value[i];
		}
		curve = new AnimationCurve(keys.ToArray());
	}

	public virtual void add_value(int value_index, float value)
	{
		this.value.Insert(value_index, value);
		active.Insert(value_index, true);
		calc_value();
	}

	public virtual void erase_value(int value_index)
	{
		value.RemoveAt(value_index);
		active.RemoveAt(value_index);
		calc_value();
	}
}
