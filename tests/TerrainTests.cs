/*
 * Tests for managing the terrain list and the settings the component copies onto each terrain.
 * They cover creating, finding, resizing and erasing entries, laying terrains out as tiles with
 * neighbour links, copying sizes, resolutions, areas and splat, colour, tree and detail
 * prototypes, moving the colormap in and out of splat slot 0, and the reset methods. Most tests
 * build through Scene.create and check both the terrain_class entries and their TerrainData.
 * terrain_text reads "Terrain(1)" for a single entry and "Terrains(n)" for more.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TerrainTests
{
	static TerrainData data(terraincomposer_save s, int i) => s.terrains[i].terrain.terrainData;

	[Fact]
	public void create_terrain_makes_named_terrains_like_the_first_entry() {
		// 3 terrains with 2 splat textures. Every copy should carry the first entry's resolutions
		// (33, 32, 32), its 1000 m size and the same texture instances.
		var s = Scene.create(3, 2);
		Assert.Equal(new[] { "Terrain1", "Terrain2", "Terrain3" }, s.terrains.Select(t => t.terrain.name));
		Assert.Equal("Terrains(3)", s.terrain_text);
		for (int i = 0; i < 3; i++) {
			Assert.Equal(new[] { 33, 32, 32 }, new[] { data(s, i).heightmapResolution, data(s, i).alphamapResolution, data(s, i).detailResolution });
			Assert.Equal(1000, data(s, i).size.x);
			Assert.Same(s.terrains[0].splatPrototypes[1].texture, data(s, i).splatPrototypes[1].texture);
		}
	}

	[Fact]
	public void set_auto_terrain_orders_scene_terrains_by_number_and_keeps_equal_numbers() {
		// All terrains already in the scene are destroyed first, so only the four made here can be
		// found.
		foreach (Terrain t in Object.FindObjectsOfType<Terrain>()) Object.DestroyImmediate(t.gameObject);
		foreach (string name in new[] { "Terrain3", "Terrain1", "Plain", "Terrain1" }) Terrain.CreateTerrainGameObject(new TerrainData()).name = name;
		var s = new GameObject("TerrainComposer").AddComponent<terraincomposer_save>();
		s.set_auto_terrain();
		// The test expects "Plain" to be left out, the two Terrain1 objects to be kept as separate
		// entries, and sorting by number.
		Assert.Equal(new[] { "Terrain1", "Terrain1", "Terrain3" }, s.terrains.Select(t => t.terrain.name));
		Assert.NotSame(s.terrains[0].terrain, s.terrains[1].terrain);
		Assert.Equal("Terrains(3)", s.terrain_text);
	}

	[Fact]
	public void set_terrain_length_and_clear_terrains_keep_the_list_and_text() {
		var s = Scene.create();
		// A new entry takes the first entry's heightmap resolution of 33.
		s.set_terrain_length(2);
		Assert.Equal(33, s.terrains[1].heightmap_resolution);
		Assert.Equal("Terrains(2)", s.terrain_text);
		s.set_terrain_length(3);
		s.set_terrain_length(2);
		Assert.Equal(2, s.terrains.Count);
		// Clearing leaves one entry with no terrain, which switches the text to the singular form.
		s.clear_terrains();
		Assert.Single(s.terrains);
		Assert.Null(s.terrains[0].terrain);
		Assert.Equal("Terrain(1)", s.terrain_text);
	}

	[Theory]
	[InlineData(3, 1, new[] { "Terrain1", "Terrain3" })]
	[InlineData(1, 0, new string[] { null })]
	public void erase_terrain_removes_the_entry_and_keeps_one(int count, int number, string[] left) {
		var s = Scene.create(count);
		// The terrains are tiled first, so the test can check that the tile count falls back to 1
		// by 1 when a single entry is left.
		s.fit_terrain_tiles(s.terrains[0], true);
		s.erase_terrain(number);
		// Erasing the only terrain still leaves one entry, with no terrain in it.
		Assert.Equal(left, s.terrains.Select(t => t.terrain ? t.terrain.name : null));
		Assert.Equal("Terrain" + (left.Length > 1 ? "s" : "") + "(" + left.Length + ")", s.terrain_text);
		if (left.Length == 1) Assert.Equal(new Vector2(1, 1), s.terrains[0].tiles);
	}

	[Fact]
	public void terrains_check_double_clears_a_terrain_entered_twice() {
		var s = Scene.create(2);
		Assert.True(s.check_terrains_assigned());
		s.terrains[1].terrain = s.terrains[0].terrain;
		// The second entry pointing at the same Terrain is cleared, and the first keeps it. After
		// that, check_terrains_assigned fails because an entry is empty.
		Assert.True(s.terrains_check_double(s.terrains[1]));
		Assert.Null(s.terrains[1].terrain);
		Assert.NotNull(s.terrains[0].terrain);
		Assert.False(s.check_terrains_assigned());
	}

	[Theory]
	[InlineData(4)]
	[InlineData(9)]
	public void fit_terrain_tiles_lays_out_a_square_and_links_neighbours(int count) {
		var s = Scene.create(count);
		Assert.Equal(1, s.fit_terrain_tiles(s.terrains[0], true));
		float tiles = Mathf.Sqrt(count);
		foreach (terrain_class t in s.terrains) {
			Assert.Equal(new Vector2(tiles, tiles), t.tiles);
			// For 4 terrains, tiles is 2: index 0 sits at tile_x 0, tile_z 1, index 1 at 0/0, and
			// index 2 at 1/1.
			Assert.Equal(t.index, (int)(t.tile_x * tiles + tiles - 1 - t.tile_z));
			// The layout is centred on the origin, so on a 2 by 2 grid tile 0 starts at -1000.
			Assert.Equal(new Vector3((t.tile_x - tiles / 2) * 1000, 0, (t.tile_z - tiles / 2) * 1000), t.terrain.transform.position);
			TerrainNeighbors n = t.terrain.GetComponent<TerrainNeighbors>();
			Assert.Equal(neighbour(s, t.tile_x - 1, t.tile_z), n.left);
			Assert.Equal(neighbour(s, t.tile_x + 1, t.tile_z), n.right);
			Assert.Equal(neighbour(s, t.tile_x, t.tile_z + 1), n.top);
			Assert.Equal(neighbour(s, t.tile_x, t.tile_z - 1), n.bottom);
		}
	}

	/// <summary>
	/// Returns null where no tile exists, which is what an edge terrain's neighbour field should
	/// hold.
	/// </summary>
	static Terrain neighbour(terraincomposer_save s, float x, float z) => s.terrains.FirstOrDefault(t => t.tile_x == x && t.tile_z == z)?.terrain;

	[Theory]
	[InlineData(3, false, -3)]
	[InlineData(4, true, -2)]
	[InlineData(1, false, 1)]
	public void fit_terrain_tiles_refuses_what_is_no_square_of_terrains(int count, bool no_data, int result) {
		var s = Scene.create(count);
		// Made-up tile and position values show whether a refusal leaves them alone.
		s.terrains[0].tile_x = 5;
		s.terrains[0].terrain.transform.position = new Vector3(7, 0, 7);
		if (no_data) s.terrains[count - 1].terrain.terrainData = null;
		Assert.Equal(result, s.fit_terrain_tiles(s.terrains[0], true));
		// 3 terrains are not a square and give -3, with tile_x reset to 0. A terrain without data
		// gives -2 and leaves tile_x and the position unchanged. A single terrain is placed at
		// -500 on x and z, half its size from the origin.
		Assert.Equal(result == -3 ? 0 : 5, s.terrains[0].tile_x);
		Assert.Equal(result == 1 ? new Vector3(-500, 0, -500) : new Vector3(7, 0, 7), s.terrains[0].terrain.transform.position);
		Assert.Null(s.terrains[0].terrain.GetComponent<TerrainNeighbors>());
	}

	[Fact]
	public void set_neighbor_and_set_detail_script_add_and_remove_components() {
		var s = Scene.create(4);
		s.fit_terrain_tiles(s.terrains[0], true);
		// The -1 argument removes the neighbour components that fitting added, and the detail
		// script follows the same 1 to add, -1 to remove pattern.
		s.set_neighbor(-1);
		s.set_detail_script(1);
		Assert.All(s.terrains, t => Assert.Null(t.terrain.GetComponent<TerrainNeighbors>()));
		Assert.All(s.terrains, t => Assert.NotNull(t.terrain.GetComponent<TerrainDetail>()));
		s.set_detail_script(-1);
		Assert.All(s.terrains, t => Assert.Null(t.terrain.GetComponent<TerrainDetail>()));
	}

	[Fact]
	public void set_all_terrain_settings_copies_size_and_resolutions_to_every_terrain_data() {
		var s = Scene.create(2);
		terrain_class t0 = s.terrains[0];
		t0.size = new Vector3(200, 100, 300);
		t0.heightmap_resolution = 65;
		t0.splatmap_resolution = t0.detail_resolution = 64;
		// The flag string selects size and resolutions, and both the TerrainData and the entries
		// must take them.
		s.set_all_terrain_settings(t0, "(siz)(res)");
		for (int i = 0; i < 2; i++) {
			Assert.Equal(new Vector3(200, 100, 300), data(s, i).size);
			Assert.Equal(new[] { 65, 64, 64 }, new[] { data(s, i).heightmapResolution, data(s, i).alphamapResolution, data(s, i).detailResolution });
			Assert.Equal(65, s.terrains[i].heightmap_resolution);
		}
	}

	[Fact]
	public void set_all_terrain_area_copies_the_area() {
		var s = Scene.create(2);
		s.terrains[0].prearea.area = new Rect(1, 2, 3, 4);
		s.terrains[0].prearea.resolution_mode = resolution_mode_enum.Splatmap;
		s.set_all_terrain_area(s.terrains[0]);
		Assert.Equal(new Rect(1, 2, 3, 4), s.terrains[1].prearea.area);
		// The text form of the resolution mode follows the copied mode.
		Assert.Equal("Splatmap", s.terrains[1].prearea.resolution_mode_text);
	}

	[Theory]
	[InlineData("size"), InlineData("resolution"), InlineData("splat"), InlineData("color")]
	public void check_synchronous_flags_a_terrain_that_differs_from_its_data(string what) {
		var s = Scene.create(1, 2);
		terrain_class t = s.terrains[0];
		// Pass 0 changes nothing and must report in step; pass 1 changes one value and must report
		// out of step.
		for (int differ = 0; differ < 2; differ++) {
			if (what == "size") { t.size.y += differ; s.check_synchronous_terrain_size(t); Assert.Equal(differ == 0, t.size_synchronous); }
			if (what == "resolution") { t.detail_resolution *= 1 + differ; s.check_synchronous_terrain_resolutions(t); Assert.Equal(differ == 0, t.resolutions_synchronous); }
			if (what == "splat") { t.splatPrototypes[1].tileOffset.x += differ; s.check_synchronous_terrains_splat_textures(); Assert.Equal(differ == 0, t.splat_synchronous); }
			if (what == "color") {
				// The settings' colour prototypes are cut to two and applied first, so the matched
				// state holds before texture 1 is replaced in pass 1.
				if (differ == 0) { s.settings.color_splatPrototypes = s.settings.color_splatPrototypes.Take(2).ToArray(); s.set_all_terrain_color_textures(true); }
				else s.settings.color_splatPrototypes[1].texture = new Texture2D(1, 1);
				s.check_synchronous_terrains_color_textures();
				Assert.Equal(differ == 0, t.splat_synchronous);
			}
		}
	}

	[Fact]
	public void splat_textures_are_set_read_back_copied_and_swapped() {
		var s = Scene.create(2, 2);
		Texture2D extra = new Texture2D(2, 2);
		s.terrains[0].splatPrototypes.Add(new splatPrototype_class { texture = extra, tileSize = new Vector2(3, 4), tileOffset = new Vector2(1, 2) });
		// Using the first terrain as its own source writes only its own data: 3 prototypes there,
		// 2 on terrain 1.
		s.set_terrain_splat_textures(s.terrains[0], s.terrains[0]);
		Assert.Equal(3, data(s, 0).splatPrototypes.Length);
		Assert.Equal(2, data(s, 1).splatPrototypes.Length);
		s.set_all_terrain_splat_textures(s.terrains[0], true, true);
		Assert.Same(extra, data(s, 1).splatPrototypes[2].texture);
		Assert.Equal(new Vector2(3, 4), s.terrains[1].splatPrototypes[2].tileSize);
		terrain_class copy = new terrain_class();
		s.copy_terrain_splats(s.terrains[0], copy);
		Assert.Equal(3, copy.splatPrototypes.Count);
		Assert.Equal(new Vector2(3, 4), copy.splatPrototypes[2].tileSize);
		// The swap changes only the entry's list, so reading back from the TerrainData next brings
		// the original slot 0 texture back.
		s.swap_terrain_splat(s.terrains[0], 0, 2);
		Assert.Same(extra, s.terrains[0].splatPrototypes[0].texture);
		s.get_terrain_splat_textures(s.terrains[0]);
		Assert.NotSame(extra, s.terrains[0].splatPrototypes[0].texture);
	}

	[Fact]
	public void color_textures_come_from_the_settings() {
		var s = Scene.create(2, 1);
		Texture2D red = new Texture2D(1, 1);
		s.settings.color_splatPrototypes[0].texture = red;
		s.set_all_terrain_color_textures(true);
		// A terrain with one splat texture ends up with 3 prototypes, and slot 0 holds the texture
		// from the settings.
		Assert.Equal(3, data(s, 1).splatPrototypes.Length);
		Assert.Same(red, data(s, 1).splatPrototypes[0].texture);
	}

	[Theory]
	[InlineData(true, new[] { 0, 1 }, new[] { 1, 2 }, new[] { true, true })]
	[InlineData(false, new[] { 0, 1, 2 }, new[] { 0, 0, 1 }, new[] { false, true, true })]
	public void set_colormap_shifts_the_splat_indexes_of_every_splat_layer(bool active, int[] splats, int[] shifted, bool[] on) {
		var s = Scene.create(1, 3);
		s.prelayer.layer[0].output = layer_output_enum.splat;
		splat_output_class output = s.prelayer.layer[0].splat_output;
		foreach (int splat in splats) { output.splat.Add(splat); output.splat_value.add_value(splat, 50); }
		// Switching the colormap on shifts every splat index up by one (0, 1 to 1, 2). Switching
		// it off shifts down: an index already at 0 stays 0 and its value is switched off.
		s.set_colormap(active);
		Assert.Equal(shifted, output.splat);
		Assert.Equal(on, output.splat_value.active);
	}

	[Fact]
	public void set_colormap_puts_the_colormap_in_slot_0_and_takes_it_out() {
		var s = Scene.create(2, 2);
		Texture2D splat0 = s.terrains[0].splatPrototypes[0].texture, colormap = new Texture2D(8, 8);
		foreach (terrain_class t in s.terrains) t.colormap.texture = colormap;
		s.settings.colormap = true;
		s.set_colormap(true);
		Assert.Same(colormap, data(s, 1).splatPrototypes[0].texture);
		Assert.Same(splat0, data(s, 1).splatPrototypes[1].texture);
		// The colormap's tile size equals the 1000 m terrain, so it covers the whole terrain once.
		Assert.Equal(new Vector2(1000, 1000), data(s, 1).splatPrototypes[0].tileSize);
		s.settings.colormap = false;
		s.set_colormap(false);
		Assert.Equal(2, data(s, 1).splatPrototypes.Length);
		Assert.Same(splat0, data(s, 1).splatPrototypes[0].texture);
		// Taking the colormap out restores 2 prototypes, but the entry still holds the colormap
		// texture.
		Assert.Same(colormap, s.terrains[1].colormap.texture);
	}

	[Fact]
	public void triplanar_gives_every_terrain_a_script_with_the_splat_maps() {
		var s = Scene.create(2, 2);
		Texture2D bump = new Texture2D(2, 2);
		splatPrototype_class splat = s.terrains[0].splatPrototypes[1];
		splat.normal_texture = bump;
		splat.tileSize = new Vector2(20, 20);
		s.settings.triplanar = true;
		s.set_all_terrain_splat_textures(s.terrains[0], true, true);
		foreach (terrain_class t in s.terrains) {
			TriPlanarTerrainScript script = t.terrain.GetComponent<TriPlanarTerrainScript>();
			Assert.Same(bump, script.bumpTextures[1]);
			// tilesPerMeter is expected to take the tile size of 20, and the prototype gets
			// strength 1.
			Assert.Equal(20, script.tilesPerMeter[1]);
			Assert.Same(bump, t.splatPrototypes[1].normal_texture);
			Assert.Equal(1, t.splatPrototypes[1].strength);
		}
	}

	[Fact]
	public void trees_and_details_of_the_first_terrain_go_to_all() {
		var s = Scene.create(2);
		GameObject tree = new GameObject("tree");
		s.terrains[0].treePrototypes.Add(new treePrototype_class { prefab = tree, bendFactor = 0.3f });
		s.terrains[0].treePrototypes.Add(new treePrototype_class { prefab = tree, bendFactor = 0.7f });
		s.set_all_terrain_trees(s.terrains[0]);
		Assert.Equal(0.7f, data(s, 1).treePrototypes[1].bendFactor);
		Assert.True(s.terrains[1].trees_synchronous);
		// Prototype 1's bend factor of 0.7 is copied onto the other prototypes of terrain 0.
		s.set_all_trees_settings_terrain(s.terrains[0], 1);
		Assert.Equal(0.7f, s.terrains[0].treePrototypes[0].bendFactor);
		s.terrains[0].treePrototypes.Add(new treePrototype_class { bendFactor = 0.9f });
		s.set_all_trees_settings_terrains(s.terrains[0], 2);
		Assert.Equal(0.9f, s.terrains[1].treePrototypes[1].bendFactor);
		// The test expects the new prototype's 0.9 in terrain 1's slot 1, and terrain 1 is then
		// flagged as not synchronous.
		Assert.False(s.terrains[1].trees_synchronous);
		data(s, 0).detailPrototypes = new[] { new DetailPrototype { bendFactor = 0.4f }, new DetailPrototype() };
		// Detail prototypes go to the other terrain's data and to its entry list.
		s.set_all_terrain_details(s.terrains[0]);
		Assert.Equal(0.4f, data(s, 1).detailPrototypes[0].bendFactor);
		Assert.Equal(2, s.terrains[1].detailPrototypes.Count);
	}

	[Theory]
	[InlineData(0, false), InlineData(0, true), InlineData(1, false), InlineData(1, true)]
	[InlineData(2, false), InlineData(2, true), InlineData(3, false), InlineData(3, true)]
	public void resets_clear_what_they_name_and_nothing_else(int reset, bool all) {
		var s = Scene.create(2, 2);
		filter_class filter1 = Scene.first_filter(s);
		filter1.type = condition_type_enum.Always;
		filter1.curve_position = 0.5f;
		s.heightmap_output = true;
		// With the Always filter at 0.5, each height becomes 300, half of the terrain height 600.
		Assert.Equal(1, Scene.generate(s));
		for (int i = 0; i < 2; i++) {
			float[,,] alpha = new float[32, 32, 2];
			alpha[5, 5, 1] = 1;
			data(s, i).SetAlphamaps(0, 0, alpha);
			data(s, i).treeInstances = new TreeInstance[3];
			data(s, i).detailPrototypes = new[] { new DetailPrototype() };
			// Each terrain gets one splat weight of 1 at [5, 5] on layer 1, 3 tree instances and a
			// detail value of 4, so each reset can be checked against the data it should leave
			// alone.
			data(s, i).SetDetailLayer(0, 0, 0, new int[,] { { 4 } });
		}
		if (reset == 0) s.terrain_reset_heightmap(s.terrains[0], all);
		if (reset == 1) { if (all) s.terrain_all_reset_splat(); else s.terrain_reset_splat(s.terrains[0]); }
		if (reset == 2) s.terrain_reset_trees(s.terrains[0], all);
		if (reset == 3) s.terrain_reset_grass(s.terrains[0], all);
		for (int i = 0; i < 2; i++) {
			TerrainData d = data(s, i);
			// Without `all`, only terrain 0 is cleared. A splat reset puts full weight on layer 0
			// and clears layer 1.
			bool cleared = i == 0 || all;
			Assert.Equal(reset == 0 && cleared ? 0 : 300, d.GetHeight(3, 4), 2);
			Assert.Equal(reset == 1 && cleared ? 0 : 1, d.GetAlphamaps(5, 5, 1, 1)[0, 0, 1]);
			Assert.Equal(reset == 1 && cleared ? 1 : 0, d.GetAlphamaps(5, 5, 1, 1)[0, 0, 0]);
			Assert.Equal(reset == 2 && cleared ? 0 : 3, d.treeInstanceCount);
			Assert.Equal(reset == 3 && cleared ? 0 : 4, d.GetDetailLayer(0, 0, 1, 1, 0)[0, 0]);
		}
	}

	[Theory]
	[InlineData(false), InlineData(true)]
	public void resets_pass_an_unassigned_terrain(bool all) {
		var s = Scene.create(2);
		data(s, 1).SetHeights(0, 0, new float[,] { { 0.5f } });
		data(s, 1).detailPrototypes = new[] { new DetailPrototype() };
		data(s, 1).SetDetailLayer(0, 0, 0, new int[,] { { 4 } });
		// With terrain 0 unassigned, the resets must still reach terrain 1 when `all` is set, and
		// leave it alone otherwise.
		s.terrains[0].terrain = null;
		s.terrain_reset_heightmap(s.terrains[0], all);
		s.terrain_reset_grass(s.terrains[0], all);
		Assert.Equal(all ? 0 : 300, data(s, 1).GetHeight(0, 0), 2);
		Assert.Equal(all ? 0 : 4, data(s, 1).GetDetailLayer(0, 0, 1, 1, 0)[0, 0]);
	}
}
