/*
 * Tests for tree, grass and object placement. Each test builds a small scene with Scene.create,
 * adds a layer with the `layer` helper, fills the layer's output with entries, runs Scene.generate
 * and then reads the result back from the TerrainData or from the scene hierarchy. The helpers
 * must be called in order: `layer` gives the layer its output and a first filter, and only after
 * that do `add_tree` or `add_object` append entries. The asserts check counts, value ranges,
 * names, spacing and the per-entry `placed` counters against what actually landed on the terrain.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlacementTests
{
	// layer `index` of the prelayer (added when missing) with the output and a first filter of `type`
	static layer_class layer(terraincomposer_save script, layer_output_enum output, condition_type_enum type, prelayer_class prelayer = null, int index = 0) {
		prelayer ??= script.prelayer;
		// Only one layer is appended per call, so `index` may be at most the current layer count;
		// a larger index makes the indexer on the next line throw.
		if (prelayer.layer.Count <= index) prelayer.layer.Add(new layer_class());
		layer_class layer1 = prelayer.layer[index];
		// A filter is added only when the layer has none, so calling the helper again on the same
		// layer reuses that first filter and only changes its type and the layer output.
		if (layer1.prefilter.filter_index.Count == 0) script.add_filter(0, layer1.prefilter);
		layer1.output = output;
		// `filter_index` holds positions into the component's shared `filter` list, so the filter
		// is reached through the script and not through the layer.
		script.filter[layer1.prefilter.filter_index[0]].type = type;
		return layer1;
	}

	/// <summary>
	/// Each prototype gets its own new GameObject as prefab, named tree0, tree1 and so on, and the
	/// first terrain's prototypes go through set_all_terrain_trees before tree output is switched
	/// on.
	/// </summary>
	static terraincomposer_save tree_scene(int prototypes) {
		terraincomposer_save script = Scene.create();
		terrain_class terrain1 = script.terrains[0];
		for (int i = 0; i < prototypes; i++) {
			terrain1.treePrototypes.Add(new treePrototype_class());
			terrain1.treePrototypes[i].prefab = new GameObject("tree" + i);
		}
		script.set_all_terrain_trees(terrain1);
		script.tree_output = true;
		return script;
	}

	static tree_class add_tree(terraincomposer_save script, layer_class layer1, int prototype) {
		tree_class tree1 = new tree_class { prototypeindex = prototype };
		layer1.tree_output.tree.Add(tree1);
		// The value slot is registered at the new entry's list position, which keeps `tree` and
		// `tree_value` index-aligned.
		layer1.tree_output.tree_value.add_value(layer1.tree_output.tree.Count - 1, 50);
		return tree1;
	}

	static object_class add_object(terraincomposer_save script, layer_class layer1, string name) {
		// add_object is asked to insert at the current count, so the new entry is the last one,
		// and Last() picks it up.
		script.add_object(layer1.object_output, layer1.object_output.@object.Count);
		object_class object1 = layer1.object_output.@object.Last();
		object1.object1 = new GameObject(name);
		// Each entry gets its own parent named after the object plus "s"; the placed copies are
		// collected under it and `copies` reads them back from there.
		object1.parent = new GameObject(name + "s").transform;
		script.object_output = true;
		return object1;
	}

	/// <summary>
	/// GetComponentsInChildren returns the parent's own Transform and every descendant at any
	/// depth, so the parent is filtered out and copies nested under groups still count.
	/// </summary>
	static List<Transform> copies(Transform parent) => parent.GetComponentsInChildren<Transform>().Where(t => t != parent).ToList();

	[Fact]
	public void tree_layer_places_both_prototypes_within_their_ranges() {
		terraincomposer_save script = tree_scene(2);
		layer_class layer1 = layer(script, layer_output_enum.tree, condition_type_enum.Random);
		for (int i = 0; i < 2; i++) {
			tree_class tree1 = add_tree(script, layer1, i);
			// Prototype i gets height 1+i to 2+i and width 0.5 to 1 before the layer scale; with
			// scale 2, prototype 1 should land between 4 and 6 in height and between 1 and 2 in
			// width.
			tree1.height_start = 1 + i; tree1.height_end = 2 + i; tree1.width_start = 0.5f; tree1.width_end = 1;
			script.add_filter(0, tree1.prefilter);
			script.filter[tree1.prefilter.filter_index[0]].type = condition_type_enum.Random;
			// The green channel of the colour range is fixed at i, which lets the assert below
			// tell which entry coloured a tree.
			tree1.precolor_range.color_range.Add(new color_range_class { color_start = new Color(0, i, 0), color_end = new Color(1, i, 0) });
			tree1.precolor_range.color_range_value.add_value(0, 50);
		}
		layer1.tree_output.scale = 2;
		// generate returns generate_begin's result, and 1 means the run started and was driven to
		// the end.
		Assert.Equal(1, Scene.generate(script));
		TreeInstance[] trees = script.terrains[0].terrain.terrainData.treeInstances;
		Assert.Equal(layer1.tree_output.placed, trees.Length);
		for (int i = 0; i < 2; i++) {
			TreeInstance[] mine = trees.Where(t => t.prototypeIndex == i).ToArray();
			Assert.Equal(layer1.tree_output.tree[i].placed, mine.Length);
			// Under a Random layer filter each prototype is expected to get more than 300 trees,
			// so the range checks below run over a real sample.
			Assert.True(mine.Length > 300);
			Assert.All(mine, t => {
				// Tree positions are normalised to the terrain, from 0 to 1 on x and z.
				Assert.InRange(t.position.x, 0, 1); Assert.InRange(t.position.z, 0, 1);
				Assert.InRange(t.heightScale, 2 + 2 * i, 4 + 2 * i); Assert.InRange(t.widthScale, 1, 2);
				Assert.Equal(i, t.color.g); Assert.InRange(t.color.r, 0, 1);
			});
			// A spread above 1.5 inside a possible range of 2 shows the heights are drawn across
			// the range and not stuck at one value.
			Assert.True(mine.Max(t => t.heightScale) - mine.Min(t => t.heightScale) > 1.5f);
		}
		// After the reset, every entry's `placed` counter must be back to 0.
		script.tree_placed_reset();
		Assert.All(layer1.tree_output.tree, t => Assert.Equal(0, t.placed));
	}

	// A0, A1: two entries of one layer, B0: a second layer; all at min distance 100 on one level
	[Theory]
	[InlineData(distance_level_enum.This, false, false)]
	[InlineData(distance_level_enum.Layer, true, false)]
	[InlineData(distance_level_enum.LayerLevel, true, true)]
	[InlineData(distance_level_enum.Global, true, true)]
	public void min_distance_spaces_the_trees_of_its_level(distance_level_enum level, bool spaced_in_layer, bool spaced_across_layers) {
		terraincomposer_save script = tree_scene(3);
		layer_class layer_a = layer(script, layer_output_enum.tree, condition_type_enum.Random);
		// The second layer takes index 1 with an Always filter, so it is added after layer_a and
		// gets a filter of its own.
		layer_class layer_b = layer(script, layer_output_enum.tree, condition_type_enum.Always, null, 1);
		foreach (tree_class tree1 in new[] { add_tree(script, layer_a, 0), add_tree(script, layer_a, 1), add_tree(script, layer_b, 2) }) {
			tree1.distance_level = level;
			// Only x and z are set. On the 1000 m terrain from Scene.create this asks for 100 m
			// between trees.
			tree1.min_distance = new Vector3(100, 0, 100);
		}
		Assert.Equal(1, Scene.generate(script));
		TreeInstance[] trees = script.terrains[0].terrain.terrainData.treeInstances;
		// Positions are normalised, so multiplying by 1000 gives metres. A pair counts as too
		// close only when both the x gap and the z gap are under 99.9, which is a square box and
		// not a circle. The 0.1 margin allows for float rounding, and !Equals keeps an instance
		// from being compared with itself when p1 equals p2.
		bool spaced(int p1, int p2) {
			foreach (TreeInstance t1 in trees.Where(t => t.prototypeIndex == p1)) foreach (TreeInstance t2 in trees.Where(t => t.prototypeIndex == p2)) {
				if (!t1.Equals(t2) && Mathf.Abs(t1.position.x - t2.position.x) * 1000 < 99.9f && Mathf.Abs(t1.position.z - t2.position.z) * 1000 < 99.9f) return false;
			}
			return true;
		}
		Assert.True(trees.Count(t => t.prototypeIndex == 0) > 5 && trees.Count(t => t.prototypeIndex == 1) > 5);
		// Every entry keeps its own trees apart at any level, including This.
		Assert.True(spaced(0, 0) && spaced(2, 2));
		// This keeps only each entry apart from itself, while Layer and above also space the two
		// entries of one layer. LayerLevel and Global go further and space them from layer_b.
		Assert.Equal(spaced_in_layer, spaced(0, 1));
		Assert.Equal(spaced_across_layers, spaced(0, 2) && spaced(1, 2));
	}

	[Fact]
	public void tree_layer_without_entries_places_nothing() {
		terraincomposer_save script = tree_scene(1);
		layer(script, layer_output_enum.tree, condition_type_enum.Always);
		Assert.Equal(1, Scene.generate(script));
		Assert.Empty(script.terrains[0].terrain.terrainData.treeInstances);
	}

	// terrain 1: detail resolution 64 (rows at an inexact step) and one detail prototype more than terrain 0
	[Fact]
	public void grass_layer_fills_detail_layers_where_its_filter_lets_grass_grow() {
		terraincomposer_save script = Scene.create(2);
		TerrainData data0 = script.terrains[0].terrain.terrainData, data1 = script.terrains[1].terrain.terrainData;
		// Terrain 0 gets two detail prototypes and set_all_terrain_details passes them on. Terrain
		// 1 is then given a third, which no grass entry uses.
		data0.detailPrototypes = new DetailPrototype[] { new DetailPrototype(), new DetailPrototype() };
		script.set_all_terrain_details(script.terrains[0]);
		script.terrains[1].detail_resolution = 64;
		script.set_terrain_settings(script.terrains[1], "(res)");
		data1.detailPrototypes = new DetailPrototype[] { new DetailPrototype(), new DetailPrototype(), new DetailPrototype() };
		layer_class layer1 = layer(script, layer_output_enum.grass, condition_type_enum.Image);
		Texture2D image = new Texture2D(32, 32);
		// The left half of the image is black and the right half is white, so the Image filter
		// gives 0 on one side and 1 on the other.
		for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++) image.SetPixel(x, y, x < 16 ? Color.black : Color.white);
		Scene.first_filter(script).preimage.image[0] = image;
		for (int i = 0; i < 2; i++) {
			layer1.grass_output.grass.Add(new grass_class { prototypeindex = i });
			layer1.grass_output.grass_calc.Add(0);
			// Entry i's curve rises from 0 at 0.25 to 1+i at 0.75 and clamps past its end keys.
			// Black (0) maps to 0 and white (1) maps to 1+i; with grass_density 4 that gives 4 and
			// 8.
			layer1.grass_output.curves.Add(new animation_curve_class { curve = AnimationCurve.Linear(0.25f, 0, 0.75f, 1 + i) });
			layer1.grass_output.grass_value.add_value(i, 50);
		}
		script.settings.grass_density = 4;
		script.grass_output = true;
		Assert.Equal(1, Scene.generate(script));
		foreach (TerrainData data in new[] { data0, data1 }) {
			int resolution = data.detailResolution;
			for (int i = 0; i < data.detailPrototypes.Length; i++) {
				int[,] detail = data.GetDetailLayer(0, 0, resolution, resolution, i);
				// Detail layers are indexed [y, x]. On terrain 1, with resolution 64, columns 32
				// to 63 should hold 4 for prototype 0 and 8 for prototype 1, and prototype 2 stays
				// 0 everywhere because no entry targets it.
				for (int y = 0; y < resolution; y++) for (int x = 0; x < resolution; x++) Assert.Equal(x < resolution / 2 || i == 2 ? 0 : 4 * (1 + i), detail[y, x]);
			}
		}
	}

	[Theory]
	[InlineData(true, 20)]
	[InlineData(false, 930)]
	public void object_layer_copies_its_object_onto_the_terrain(bool place_maximum, int count) {
		terraincomposer_save script = Scene.create();
		float[,] heights = new float[33, 33];
		// 33 by 33 matches the heightmap resolution from Scene.create. At 0.5 of the terrain
		// height of 600, the ground sits at 300.
		for (int y = 0; y < 33; y++) for (int x = 0; x < 33; x++) heights[y, x] = 0.5f;
		script.terrains[0].terrain.terrainData.SetHeights(0, 0, heights);
		object_class rock = add_object(script, layer(script, layer_output_enum.@object, condition_type_enum.Always), "rock");
		rock.scale_start = new Vector3(1, 2, 3); rock.scale_end = new Vector3(2, 4, 6);
		rock.position_start = rock.position_end = new Vector3(0, 5, 0);
		// With 90-degree steps on y, every heading is a multiple of 90.
		rock.rotation_end = new Vector3(30, 360, 0); rock.rotation_steps = true; rock.rotation_step = new Vector3(0, 90, 0);
		// place_max only caps the count when place_maximum is set. Without the cap, the Always
		// filter yields the larger count given in the test data.
		rock.place_maximum = place_maximum; rock.place_max = 20;
		Assert.Equal(1, Scene.generate(script));
		List<Transform> placed = copies(rock.parent);
		Assert.Equal(count, placed.Count);
		// The copies are named after the object with a running index, rock_0 to rock_(count-1), in
		// placement order.
		Assert.Equal(Enumerable.Range(0, count).Select(i => "rock_" + i), placed.Select(t => t.name));
		Assert.All(placed, t => {
			// The ground at 300 plus the fixed position offset of 5 gives 305.
			Assert.Equal(305, t.position.y, 3);
			Assert.InRange(t.localScale.x, 1, 2); Assert.InRange(t.localScale.y, 2, 4); Assert.InRange(t.localScale.z, 3, 6);
			// eulerAngles is read back as a float, so it is rounded before the modulo check.
			Assert.Equal(0, Mathf.Round(t.eulerAngles.y) % 90); Assert.InRange(t.eulerAngles.x, 0, 30);
		});
		// All four headings, 0, 90, 180 and 270, must turn up among the copies.
		Assert.Equal(4, placed.Select(t => Mathf.Round(t.eulerAngles.y) % 360).Distinct().Count());
	}

	[Fact]
	public void object_entry_without_object1_is_skipped() {
		terraincomposer_save script = Scene.create();
		layer_class layer1 = layer(script, layer_output_enum.@object, condition_type_enum.Random);
		object_class empty = add_object(script, layer1, "empty");
		// The entry stays in the list but has no object to copy.
		empty.object1 = null;
		object_class rock = add_object(script, layer1, "rock");
		Assert.Equal(1, Scene.generate(script));
		Assert.Empty(copies(empty.parent));
		// The other entry of the same layer still places between 300 and 700 copies, so a null
		// object skips only its own entry.
		Assert.InRange(copies(rock.parent).Count, 300, 700);
		Assert.Equal(0, empty.placed);
	}

	[Theory]
	[InlineData("", "rock")]
	[InlineData("heap", "heap")]
	public void mesh_combine_groups_the_copies_under_combine_parents(string combine_parent_name, string name) {
		terraincomposer_save script = Scene.create();
		object_class rock = add_object(script, layer(script, layer_output_enum.@object, condition_type_enum.Always), "rock");
		rock.place_maximum = true; rock.place_max = 12;
		// With 12 copies and groups of 5 under Combine_Children, there should be three combine
		// parents holding 5, 5 and 2 copies. An empty combine_parent_name falls back to the
		// object's name.
		rock.mesh_combine = 5; rock.combine_parent_name = combine_parent_name;
		script.Combine_Children = new GameObject("Combine_Children");
		Assert.Equal(1, Scene.generate(script));
		Transform[] heaps = Enumerable.Range(0, rock.parent.childCount).Select(i => rock.parent.GetChild(i)).ToArray();
		Assert.Equal(new[] { name, name, name }, heaps.Select(t => t.name));
		Assert.Equal(new[] { 5, 5, 2 }, heaps.Select(t => t.childCount));
		// The last group holds rock_10 and rock_11, so its second child is rock_11.
		Assert.Equal("rock_11", heaps[2].GetChild(1).name);
	}

	[Theory]
	[InlineData(false, 12)]
	[InlineData(true, 3)]
	public void child_level_places_its_objects_around_each_placed_parent(bool place_maximum_total, int count) {
		terraincomposer_save script = Scene.create();
		object_class rock = add_object(script, layer(script, layer_output_enum.@object, condition_type_enum.Always), "rock");
		rock.place_maximum = true; rock.place_max = 4;
		// Prelayer 1 is the child level. Its active area, 8 wide and starting at -2, bounds where
		// pebbles may go around each rock.
		script.prelayers.Add(new prelayer_class(1, 1));
		prelayer_class child = script.prelayers[1];
		child.prearea.active = true;
		child.prearea.area = new Rect(-2, -2, 8, 8);
		object_class pebble = add_object(script, layer(script, layer_output_enum.@object, condition_type_enum.Always, child), "pebble");
		// With no parent of its own, each pebble is expected to hang under the rock it was placed
		// around.
		pebble.parent = null;
		pebble.place_maximum = true; pebble.place_max = 3; pebble.place_maximum_total = place_maximum_total;
		// These two fields link rock copies to prelayer 1, so the child level runs once per placed
		// rock.
		rock.prelayer_created = true; rock.prelayer_index = 1;
		Assert.Equal(1, Scene.generate(script));
		List<Transform> rocks = Enumerable.Range(0, rock.parent.childCount).Select(i => rock.parent.GetChild(i)).ToList();
		Assert.Equal(4, rocks.Count);
		Assert.Equal(count, pebble.placed);
		Assert.Equal(count, rocks.Sum(r => r.childCount));
		Assert.All(rocks, r => {
			// Without place_maximum_total, each of the 4 rocks gets 3 pebbles, making 12. With it,
			// the 3 are a total for the whole run, and all of them go to rock_0.
			Assert.Equal(place_maximum_total ? (r.name == "rock_0" ? 3 : 0) : 3, r.childCount);
			Assert.All(copies(r), p => { Assert.InRange(p.position.x - r.position.x, -4, 4); Assert.InRange(p.position.z - r.position.z, -4, 4); });
		});
	}

	[Fact]
	public void line_placement_fills_the_line_points_of_its_reference() {
		terraincomposer_save script = Scene.create();
		layer_class layer1 = layer(script, layer_output_enum.@object, condition_type_enum.Always);
		add_object(script, layer1, "post");
		layer1.object_output.object_mode = object_mode_enum.LinePlacement;
		image_class preimage = layer1.object_output.line_placement.preimage;
		preimage.image[0] = new Texture2D(32, 32);
		// One pixel step is 1000/31 m, so the 32 pixels from 0 to 31 span the 1000 m terrain.
		preimage.conversion_step = new Vector2(1000 / 31f, 1000 / 31f);
		// The blue channel holds x/255 for pixels 4 to 12 on row 16, and the test expects point x
		// to be filled, so the blue value picks the slot in the 256-long points list.
		for (int x = 4; x <= 12; x++) preimage.image[0].SetPixel(x, 16, new Color(1, 0, x / 255f));
		Assert.Equal(1, Scene.generate(script));
		List<Vector3> points = layer1.object_output.line_placement.line_list[0].points;
		for (int x = 0; x < 256; x++) {
			// Unfilled slots stay at zero. Positions are measured from the terrain's corner at
			// -500: pixel 4 maps to x = -500 + 4 * 1000/31 ≈ -370.97, and row 16 maps to z ≈
			// 16.13.
			if (x < 4 || x > 12) Assert.Equal(Vector3.zero, points[x]);
			else { Assert.Equal(-500 + x * 1000 / 31f, points[x].x, 2); Assert.Equal(-500 + 16 * 1000 / 31f, points[x].z, 2); }
		}
		// Line placement only records points, so no copies appear under the object's parent.
		Assert.Empty(copies(layer1.object_output.@object[0].parent));
	}

	[Theory]
	[InlineData(false, 3)]
	[InlineData(true, 2)]
	public void set_auto_object_makes_an_entry_per_child_name(bool erase_doubles, int children) {
		terraincomposer_save script = Scene.create();
		object_output_class output = new object_output_class { search_object = new GameObject("search"), search_erase_doubles = erase_doubles };
		// The search object gets three children, two of them with the same name.
		foreach (string name in new[] { "fern", "fern", "stone" }) new GameObject(name).transform.parent = output.search_object.transform;
		Assert.True(script.set_auto_object(output));
		// Both settings give one entry per distinct child name. search_erase_doubles also destroys
		// the duplicate child, which leaves 2 children instead of 3.
		Assert.Equal(new[] { "fern", "stone" }, output.@object.Select(o => o.object1.name));
		Assert.Equal(children, output.search_object.transform.childCount);
		output.search_object = null;
		// Without a search object, set_auto_object returns false.
		Assert.False(script.set_auto_object(output));
	}

	// the entry of prototype 1 gets 0.5 from an Always add filter, then 0.5 * strength from a second filter
	[Theory]
	[InlineData(condition_output_enum.subtract, 0.5f, 25)]
	[InlineData(condition_output_enum.multiply, 0.5f, 12)]
	[InlineData(condition_output_enum.devide, 0.5f, 200)]
	[InlineData(condition_output_enum.average, 0.5f, 62)]
	[InlineData(condition_output_enum.difference, 0.5f, 25)]
	[InlineData(condition_output_enum.max, 0.75f, 37)]
	[InlineData(condition_output_enum.min, 0.5f, 25)]
	public void grass_filter_outputs_change_the_entry_prototype_by_strength(condition_output_enum output, float strength, int density) {
		terraincomposer_save script = Scene.create();
		TerrainData data0 = script.terrains[0].terrain.terrainData;
		data0.detailPrototypes = new DetailPrototype[] { new DetailPrototype(), new DetailPrototype() };
		script.set_all_terrain_details(script.terrains[0]);
		layer_class layer1 = layer(script, layer_output_enum.grass, condition_type_enum.Always);
		// A second filter is added at index 1, after the layer's first (Always) filter, so its
		// output combines with the value that filter already produced.
		script.add_filter(1, layer1.prefilter);
		filter_class filter1 = script.filter[layer1.prefilter.filter_index[1]];
		filter1.type = condition_type_enum.Always;
		filter1.curve_position = 0.8f;
		filter1.output = output;
		filter1.strength = strength;
		layer1.grass_output.grass.Add(new grass_class { prototypeindex = 1 });
		layer1.grass_output.grass_calc.Add(0);
		layer1.grass_output.curves.Add(new animation_curve_class());
		layer1.grass_output.grass_value.add_value(0, 50);
		// At density 100, subtract gives (0.5 - 0.5 * 0.5) * 100 = 25, multiply gives 0.5 * 0.25 *
		// 100 = 12.5, which ends up as 12, and devide gives 0.5 / 0.25 * 100 = 200.
		script.settings.grass_density = 100;
		script.grass_output = true;
		Assert.Equal(1, Scene.generate(script));
		int resolution = data0.detailResolution;
		// Only prototype 1 has an entry, so prototype 0 must stay empty everywhere.
		Assert.All(data0.GetDetailLayer(0, 0, resolution, resolution, 0).Cast<int>(), d => Assert.Equal(0, d));
		Assert.All(data0.GetDetailLayer(0, 0, resolution, resolution, 1).Cast<int>(), d => Assert.Equal(density, d));
	}
}
