/*
 * Moves terrain settings between terrain_class records and Unity Terrain and TerrainData objects.
 * get_terrain_settings and set_terrain_settings take a command string of tags such as (res),
 * (siz), (con) and (spl); each tag present enables one group of copies, so one call can combine
 * several. get_terrain_settings also accepts (tre), (fir) and (all). Resolutions are kept both as
 * sizes and as popup indexes, converted with powers of two and base-2 logarithms. Area step sizes
 * are derived from whichever resolution the area's mode selects. Tree and detail prototypes are
 * synchronized between records and terrains, and a heightmap smoothing pass and popup and tile
 * helpers round it out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public partial class terraincomposer_save : MonoBehaviour {
	/// <summary>
	/// Popup labels, one per terrain, rebuilt by set_smooth_tool_terrain_popup.
	/// </summary>
	public string[] smooth_tool_terrain = new string[0];
	/// <summary>
	/// Tile count of the next larger square grid, set by calc_terrain_one_more_tile.
	/// </summary>
	public int terrain_one_more_tile;

	/// <summary>
	/// Picks the resolution for the area's mode and sets step to the world distance between
	/// samples. Any other mode leaves both resolution and step unchanged.
	/// </summary>
	public virtual void set_area_resolution(terrain_class preterrain1, area_class prearea) {
		float cells = 0;
		if (prearea.resolution_mode == resolution_mode_enum.Heightmap) prearea.resolution = preterrain1.heightmap_resolution;
		else if (prearea.resolution_mode == resolution_mode_enum.Splatmap) prearea.resolution = preterrain1.splatmap_resolution;
		else if (prearea.resolution_mode == resolution_mode_enum.Detailmap) prearea.resolution = preterrain1.detail_resolution;
		else if (prearea.resolution_mode == resolution_mode_enum.Tree) prearea.resolution = prearea.tree_resolution;
		else if (prearea.resolution_mode == resolution_mode_enum.Object) prearea.resolution = prearea.object_resolution;
		else return;
		cells = prearea.resolution;
		// The three map modes divide by resolution minus one, while tree and object do not.
		// Example: size 1000 with heightmap 513 gives 1000 / 512 ≈ 1.953, and tree resolution 128
		// gives 1000 / 128 = 7.8125.
		if (prearea.resolution_mode != resolution_mode_enum.Tree && prearea.resolution_mode != resolution_mode_enum.Object) cells -= 1;
		prearea.step = new Vector2(preterrain1.size.x / cells, preterrain1.size.z / cells);
	}

	/// <summary>
	/// Popup index to size: heightmap 2^(i+5)+1, splatmap and basemap 2^(i+4), detail 2^(i+5), per
	/// patch 2^(i+3). Example: heightmap index 4 gives 513.
	/// </summary>
	public virtual void set_terrain_resolution_from_list(terrain_class preterrain1) {
		preterrain1.heightmap_resolution = Mathf.Pow(2, preterrain1.heightmap_resolution_list + 5) + 1;
		preterrain1.splatmap_resolution = Mathf.Pow(2, preterrain1.splatmap_resolution_list + 4);
		preterrain1.basemap_resolution = Mathf.Pow(2, preterrain1.basemap_resolution_list + 4);
		preterrain1.detail_resolution = Mathf.Pow(2, preterrain1.detailmap_resolution_list + 5);
		preterrain1.detail_resolution_per_patch = Mathf.Pow(2, preterrain1.detail_resolution_per_patch_list + 3);
	}

	/// <summary>
	/// Example: 4 terrains give floor(2) + 1 = 3, so 9 tiles; 5 terrains give floor(2.236) + 1 = 3,
	/// also 9.
	/// </summary>
	public virtual void calc_terrain_one_more_tile() {
		float tiles = Mathf.Floor(Mathf.Sqrt(terrains.Count)) + 1;
		terrain_one_more_tile = (int)(tiles * tiles);
	}

	public virtual void set_smooth_tool_terrain_popup() {
		smooth_tool_terrain = new string[terrains.Count];
		for (int count = 0; count < terrains.Count; count++) {
			// A record with no Terrain gets a label built from its index.
			if (terrains[count].terrain) smooth_tool_terrain[count] = terrains[count].terrain.name;
			else smooth_tool_terrain[count] = "Terrain" + count;
		}
	}

	/// <summary>
	/// Every record needs a Terrain here, since there is no null check. Builds rect from position
	/// x/z and size, then refreshes resolutions and conversions, and splat data too when
	/// color_output is off.
	/// </summary>
	public virtual void get_terrains_position() {
		for (int count = 0; count < terrains.Count; count++) {
			Vector3 position = terrains[count].terrain.transform.position;
			Vector3 size = terrains[count].terrain.terrainData.size;
			terrains[count].rect = new Rect(position.x, position.z, size.x, size.z);
			get_terrain_settings(terrains[count], color_output ? "(res)(con)" : "(res)(con)(spl)");
		}
	}

	/// <summary>
	/// (res) writes the heightmap, basemap, alphamap and detail resolutions, truncating the floats
	/// to int; (siz) writes the size. Other tags are ignored.
	/// </summary>
	public virtual void set_terrain_settings(terrain_class preterrain1, string command) {
		if (!preterrain1.terrain) return;
		TerrainData terrain_data = preterrain1.terrain.terrainData;
		if (command.IndexOf("(res)") != -1) {
			terrain_data.heightmapResolution = (int)preterrain1.heightmap_resolution;
			terrain_data.baseMapResolution = (int)preterrain1.basemap_resolution;
			terrain_data.alphamapResolution = (int)preterrain1.splatmap_resolution;
			terrain_data.SetDetailResolution((int)preterrain1.detail_resolution, (int)preterrain1.detail_resolution_per_patch);
		}
		if (command.IndexOf("(siz)") != -1) terrain_data.size = preterrain1.size;
	}

	/// <summary>
	/// Both (siz) and (fir) copy the size. (fir) also makes area_max cover the whole terrain and
	/// sets the component-wide resolution field to the x size, which relies on the size being read
	/// just before.
	/// </summary>
	public virtual void get_terrain_settings(terrain_class preterrain1, string command) {
		if (!preterrain1.terrain) return;
		TerrainData terrain_data = preterrain1.terrain.terrainData;
		bool all = command.IndexOf("(all)") != -1;
		if (all || command.IndexOf("(siz)") != -1 || command.IndexOf("(fir)") != -1) preterrain1.size = terrain_data.size;
		if (command.IndexOf("(fir)") != -1) {
			preterrain1.prearea.area_max = new Rect(0, 0, preterrain1.size.x, preterrain1.size.z);
			resolution = preterrain1.size.x;
		}
		if (all || command.IndexOf("(res)") != -1) {
			preterrain1.heightmap_resolution = terrain_data.heightmapResolution;
			preterrain1.splatmap_resolution = terrain_data.alphamapResolution;
			preterrain1.basemap_resolution = terrain_data.baseMapResolution;
			preterrain1.detail_resolution = terrain_data.detailResolution;
			preterrain1.detail_resolution_per_patch = terrain_data.detailResolutionPerPatch;
			// Inverse of set_terrain_resolution_from_list: 513 gives log2(512) = 9, minus 5 = 4.
			preterrain1.heightmap_resolution_list = (int)Math.Round(Math.Log(terrain_data.heightmapResolution - 1, 2)) - 5;
			preterrain1.splatmap_resolution_list = (int)Math.Round(Math.Log(terrain_data.alphamapResolution, 2)) - 4;
			preterrain1.basemap_resolution_list = (int)Math.Round(Math.Log(terrain_data.baseMapResolution, 2)) - 4;
			preterrain1.detailmap_resolution_list = (int)Math.Round(Math.Log(terrain_data.detailResolution, 2)) - 5;
			preterrain1.detail_resolution_per_patch_list = (int)Math.Round(Math.Log(terrain_data.detailResolutionPerPatch, 2)) - 3;
		}
		if (all || command.IndexOf("(con)") != -1) {
			Vector3 size = terrain_data.size;
			// Uses TerrainData's size rather than the record's. Example: 1000 / (513 - 1) ≈ 1.953
			// units per heightmap cell.
			preterrain1.heightmap_conversion = new Vector2(size.x / (terrain_data.heightmapResolution - 1), size.z / (terrain_data.heightmapResolution - 1));
			preterrain1.splatmap_conversion = new Vector2(size.x / (terrain_data.alphamapResolution - 1), size.z / (terrain_data.alphamapResolution - 1));
			preterrain1.detailmap_conversion = new Vector2(size.x / (terrain_data.detailResolution - 1), size.z / (terrain_data.detailResolution - 1));
		}
		if (all || command.IndexOf("(spl)") != -1) {
			get_terrain_splat_textures(preterrain1);
			preterrain1.splat_alpha = terrain_data.alphamapTextures;
			preterrain1.splat_length = terrain_data.splatPrototypes.Length;
		}
		if (all || command.IndexOf("(tre)") != -1) get_terrain_trees(preterrain1);
	}

	/// <summary>
	/// The local resolution hides the field of the same name. Results go to a separate array, so
	/// already-smoothed values never feed later cells.
	/// </summary>
	public virtual void smooth_terrain(terrain_class preterrain1, float strength) {
		int resolution = preterrain1.terrain.terrainData.heightmapResolution;
		float[,] heights = preterrain1.terrain.terrainData.GetHeights(0, 0, resolution, resolution);
		float[,] heights_smooth = new float[resolution, resolution];
		for (int y = 0; y < resolution; y++) {
			for (int x = 0; x < resolution; x++) {
				float sum = 0;
				int count = 0;
				for (int y1 = Mathf.Max(y - 1, 0); y1 <= Mathf.Min(y + 1, resolution - 1); y1++) {
					for (int x1 = Mathf.Max(x - 1, 0); x1 <= Mathf.Min(x + 1, resolution - 1); x1++) {
						sum += heights[y1, x1];
						count++;
					}
				}
				// Blends from the original (strength 0) to the average of the cell and its
				// neighbours (strength 1); edge cells average 6 samples and corners 4. Example: a
				// centre of 1 among eight zeros at strength 0.5 gives 1 + (1/9 - 1) * 0.5 ≈ 0.556.
				heights_smooth[y, x] = heights[y, x] + (sum / count - heights[y, x]) * strength;
			}
		}
		preterrain1.terrain.terrainData.SetHeights(0, 0, heights_smooth);
	}

	public virtual void set_terrain_parameters(terrain_class preterrain1) {
		preterrain1.name = preterrain1.terrain.name;
	}

	/// <summary>
	/// Works on the list of the component passed in, which need not be this one.
	/// </summary>
	public virtual void reset_terrains_tiles(terraincomposer_save script) {
		for (int count = 0; count < script.terrains.Count; count++) {
			script.terrains[count].tile_x = 0;
			script.terrains[count].tile_z = 0;
			script.terrains[count].tiles = new Vector2(1, 1);
		}
	}

	/// <summary>
	/// Sets trees_synchronous to true only when the lengths match and every prefab and bendFactor
	/// matches by position. A missing Terrain or TerrainData leaves the flag as it was.
	/// </summary>
	public virtual void check_synchronous_terrain_trees(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		if (!preterrain1.terrain.terrainData) return;
		TreePrototype[] trees = preterrain1.terrain.terrainData.treePrototypes;
		bool synchronous = true;
		if (preterrain1.treePrototypes.Count != trees.Length) {
			synchronous = false;
		}
		else {
			for (int count = 0; count < trees.Length; count++) {
				if (preterrain1.treePrototypes[count].prefab != trees[count].prefab || preterrain1.treePrototypes[count].bendFactor != trees[count].bendFactor) {
					synchronous = false;
					break;
				}
			}
		}
		preterrain1.trees_synchronous = synchronous;
	}

	/// <summary>
	/// Overwrites records in place, appending when the terrain has more prototypes and trimming the
	/// surplus from the end, so kept records retain fields such as foldout. Example: 5 records and
	/// 3 prototypes leave 3 overwritten and 2 removed.
	/// </summary>
	public virtual void get_terrain_trees(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		TreePrototype[] trees = preterrain1.terrain.terrainData.treePrototypes;
		for (int count = 0; count < trees.Length; count++) {
			if (preterrain1.treePrototypes.Count - 1 < count) preterrain1.treePrototypes.Add(new treePrototype_class());
			preterrain1.treePrototypes[count].prefab = trees[count].prefab;
			preterrain1.treePrototypes[count].bendFactor = trees[count].bendFactor;
		}
		int surplus = preterrain1.treePrototypes.Count - trees.Length;
		for (int count = 0; count < surplus; count++) preterrain1.treePrototypes.RemoveAt(preterrain1.treePrototypes.Count - 1);
	}

	/// <summary>
	/// Builds a new array from the records and assigns it whole, carrying over only prefab and
	/// bendFactor.
	/// </summary>
	public virtual void set_terrain_trees(terrain_class preterrain1) {
		if (!preterrain1.terrain) return;
		List<TreePrototype> trees = new List<TreePrototype>();
		for (int count = 0; count < preterrain1.treePrototypes.Count; count++) {
			trees.Add(new TreePrototype());
			trees[count].prefab = preterrain1.treePrototypes[count].prefab;
			trees[count].bendFactor = preterrain1.treePrototypes[count].bendFactor;
		}
		preterrain1.terrain.terrainData.treePrototypes = trees.ToArray();
	}

	/// <summary>
	/// The source record must have a Terrain. Its detail prototype array goes to every terrain that
	/// has one, the source included.
	/// </summary>
	public virtual void set_all_terrain_details(terrain_class preterrain1) {
		DetailPrototype[] details = preterrain1.terrain.terrainData.detailPrototypes;
		for (int count = 0; count < terrains.Count; count++) {
			if (!terrains[count].terrain) continue;

			// Each record's detailPrototypes list is resized to the array length by adding blank
			// entries or removing from the end.
			terrains[count].terrain.terrainData.detailPrototypes = details;
			while (terrains[count].detailPrototypes.Count < details.Length) terrains[count].detailPrototypes.Add(new detailPrototype_class());
			while (terrains[count].detailPrototypes.Count > details.Length) terrains[count].detailPrototypes.RemoveAt(terrains[count].detailPrototypes.Count - 1);
			terrains[count].color_terrain = new Color(0.5f, 1f, 0.5f);
		}
	}
}
