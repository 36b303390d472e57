/*
 * Plain data records for the terrain generator. terrain_class describes one terrain tile: its
 * prototype lists, size, resolutions and per-generation buffers. It embeds an area_class, which
 * holds the rectangle to generate and the sampling step. area_class snaps its rectangles to that
 * step and can reset the working area to its maximum. The prototype classes hold per-entry
 * settings; the tree entries are copied to and from the terrain's TreePrototype array by the
 * settings code. detail_class wraps one integer detail grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class terrain_class
{
	public bool active = true;
	public bool foldout;
	public bool trees_foldout;
	public bool splats_foldout;
	public bool details_foldout;
	public List<treePrototype_class> treePrototypes = new List<treePrototype_class>();
	public List<splatPrototype_class> splatPrototypes = new List<splatPrototype_class>();
	public List<detailPrototype_class> detailPrototypes = new List<detailPrototype_class>();
	public Terrain terrain;
	public Transform parent;
	public string name = string.Empty;
	public area_class prearea = new area_class();
	/// <summary>
	/// Tile grid size; reset_terrains_tiles sets it back to 1 by 1 and zeroes tile_x and tile_z.
	/// </summary>
	public Vector2 tiles = new Vector2(1, 1);
	public Vector3 size = new Vector3(1000, 600, 1000);
	public float tile_x;
	public float tile_z;
	/// <summary>
	/// World XZ footprint, filled by get_terrains_position from the terrain's transform position
	/// and TerrainData size.
	/// </summary>
	public Rect rect;
	public int index;
	/// <summary>
	/// select_image_prelayer uses this as the per-terrain image number, falling back to image 0
	/// when it is past the end of an image list.
	/// </summary>
	public int index_old;
	public int raw_file_index = -1;
	public Color color_terrain = new Color(0.5f, 0.5f, 1, 1);
	// resolutions (the *_list ints are GUI popup indexes)
	public int heightmap_resolution_list = 4;
	/// <summary>
	/// set_terrain_resolution_from_list turns these indexes into the sizes below, e.g. heightmap
	/// 2^(4+5)+1 = 513 and splatmap 2^(5+4) = 512, which is why the defaults match.
	/// </summary>
	public int splatmap_resolution_list = 5;
	public int basemap_resolution_list = 6;
	public int detailmap_resolution_list = 4;
	public int detail_resolution_per_patch_list;
	public float heightmap_resolution = 513;
	public float splatmap_resolution = 512;
	public float detail_resolution = 512;
	public float basemap_resolution = 1024;
	public float detail_resolution_per_patch = 8;
	/// <summary>
	/// World units per map cell, set by get_terrain_settings for the (con) tag: terrain size
	/// divided by resolution minus one, e.g. 1000 / (513 - 1) ≈ 1.953.
	/// </summary>
	public Vector2 heightmap_conversion;
	public Vector2 splatmap_conversion;
	public Vector2 detailmap_conversion;
	// generation buffers
	public float[,] heights;
	/// <summary>
	/// Filled with the terrain's alphamap textures, together with splat_length, when
	/// get_terrain_settings runs with (spl).
	/// </summary>
	public Texture2D[] splat_alpha = new Texture2D[0];
	public List<TreeInstance> tree_instances = new List<TreeInstance>();
	public int splat_length;
	public float[] splat = new float[0];
	public float[] splat_layer = new float[0];
	public float[] grass = new float[0];
	public detail_class[] grass_detail = new detail_class[0];
	public bool on_row;
	// textures
	public TriPlanarTerrainScript script_triplanar;
	public splatPrototype_class colormap = new splatPrototype_class();
	public bool splat_synchronous;
	public bool size_synchronous;
	public bool resolutions_synchronous;
	public bool trees_synchronous;

	/// <summary>
	/// Inserts an empty prototype before position splat_number; a value equal to Count appends, and
	/// a value outside 0..Count throws.
	/// </summary>
	public virtual void add_splatprototype(int splat_number)
	{
		splatPrototypes.Insert(splat_number, new splatPrototype_class());
	}

	public virtual void erase_splatprototype(int splat_number)
	{
		// Indexes at or above Count are ignored instead of throwing.
		if (splat_number < splatPrototypes.Count) splatPrototypes.RemoveAt(splat_number);
	}
}

public class area_class
{
	public Rect area = new Rect(0, 0, 1000, 1000);
	public Rect area_max = new Rect(0, 0, 1000, 1000);
	public Rect area_old;
	public bool active;
	public bool foldout;
	public bool rotation_active;
	public bool tree_resolution_active;
	public bool object_resolution_active;
	public resolution_mode_enum resolution_mode;
	public string resolution_mode_text = string.Empty;
	public Vector2 step = new Vector2(1, 1);
	public Vector2 step_old = new Vector2(1, 1);
	public Vector2 center;
	public Vector2 image_offset;
	public int tree_resolution = 128;
	public int object_resolution = 128;
	public float resolution;
	public Vector3 rotation;

	/// <summary>
	/// Snaps both edges to the nearest multiple of step on each axis; an axis whose step is zero or
	/// negative is left alone. Rect is a value type, so the argument is a copy. The result is
	/// written back only to area and/or area_max, whichever the argument equalled before rounding.
	/// Example: step.x 2 turns xMin 3.4 into 4 and xMax 9.9 into 10.
	/// </summary>
	public virtual void round_area_to_step(Rect area1)
	{
		bool is_area = same_rect(area1, area);
		bool is_area_max = same_rect(area1, area_max);
		if (step.x > 0) {
			area1.xMin = Mathf.Round(area1.xMin / step.x) * step.x;
			area1.xMax = Mathf.Round(area1.xMax / step.x) * step.x;
		}
		if (step.y > 0) {
			area1.yMin = Mathf.Round(area1.yMin / step.y) * step.y;
			area1.yMax = Mathf.Round(area1.yMax / step.y) * step.y;
		}
		if (is_area) area = area1;
		if (is_area_max) area_max = area1;
	}

	/// <summary>
	/// Exact comparison of the four components with no tolerance, so any rounding difference counts
	/// as a different rectangle.
	/// </summary>
	static bool same_rect(Rect rect1, Rect rect2)
	{
		return rect1.x == rect2.x && rect1.y == rect2.y && rect1.width == rect2.width && rect1.height == rect2.height;
	}

	public virtual void set_resolution_mode_text()
	{
		resolution_mode_text = resolution_mode.ToString();
	}

	/// <summary>
	/// Resets the working area to the full extent stored in area_max.
	/// </summary>
	public virtual void max()
	{
		area = area_max;
	}
}

public class splatPrototype_class
{
	public bool foldout;
	public Texture2D texture;
	public Texture2D normal_texture;
	public Texture2D specular_texture;
	public Vector2 tileSize = new Vector2(10, 10);
	public Vector2 tileOffset;
	public Vector2 normal_tileSize = new Vector2(-1, -1);
	public float strength = -1;
	public float strength_splat = -1;
}

public class treePrototype_class
{
	public bool foldout;
	public GameObject prefab;
	public float bendFactor;
}

public class detailPrototype_class
{
	public bool foldout;
}

public class detail_class
{
	public int[,] detail;
}
