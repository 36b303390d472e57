/*
 * Manages a list of terrain entries, each pairing a scene Terrain with editable settings, and
 * keeps the two in step. Bulk setters copy one entry's size, resolutions, area, splat textures,
 * trees or filters onto every entry, push the values to each Terrain, then read them back. Tiling
 * code arranges a perfect-square count of terrains into a grid centered on the origin, records
 * each tile's coordinates and links neighbors from those coordinates. The colormap and triplanar
 * options reserve or fill splat slot 0 and per-slot shader arrays, and the check_synchronous
 * methods set flags whenever the stored lists differ from the live TerrainData.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public partial class terraincomposer_save : MonoBehaviour {
	/// <summary>
	/// Copies the area and resolution settings of preterrain1 onto every entry, including
	/// preterrain1 itself if it is in the list, then tints each entry with the green color_terrain
	/// value used throughout this class to mark changed terrains.
	/// </summary>
	public void set_all_terrain_area(terrain_class preterrain1) {
		for (int count = 0; count < terrains.Count; count++) {
			terrains[count].prearea.resolution_mode = preterrain1.prearea.resolution_mode;
			terrains[count].prearea.area = preterrain1.prearea.area;
			terrains[count].prearea.step = preterrain1.prearea.step;
			terrains[count].prearea.tree_resolution = preterrain1.prearea.tree_resolution;
			terrains[count].prearea.object_resolution = preterrain1.prearea.object_resolution;
			terrains[count].prearea.tree_resolution_active = preterrain1.prearea.tree_resolution_active;
			terrains[count].prearea.object_resolution_active = preterrain1.prearea.object_resolution_active;
			terrains[count].prearea.set_resolution_mode_text();
			terrains[count].color_terrain = new Color(0.5f, 1f, 0.5f);
		}
	}

	/// <summary>
	/// command is a string of tokens: "(siz)" copies size and "(res)" copies the five resolution
	/// fields. The whole string is also passed to set_terrain_settings and get_terrain_settings, so
	/// any other tokens are read there. The set call runs before the get call, so each entry is
	/// reloaded with the values its Terrain actually took.
	/// </summary>
	public void set_all_terrain_settings(terrain_class preterrain1, string command) {
		bool copy_size = false;
		bool copy_resolution = false;
		if (command.IndexOf("(siz)") != -1) copy_size = true;
		if (command.IndexOf("(res)") != -1) copy_resolution = true;
		for (int count = 0; count < terrains.Count; count++) {
			if (copy_size) terrains[count].size = preterrain1.size;
			if (copy_resolution) {
				terrains[count].heightmap_resolution = preterrain1.heightmap_resolution;
				terrains[count].splatmap_resolution = preterrain1.splatmap_resolution;
				terrains[count].detail_resolution = preterrain1.detail_resolution;
				terrains[count].basemap_resolution = preterrain1.basemap_resolution;
				terrains[count].detail_resolution_per_patch = preterrain1.detail_resolution_per_patch;
			}
			terrains[count].color_terrain = new Color(0.5f, 1f, 0.5f);
			set_terrain_settings(terrains[count], command);
			get_terrain_settings(terrains[count], command);
		}
	}

	/// <summary>
	/// Pushes buffered output into the live TerrainData. While button_export is set, splat, grass
	/// and height writes are skipped, but trees are still written.
	/// </summary>
	public void terrain_apply(terrain_class preterrain1) {
		if ((splat_output || color_output) && !button_export) {
			// Each splat_alpha texture must be applied before the alphamap write. The write then
			// puts the current 1x1 alphamap region at (0,0) back unchanged.
			for (int count = 0; count < preterrain1.splat_alpha.Length; count++) preterrain1.splat_alpha[count].Apply();
			preterrain1.terrain.terrainData.SetAlphamaps(0, 0, preterrain1.terrain.terrainData.GetAlphamaps(0, 0, 1, 1));
		}
		if (grass_output && !button_export) {
			// Detail layer index equals the grass_detail array index, so the array order must
			// match the terrain's detail prototypes.
			for (int count = 0; count < preterrain1.grass_detail.Length; count++) preterrain1.terrain.terrainData.SetDetailLayer(0, 0, count, preterrain1.grass_detail[count].detail);
		}
		if (heightmap_output && !button_export) {
			preterrain1.terrain.terrainData.SetHeights(0, 0, preterrain1.heights);
			// Smoothing runs only after SetHeights, so it works on the heights just written.
			if (smooth_command) smooth_terrain(preterrain1, smooth_tool_layer_strength);
		}
		if (tree_output) {
			// The tree instance array is replaced wholesale by the contents of tree_instances;
			// existing trees are not merged.
			preterrain1.terrain.terrainData.treeInstances = new TreeInstance[preterrain1.tree_instances.Count];
			preterrain1.terrain.terrainData.treeInstances = preterrain1.tree_instances.ToArray();
		}
	}

	/// <summary>
	/// Splat weights are packed four per texture in RGBA. For alpha_index 6: texture 6/4 = 1,
	/// channel 6 - 1*4 = 2, the blue channel of the second texture.
	/// </summary>
	public float get_terrain_alpha(terrain_class preterrain1, int local_x, int local_y, int alpha_index) {
		int alpha_texture = alpha_index / 4;
		return preterrain1.splat_alpha[alpha_texture].GetPixel(local_x, local_y)[alpha_index - alpha_texture * 4];
	}

	/// <summary>
	/// Copies the prefilter of tree tree_number onto every active tree, or onto every tree when all
	/// is true. The old filters are erased first, and the source tree keeps its own.
	/// </summary>
	public void set_all_tree_filters(tree_output_class tree_output, int tree_number, bool all) {
		for (int count = 0; count < tree_output.tree.Count; count++) {
			if (tree_output.tree_value.active[count] || all) {
				if (count != tree_number) {
					erase_filters(tree_output.tree[count].prefilter);
					tree_output.tree[count].prefilter = copy_prefilter(tree_output.tree[tree_number].prefilter);
				}
				// Channel 0 is red. Adding 0.5 per call brightens the tree color as a highlight
				// until red reaches 1.5, after which it is left alone. For example, red 1.0
				// becomes 1.5 and then stops growing.
				if (!(tree_output.tree[count].color_tree[0] >= 1.5f)) tree_output.tree[count].color_tree = tree_output.tree[count].color_tree + new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}
		}
	}

	/// <summary>
	/// Same selection as set_all_tree_filters, but copies only precolor_range and erases nothing
	/// first.
	/// </summary>
	public void set_all_tree_precolor_range(tree_output_class tree_output, int tree_number, bool all) {
		for (int count = 0; count < tree_output.tree.Count; count++) {
			if (tree_output.tree_value.active[count] || all) {
				if (count != tree_number) tree_output.tree[count].precolor_range = copy_precolor_range(tree_output.tree[tree_number].precolor_range);
				if (!(tree_output.tree[count].color_tree[0] >= 1.5f)) tree_output.tree[count].color_tree = tree_output.tree[count].color_tree + new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}
		}
	}

	/// <summary>
	/// Builds object entries from the hierarchy under search_object. Returns false if there is no
	/// search object or it has no descendants.
	/// </summary>
	public bool set_auto_object(object_output_class object_output) {
		if (!object_output.search_object) return false;

		// GetComponentsInChildren includes the root's own Transform at index 0 and all deeper
		// descendants, so scanning starts at index 1.
		Transform[] children = object_output.search_object.GetComponentsInChildren<Transform>();
		if (children.Length < 2) return false;
		string last_name = null;
		add_object(object_output, object_output.@object.Count);
		object_output.@object[object_output.@object.Count - 1].object1 = children[1].gameObject;
		last_name = children[1].name;
		// A descendant counts as a duplicate only when its name equals the one just before it. For
		// the names A, A, B, A, the entries are A, B and A again. When search_erase_doubles is
		// set, each duplicate is destroyed immediately.
		for (int count = 2; count < children.Length; count++) {
			if (children[count].name != last_name) {
				add_object(object_output, object_output.@object.Count);
				object_output.@object[object_output.@object.Count - 1].object1 = children[count].gameObject;
				last_name = children[count].name;
			}
			else if (object_output.search_erase_doubles) {
				DestroyImmediate(children[count].gameObject);
			}
		}
		return true;
	}

	/// <summary>
	/// Creates length new terrains. name_number is the 1-based number of the first one, so terrain
	/// count+name_number is stored in slot count+name_number-1. For example, length 2 with
	/// name_number 3 fills slots 2 and 3 with terrains named ...3 and ...4.
	/// </summary>
	public void create_terrain(terrain_class preterrain1, int length, int name_number) {
		for (int count = 0; count < length; count++) {
			TerrainData terrain_data = new TerrainData();
			terrain_data.heightmapResolution = (int)preterrain1.heightmap_resolution;
			terrain_data.baseMapResolution = (int)preterrain1.basemap_resolution;
			terrain_data.alphamapResolution = (int)preterrain1.splatmap_resolution;
			terrain_data.SetDetailResolution((int)preterrain1.detail_resolution, (int)preterrain1.detail_resolution_per_patch);
			// A zero width or length falls back to 1000, and this default is written back into
			// preterrain1 as well.
			if (preterrain1.size.x == 0) preterrain1.size.x = 1000;
			if (preterrain1.size.z == 0) preterrain1.size.z = 1000;
			terrain_data.size = preterrain1.size;
			GameObject terrain_object = Terrain.CreateTerrainGameObject(terrain_data);
			if (preterrain1.parent) terrain_object.transform.parent = preterrain1.parent;
			Terrain terrain = terrain_object.GetComponent<Terrain>();
			terrain.name = terrain_scene_name + (count + name_number);
			// Grows the list by one slot when the target slot does not exist yet. This keeps pace
			// because slots are filled in order.
			if (terrains.Count < count + name_number) set_terrain_length(terrains.Count + 1);
			terrains[count + name_number - 1].terrain = terrain;
			set_terrain_parameters(terrains[count + name_number - 1]);
			get_terrain_settings(terrains[count + name_number - 1], "(res)(con)(fir)");
			terrains[count + name_number - 1].tile_x = 0;
			terrains[count + name_number - 1].tile_z = 0;
			terrains[count + name_number - 1].tiles = new Vector2(1f, 1f);
			// Every new terrain is placed at the same centered position as a single 1x1 tile;
			// fit_terrain_tiles can lay them out afterwards.
			terrains[count + name_number - 1].terrain.transform.position = new Vector3(-preterrain1.size.x / 2, 0f, -preterrain1.size.z / 2);
			terrains[count + name_number - 1].prearea.max();
		}
		// Runs once after the loop: splat textures (copied and tinted), tree prototypes and
		// details from preterrain1 are spread to every terrain.
		set_all_terrain_splat_textures(preterrain1, true, true);
		set_all_terrain_trees(preterrain1);
		set_all_terrain_details(preterrain1);
	}

	/// <summary>
	/// Rebuilds the terrain list from the scene. Only terrains whose names contain digits are kept,
	/// and they are ordered by that number. The list is cleared only if the scene has at least one
	/// terrain.
	/// </summary>
	public void set_auto_terrain() {
		Terrain[] scene_terrains = FindObjectsOfType<Terrain>();
		List<Terrain> found_terrains = new List<Terrain>();
		if (scene_terrains.Length > 0) {
			terrains.Clear();
			List<int> numbers = new List<int>();
			for (int count = 0; count < scene_terrains.Length; count++) {
				string terrain_name = scene_terrains[count].name;
				// Keeps only the digits of the name: "Terrain12" gives "12". A name with no digits
				// yields an empty string, which fails the parse and is skipped.
				string number_text = Regex.Replace(terrain_name, "[^0-9]", string.Empty);
				float number = 0;
				if (float.TryParse(number_text, out number)) {
					numbers.Add((int)number);
					found_terrains.Add(scene_terrains[count]);
					terrains.Add(new terrain_class());
				}
			}
			if (numbers.Count > 0) {
				for (int count = 0; count < numbers.Count; count++) {
					// The rank is the sorted position of this terrain's number. For example,
					// numbers [3, 1, 3] give ranks 1, 0, 2, so the lowest number fills slot 0.
					int rank = get_rank_in_list(numbers, count);
					terrains[rank].terrain = found_terrains[count];
					terrains[rank].name = terrains[rank].terrain.name;
					terrains[rank].index = rank;
					get_terrain_settings(terrains[rank], "(all)(fir)(spl)(tre)");
				}
			}
		}
		set_smooth_tool_terrain_popup();
		set_terrain_text();
	}

	/// <summary>
	/// Counts the entries that are smaller than list[number], plus equal entries at an earlier
	/// position. Ties therefore rank in list order, and the ranks of a list form a permutation of
	/// 0..Count-1 with no collisions.
	/// </summary>
	public int get_rank_in_list(List<int> list, int number) {
		int rank = 0;
		for (int count = 0; count < list.Count; count++) {
			if (list[number] > list[count] || list[number] == list[count] && count < number) rank++;
		}
		return rank;
	}

	/// <summary>
	/// Returns true for an empty list. It returns false as soon as any entry lacks a Terrain or
	/// TerrainData.
	/// </summary>
	public bool check_terrains_assigned() {
		for (int count = 0; count < terrains.Count; count++) {
			if (!terrains[count].terrain) return false;
			if (!terrains[count].terrain.terrainData) return false;
		}
		return true;
	}

	/// <summary>
	/// prelayer.count_terrain is a shared cursor. This advances it past inactive entries and leaves
	/// it on the first active one at or after its start; it returns false once it passes the end of
	/// the list.
	/// </summary>
	public bool find_terrain() {
		for (int count = prelayer.count_terrain; count < terrains.Count; count++) {
			if (terrains[count].active) return true;
			prelayer.count_terrain = prelayer.count_terrain + 1;
		}
		return false;
	}

	/// <summary>
	/// Puts the terrain's center at the origin. A 1000 x 1000 terrain goes to (-500, 0, -500).
	/// </summary>
	public void center_terrain_position(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		if (!preterrain1.terrain.terrainData) return;
		preterrain1.terrain.transform.position = new Vector3(-preterrain1.terrain.terrainData.size.x / 2, 0, -preterrain1.terrain.terrainData.size.z / 2);
	}

	/// <summary>
	/// Return codes: 1 for success (a single terrain is just centered), -2 if an entry lacks a
	/// terrain, and -3 if the count is not a perfect square, in which case the tiles are reset.
	/// </summary>
	public int fit_terrain_tiles(terrain_class preterrain1, bool refit) {
		if (terrains.Count < 2) {
			center_terrain_position(terrains[0]);
			return 1;
		}
		if (!check_terrains_assigned()) return -2;

		Vector3 size = preterrain1.size;
		float terrain_count = terrains.Count;
		// tiles is the grid side length: 9 terrains give 3. 8 terrains give round(2.83) = 3, which
		// differs from the square root, so the -3 path is taken.
		float tiles = Mathf.Round(Mathf.Sqrt(terrain_count));
		if (tiles != Mathf.Sqrt(terrain_count)) {
			reset_terrains_tiles(this);
			return -3;
		}

		// Every entry first takes preterrain1's size, so all tiles share one size and the offsets
		// below are uniform.
		set_all_terrain_settings(preterrain1, "(siz)");
		for (float tile_x = 0; tile_x < tiles; tile_x += 1) {
			for (float tile_z = 0; tile_z < tiles; tile_z += 1) {
				// Entries are laid out column by column: index = tile_x * tiles + tile_z, so with
				// 3 tiles, entry 4 is column 1, row 1.
				float index = tile_x * tiles + tile_z;
				if (index >= terrains.Count) continue;

				Vector3 tile_position = default(Vector3);
				Vector3 tile_offset = default(Vector3);
				// For 2 tiles the offsets are x = tile_x - 1 and z = -tile_z, giving tiles at
				// -size and 0 on each axis around the origin. This is the same result the general
				// formula gives for 2.
				if (tiles == 2) {
					tile_offset.z = tiles - tile_z - 2;
					tile_position.z = tile_offset.z * size.z;
					tile_offset.x = -tiles + tile_x + 1;
					tile_position.x = tile_offset.x * size.x;
					tile_position.y = 0;
				}
				else {
					// For 3 tiles, the z offsets for tile_z 0,1,2 are 0.5, -0.5 and -1.5, and the
					// x offsets for tile_x 0,1,2 are -1.5, -0.5 and 0.5. Multiplied by size, these
					// center the whole grid on the origin.
					tile_offset.z = (tiles - tile_z * 2 - 2) / 2;
					tile_position.z = tile_offset.z * size.z;
					tile_offset.x = (-tiles + tile_x * 2) / 2;
					tile_position.x = tile_offset.x * size.x;
					tile_position.y = 0;
				}
				// Grid coordinates are always recorded, but the terrain only moves when refit is
				// true.
				if (refit) terrains[(int)index].terrain.transform.position = tile_position;
				terrains[(int)index].tile_x = tile_x;
				// The stored tile_z is flipped so that it grows with world z. Loop row 0 is placed
				// highest, so it is stored as tiles-1; set_neighbor depends on this when it takes
				// tile_z+1 as top.
				terrains[(int)index].tile_z = tiles - tile_z - 1;
				terrains[(int)index].tiles.x = tiles;
				terrains[(int)index].tiles.y = tiles;
				terrains[(int)index].color_terrain = new Color(0.5f, 1f, 0.5f);
			}
		}
		// Total width of the grid: for example, 3 tiles of 1000 gives 3000.
		tile_resolution = (int)(tiles * preterrain1.size.x);
		set_neighbor(1);
		return 1;
	}

	/// <summary>
	/// Mode 1 adds or refreshes a TerrainNeighbors component on each terrain; mode -1 removes it.
	/// Other modes do nothing.
	/// </summary>
	public void set_neighbor(int mode) {
		TerrainNeighbors neighbors = null;
		int neighbor_index = 0;
		for (int count = 0; count < terrains.Count; count++) {
			if (!terrains[count].terrain) continue;

			neighbors = terrains[count].terrain.GetComponent<TerrainNeighbors>();
			if (mode == 1) {
				if (!neighbors) neighbors = terrains[count].terrain.gameObject.AddComponent<TerrainNeighbors>();
				// All four links are cleared first, so a terrain on the grid edge keeps no stale
				// neighbor from an earlier layout.
				neighbors.left = null;
				neighbors.top = null;
				neighbors.right = null;
				neighbors.bottom = null;
				// Neighbors are found by grid position: left is x-1, right is x+1, top is z+1 and
				// bottom is z-1. These require the tile_x and tile_z values set by
				// fit_terrain_tiles.
				neighbor_index = search_tile((int)(terrains[count].tile_x - 1), (int)terrains[count].tile_z);
				if (neighbor_index != -1) neighbors.left = terrains[neighbor_index].terrain;
				neighbor_index = search_tile((int)terrains[count].tile_x, (int)(terrains[count].tile_z + 1));
				if (neighbor_index != -1) neighbors.top = terrains[neighbor_index].terrain;
				neighbor_index = search_tile((int)(terrains[count].tile_x + 1), (int)terrains[count].tile_z);
				if (neighbor_index != -1) neighbors.right = terrains[neighbor_index].terrain;
				neighbor_index = search_tile((int)terrains[count].tile_x, (int)(terrains[count].tile_z - 1));
				if (neighbor_index != -1) neighbors.bottom = terrains[neighbor_index].terrain;
			}
			if (mode == -1 && neighbors) DestroyImmediate(neighbors);
		}
	}

	/// <summary>
	/// Mode 1 adds a TerrainDetail component where one is missing; mode -1 removes it. Entries
	/// without a terrain are skipped.
	/// </summary>
	public void set_detail_script(int mode) {
		TerrainDetail detail = null;
		for (int count = 0; count < terrains.Count; count++) {
			if (!terrains[count].terrain) continue;

			detail = terrains[count].terrain.GetComponent<TerrainDetail>();
			if (mode == 1 && !detail) detail = terrains[count].terrain.gameObject.AddComponent<TerrainDetail>();
			if (mode == -1 && detail) DestroyImmediate(detail);
		}
	}

	/// <summary>
	/// Bounds come from the first entry's tiles, so all entries must share one grid size.
	/// Out-of-range coordinates and unmatched cells both return -1.
	/// </summary>
	public int search_tile(int tile_x, int tile_z) {
		if (tile_x > terrains[0].tiles.x - 1 || tile_x < 0) return -1;
		if (tile_z > terrains[0].tiles.y - 1 || tile_z < 0) return -1;
		for (int count = 0; count < terrains.Count; count++) {
			if (terrains[count].tile_x == tile_x && terrains[count].tile_z == tile_z) return count;
		}
		return -1;
	}

	/// <summary>
	/// Copies the bendFactor of one tree prototype onto every prototype of the same terrain. The
	/// color highlight is added only while red is below 1.5.
	/// </summary>
	public void set_all_trees_settings_terrain(terrain_class preterrain1, int tree_number) {
		for (int count = 0; count < preterrain1.treePrototypes.Count; count++) preterrain1.treePrototypes[count].bendFactor = preterrain1.treePrototypes[tree_number].bendFactor;
		if (!(preterrain1.color_terrain[0] >= 1.5f)) preterrain1.color_terrain = preterrain1.color_terrain + new Color(0.5f, 1f, 0.5f, 0.5f);
	}

	/// <summary>
	/// Spreads the bendFactor of preterrain1's prototype tree_number to every prototype of every
	/// terrain, then recomputes each terrain's tree sync flag.
	/// </summary>
	public void set_all_trees_settings_terrains(terrain_class preterrain1, int tree_number) {
		for (int count = 0; count < terrains.Count; count++) {
			for (int count_tree = 0; count_tree < terrains[count].treePrototypes.Count; count_tree++) terrains[count].treePrototypes[count_tree].bendFactor = preterrain1.treePrototypes[tree_number].bendFactor;
			check_synchronous_terrain_trees(terrains[count]);
			if (!(terrains[count].color_terrain[0] >= 1.5f)) terrains[count].color_terrain = terrains[count].color_terrain + new Color(0.5f, 1f, 0.5f, 0.5f);
		}
	}

	/// <summary>
	/// With copy set, preterrain1's splat list is written to every terrain; without it, each
	/// terrain re-applies its own list. Each list is then reloaded from the live TerrainData. flash
	/// replaces the color only while red is below 1.5.
	/// </summary>
	public void set_all_terrain_splat_textures(terrain_class preterrain1, bool copy, bool flash) {
		for (int count = 0; count < terrains.Count; count++) {
			if (!terrains[count].terrain) continue;

			if (copy) set_terrain_splat_textures(preterrain1, terrains[count]);
			else set_terrain_splat_textures(terrains[count], terrains[count]);
			get_terrain_splat_textures(terrains[count]);
			if (flash && !(terrains[count].color_terrain[0] >= 1.5f)) terrains[count].color_terrain = new Color(0.5f, 1f, 0.5f);
		}
	}

	public void set_all_terrain_color_textures(bool flash) {
		for (int count = 0; count < terrains.Count; count++) {
			set_terrain_color_textures(terrains[count]);
			if (flash && !(terrains[count].color_terrain[0] >= 1.5f)) terrains[count].color_terrain = new Color(0.5f, 1f, 0.5f);
		}
	}

	/// <summary>
	/// Builds one SplatPrototype for each entry of settings.color_splatPrototypes. Entries with no
	/// texture are still added empty, so slot indexes stay aligned.
	/// </summary>
	public void set_terrain_color_textures(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		List<SplatPrototype> splats = new List<SplatPrototype>();
		for (int count = 0; count < settings.color_splatPrototypes.Length; count++) {
			splats.Add(new SplatPrototype());
			if (settings.color_splatPrototypes[count].texture) {
				splats[count].texture = settings.color_splatPrototypes[count].texture;
				splats[count].tileSize = settings.color_splatPrototypes[count].tileSize;
				splats[count].tileOffset = settings.color_splatPrototypes[count].tileOffset;
			}
		}
		preterrain1.terrain.terrainData.splatPrototypes = splats.ToArray();
	}

	/// <summary>
	/// Builds a splat array from preterrain1's list and writes it to preterrain2's terrain. With
	/// colormap on, slot 0 comes from preterrain2 instead, so each target terrain keeps its own
	/// colormap even when another terrain's splats are copied onto it.
	/// </summary>
	public void set_terrain_splat_textures(terrain_class preterrain1, terrain_class preterrain2) {
		if (!preterrain1.terrain) return;
		List<SplatPrototype> splats = new List<SplatPrototype>();
		for (int count = 0; count < preterrain1.splatPrototypes.Count; count++) {
			splats.Add(new SplatPrototype());
			if (preterrain1.splatPrototypes[count].texture) {
				if (settings.colormap && count == 0) {
					splats[count].texture = preterrain2.splatPrototypes[count].texture;
					splats[count].tileSize = preterrain2.splatPrototypes[count].tileSize;
					splats[count].tileOffset = preterrain2.splatPrototypes[count].tileOffset;
				}
				else {
					splats[count].texture = preterrain1.splatPrototypes[count].texture;
					splats[count].tileSize = preterrain1.splatPrototypes[count].tileSize;
					splats[count].tileOffset = preterrain1.splatPrototypes[count].tileOffset;
				}
			}
			if (settings.triplanar) {
				// The triplanar component is created on first use. triplanar_init then sizes its
				// arrays before any slot is written.
				if (!preterrain2.script_triplanar) {
					set_triplanar_script(preterrain2, 1);
					triplanar_init(preterrain2);
				}
				if (settings.colormap && count == 0) {
					// setTerrainValues is called after each slot update, so the shader component
					// picks up every change as it is made.
					preterrain2.script_triplanar.bumpTextures[count] = preterrain2.splatPrototypes[count].normal_texture;
					preterrain2.script_triplanar.specTextures[count] = preterrain2.splatPrototypes[count].specular_texture;
					preterrain2.script_triplanar.tilesPerMeter[count] = preterrain2.splatPrototypes[count].tileSize.x;
					preterrain2.script_triplanar.tilesPerMeterNormal[count] = preterrain2.splatPrototypes[count].normal_tileSize.x;
					preterrain2.script_triplanar.Strength[count] = preterrain2.splatPrototypes[count].strength;
					preterrain2.script_triplanar.StrengthSplat[count] = preterrain2.splatPrototypes[count].strength_splat;
					preterrain2.script_triplanar.setTerrainValues();
				}
				else {
					preterrain2.script_triplanar.bumpTextures[count] = preterrain1.splatPrototypes[count].normal_texture;
					preterrain2.script_triplanar.specTextures[count] = preterrain1.splatPrototypes[count].specular_texture;
					preterrain2.script_triplanar.tilesPerMeter[count] = preterrain1.splatPrototypes[count].tileSize.x;
					preterrain2.script_triplanar.tilesPerMeterNormal[count] = preterrain1.splatPrototypes[count].normal_tileSize.x;
					preterrain2.script_triplanar.Strength[count] = preterrain1.splatPrototypes[count].strength;
					preterrain2.script_triplanar.StrengthSplat[count] = preterrain1.splatPrototypes[count].strength_splat;
					preterrain2.script_triplanar.setTerrainValues();
				}
			}
		}
		preterrain2.terrain.terrainData.splatPrototypes = splats.ToArray();
	}

	/// <summary>
	/// Only mode 1 has an effect: it adds a TriPlanarTerrainScript and stores it on the entry.
	/// </summary>
	public void set_triplanar_script(terrain_class preterrain1, int mode) {
		if (mode == 1) {
			GameObject terrain_object = preterrain1.terrain.gameObject;
			preterrain1.script_triplanar = terrain_object.AddComponent<TriPlanarTerrainScript>();
		}
	}

	/// <summary>
	/// Turning the colormap on puts the colormap into splat slot 0. Turning it off saves slot 0's
	/// texture back into colormap and erases the slot. In both cases loop_colormap then renumbers
	/// the layers' splat indexes to match.
	/// </summary>
	public void set_colormap(bool active) {
		if (active) {
			float size_x = 0;
			for (int count = 0; count < terrains.Count; count++) {
				terrains[count].add_splatprototype(0);
				if (terrains[count].terrain) size_x = terrains[count].terrain.terrainData.size.x;
				else size_x = terrains[count].size.x;
				// Tile size equals the terrain width, so the colormap covers the terrain exactly
				// once. A 2000 m terrain gets a 2000 x 2000 tile.
				terrains[count].colormap.tileSize = new Vector2(size_x, size_x);
				terrains[count].splatPrototypes[0].texture = terrains[count].colormap.texture;
				terrains[count].splatPrototypes[0].tileSize = terrains[count].colormap.tileSize;
				terrains[count].splatPrototypes[0].tileOffset = terrains[count].colormap.tileOffset;
				if (terrains[count].splatPrototypes[0].texture) set_terrain_splat_textures(terrains[count], terrains[count]);
			}
		}
		else {
			for (int count = 0; count < terrains.Count; count++) {
				terrains[count].colormap.texture = terrains[count].splatPrototypes[0].texture;
				terrains[count].erase_splatprototype(0);
				set_terrain_splat_textures(terrains[count], terrains[count]);
			}
		}
		loop_colormap(active);
	}

	/// <summary>
	/// Keeps layer splat indexes in line with the colormap slot. When the colormap is turned on,
	/// every index shifts up by one: [0, 2] becomes [1, 3]. When it is turned off, indexes shift
	/// down by one, except those still at 0, which pointed at the colormap; they stay 0 and are
	/// deactivated.
	/// </summary>
	public void loop_colormap(bool active) {
		for (int count_prelayer = 0; count_prelayer < prelayers.Count; count_prelayer++) {
			for (int count_layer = 0; count_layer < prelayers[count_prelayer].layer.Count; count_layer++) {
				if (prelayers[count_prelayer].layer[count_layer].output != layer_output_enum.splat) continue;

				splat_output_class layer_splat = prelayers[count_prelayer].layer[count_layer].splat_output;
				for (int count_splat = 0; count_splat < layer_splat.splat.Count; count_splat++) {
					if (layer_splat.splat[count_splat] == 0) {
						if (!active) {
							layer_splat.splat_value.active[count_splat] = false;
						}
						else {
							layer_splat.splat[count_splat] = layer_splat.splat[count_splat] + 1;
							layer_splat.splat_value.active[count_splat] = true;
						}
					}
					else if (!active) {
						layer_splat.splat[count_splat] = layer_splat.splat[count_splat] - 1;
					}
					else {
						layer_splat.splat[count_splat] = layer_splat.splat[count_splat] + 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Sets up eight slots per shader array. Splat entries still holding -1 get defaults: the
	/// normal tile size copies tileSize, and both strengths become 1.
	/// </summary>
	public void triplanar_init(terrain_class preterrain1) {
		preterrain1.script_triplanar.TriPlanar = true;
		preterrain1.script_triplanar.tilesPerMeter = new float[8];
		preterrain1.script_triplanar.tilesPerMeterNormal = new float[8];
		preterrain1.script_triplanar.Strength = new float[8];
		preterrain1.script_triplanar.StrengthSplat = new float[8];
		preterrain1.script_triplanar.bumpTextures = new Texture2D[8];
		preterrain1.script_triplanar.specTextures = new Texture2D[8];
		preterrain1.script_triplanar.setTerrainValues();
		for (int count = 0; count < preterrain1.splatPrototypes.Count; count++) {
			if (preterrain1.splatPrototypes[count].normal_tileSize == new Vector2(-1f, -1f)) preterrain1.splatPrototypes[count].normal_tileSize = preterrain1.splatPrototypes[count].tileSize;
			if (preterrain1.splatPrototypes[count].strength == -1) preterrain1.splatPrototypes[count].strength = 1;
			if (preterrain1.splatPrototypes[count].strength_splat == -1) preterrain1.splatPrototypes[count].strength_splat = 1;
		}
	}

	/// <summary>
	/// Mirrors the live TerrainData splats into the entry's list, growing it as needed and trimming
	/// extra entries from the end, so both end up the same length.
	/// </summary>
	public void get_terrain_splat_textures(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		for (int count = 0; count < preterrain1.terrain.terrainData.splatPrototypes.Length; count++) {
			if (preterrain1.splatPrototypes.Count - 1 < count) preterrain1.splatPrototypes.Add(new splatPrototype_class());
			preterrain1.splatPrototypes[count].texture = preterrain1.terrain.terrainData.splatPrototypes[count].texture;
			preterrain1.splatPrototypes[count].tileSize = preterrain1.terrain.terrainData.splatPrototypes[count].tileSize;
			preterrain1.splatPrototypes[count].tileOffset = preterrain1.terrain.terrainData.splatPrototypes[count].tileOffset;
			// When triplanar is enabled, script_triplanar must already exist. Its tilesPerMeter
			// value overwrites tileSize.x just read from the terrain.
			if (settings.triplanar) {
				preterrain1.splatPrototypes[count].normal_texture = preterrain1.script_triplanar.bumpTextures[count];
				preterrain1.splatPrototypes[count].specular_texture = preterrain1.script_triplanar.specTextures[count];
				preterrain1.splatPrototypes[count].tileSize.x = preterrain1.script_triplanar.tilesPerMeter[count];
				preterrain1.splatPrototypes[count].normal_tileSize.x = preterrain1.script_triplanar.tilesPerMeterNormal[count];
				preterrain1.splatPrototypes[count].strength = preterrain1.script_triplanar.Strength[count];
				preterrain1.splatPrototypes[count].strength_splat = preterrain1.script_triplanar.StrengthSplat[count];
			}
		}
		int surplus = preterrain1.splatPrototypes.Count - preterrain1.terrain.terrainData.splatPrototypes.Length;
		for (int count = 0; count < surplus; count++) preterrain1.splatPrototypes.RemoveAt(preterrain1.splatPrototypes.Count - 1);
	}

	public void check_synchronous_terrains_splat_textures() {
		for (int count = 0; count < terrains.Count; count++) check_synchronous_terrain_splat_textures(terrains[count]);
	}

	/// <summary>
	/// Only count, texture and tileOffset are compared; a change that differs only in tileSize
	/// still counts as in sync.
	/// </summary>
	public void check_synchronous_terrain_splat_textures(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		if (!preterrain1.terrain.terrainData) return;
		bool synchronous = true;
		if (preterrain1.splatPrototypes.Count != preterrain1.terrain.terrainData.splatPrototypes.Length) {
			synchronous = false;
		}
		else {
			for (int count = 0; count < preterrain1.splatPrototypes.Count; count++) {
				if (preterrain1.splatPrototypes[count].texture != preterrain1.terrain.terrainData.splatPrototypes[count].texture) {
					synchronous = false;
					break;
				}
				if (preterrain1.splatPrototypes[count].tileOffset != preterrain1.terrain.terrainData.splatPrototypes[count].tileOffset) {
					synchronous = false;
					break;
				}
			}
		}
		preterrain1.splat_synchronous = synchronous;
	}

	public void check_synchronous_terrains_color_textures() {
		for (int count = 0; count < terrains.Count; count++) check_synchronous_terrain_color_textures(terrains[count]);
	}

	/// <summary>
	/// Compares against settings.color_splatPrototypes. The result goes into the same
	/// splat_synchronous flag that the splat check uses, so whichever check ran last decides it.
	/// </summary>
	public void check_synchronous_terrain_color_textures(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		if (!preterrain1.terrain.terrainData) return;
		bool synchronous = true;
		if (settings.color_splatPrototypes.Length != preterrain1.terrain.terrainData.splatPrototypes.Length) {
			synchronous = false;
		}
		else {
			for (int count = 0; count < settings.color_splatPrototypes.Length; count++) {
				if (settings.color_splatPrototypes[count].texture != preterrain1.terrain.terrainData.splatPrototypes[count].texture) {
					synchronous = false;
					break;
				}
			}
		}
		preterrain1.splat_synchronous = synchronous;
	}

	public void check_synchronous_terrain_size(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		if (!preterrain1.terrain.terrainData) return;
		bool synchronous = true;
		// All three axes must match exactly; any difference clears size_synchronous.
		if (preterrain1.size.x != preterrain1.terrain.terrainData.size.x || preterrain1.size.y != preterrain1.terrain.terrainData.size.y || preterrain1.size.z != preterrain1.terrain.terrainData.size.z) synchronous = false;
		preterrain1.size_synchronous = synchronous;
	}

	public void check_synchronous_terrain_resolutions(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		if (!preterrain1.terrain.terrainData) return;
		bool synchronous = true;
		// Compares the heightmap, splatmap, detail and basemap resolutions;
		// detail_resolution_per_patch is not checked.
		if (preterrain1.heightmap_resolution != preterrain1.terrain.terrainData.heightmapResolution || preterrain1.splatmap_resolution != preterrain1.terrain.terrainData.alphamapResolution || preterrain1.detail_resolution != preterrain1.terrain.terrainData.detailResolution || preterrain1.basemap_resolution != preterrain1.terrain.terrainData.baseMapResolution) synchronous = false;
		preterrain1.resolutions_synchronous = synchronous;
	}

	/// <summary>
	/// Copies only texture, tileSize and tileOffset from the first prototype to the second;
	/// triplanar fields are left as they are.
	/// </summary>
	public void copy_terrain_splat(splatPrototype_class splatPrototype1, splatPrototype_class splatPrototype2) {
		splatPrototype2.texture = splatPrototype1.texture;
		splatPrototype2.tileSize = splatPrototype1.tileSize;
		splatPrototype2.tileOffset = splatPrototype1.tileOffset;
	}

	/// <summary>
	/// Grows preterrain2's list as needed to hold every source entry, but never shrinks it. Extra
	/// target entries beyond the source count are kept.
	/// </summary>
	public void copy_terrain_splats(terrain_class preterrain1, terrain_class preterrain2) {
		for (int count = 0; count < preterrain1.splatPrototypes.Count; count++) {
			if (preterrain2.splatPrototypes.Count < preterrain1.splatPrototypes.Count) preterrain2.splatPrototypes.Add(new splatPrototype_class());
			copy_terrain_splat(preterrain1.splatPrototypes[count], preterrain2.splatPrototypes[count]);
		}
	}

	/// <summary>
	/// Only splat_number2 is range-checked; out of range, nothing is swapped. splat_number1 must
	/// already be a valid index.
	/// </summary>
	public void swap_terrain_splat(terrain_class preterrain1, int splat_number1, int splat_number2) {
		if (splat_number2 > -1 && splat_number2 < preterrain1.splatPrototypes.Count) {
			splatPrototype_class splat = preterrain1.splatPrototypes[splat_number1];
			preterrain1.splatPrototypes[splat_number1] = preterrain1.splatPrototypes[splat_number2];
			preterrain1.splatPrototypes[splat_number2] = splat;
		}
	}

	/// <summary>
	/// set_terrain_trees runs on preterrain1 first, because each terrain then receives the
	/// prototype array read from preterrain1's TerrainData. Each terrain's list is then reloaded,
	/// tinted and checked.
	/// </summary>
	public void set_all_terrain_trees(terrain_class preterrain1) {
		set_terrain_trees(preterrain1);
		for (int count = 0; count < terrains.Count; count++) {
			if (!terrains[count].terrain) continue;

			terrains[count].terrain.terrainData.treePrototypes = preterrain1.terrain.terrainData.treePrototypes;
			get_terrain_trees(terrains[count]);
			terrains[count].color_terrain = new Color(0.5f, 1f, 0.5f);
			check_synchronous_terrain_trees(terrains[count]);
		}
	}
}
