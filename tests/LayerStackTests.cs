/*
 * Exercises the editing methods of terraincomposer_save on its shared lists. Layers inside
 * prelayers hold prefilters whose filter_index entries point into s.filter, and filters hold
 * presubfilters pointing into s.subfilter, so adds, erases and swaps must keep those indices
 * aligned. The helpers build small stacks with trees, colour ranges, objects and child prelayers.
 * Each test then calls one method, or a loop_prelayer command string, and compares counts, index
 * lists, flags and texts, often joined into one string.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using O = layer_output_enum;

public class LayerStackTests
{
	// a layer added to prelayer 0 with the given output and one filter
	static layer_class add_layer(terraincomposer_save s, O output) {
		// The new layer is appended last; add_filter(0, ...) gives its prefilter one filter at
		// position 0, linked to a new entry in s.filter.
		s.prelayer.layer.Add(new layer_class { output = output });
		s.add_filter(0, s.prelayer.layer[^1].prefilter);
		return s.prelayer.layer[^1];
	}

	static List<tree_class> add_trees(tree_output_class output, int count) {
		for (int i = 0; i < count; i++) {
			output.tree.Add(new tree_class { prototypeindex = i });
			// Values 10, 20 and so on, one per tree, let swaps be seen in tree_value.
			output.tree_value.add_value(i, 10 * (i + 1));
		}
		return output.tree;
	}

	// color ranges with select_output (and output as a mark) 0 .. count-1
	static List<color_range_class> add_ranges(precolor_range_class ranges, int count) {
		for (int i = 0; i < count; i++) {
			ranges.color_range.Add(new color_range_class { select_output = i, output = i });
			ranges.color_range_value.add_value(i, 10 * (i + 1));
		}
		return ranges.color_range;
	}

	/// <summary>
	/// Returns the first filter of a prefilter, looked up through its index into s.filter.
	/// </summary>
	static filter_class filter_of(terraincomposer_save s, prefilter_class prefilter) => s.filter[prefilter.filter_index[0]];

	// a layer level (one layer, one filter) made by object1
	static void add_child_prelayer(terraincomposer_save s, object_class object1) {
		object1.prelayer_created = true;
		// The object records the index the new prelayer will get, taken before it is added;
		// prelayer_class(1, index) holds one layer, which then gets one filter.
		object1.prelayer_index = s.prelayers.Count;
		s.prelayers.Add(new prelayer_class(1, s.prelayers.Count));
		s.add_filter(0, s.prelayers[^1].layer[0].prefilter);
	}

	// layer 1 (in description 0): two trees, on tree 1 a filter with subfilter 0
	static terraincomposer_save tree_scene(out layer_class layer, out tree_class tree, out filter_class filter) {
		var s = Scene.create();
		layer = add_layer(s, O.tree);
		tree = add_trees(layer.tree_output, 2)[1];
		s.add_filter(0, tree.prefilter);
		filter = filter_of(s, tree.prefilter);
		s.add_subfilter(0, filter.presubfilter);
		// Listing layer 1 in description 0 lets the description-based passes reach the tree and
		// its filter.
		s.prelayer.predescription.description[0].layer_index.Add(1);
		return s;
	}

	[Fact]
	public void new_layers_leaves_one_layer_with_one_filter() {
		var s = tree_scene(out _, out _, out _);
		s.prelayers.Add(new prelayer_class(2, 1));
		s.copy_filter_select = true;
		s.new_layers();
		// new_layers keeps the current prelayer object, drops the added one and rebuilds one layer
		// linked to filter 0; filters shrink to 1, subfilters to 0, and copy_filter_select clears.
		Assert.Same(s.prelayer, Assert.Single(s.prelayers));
		Assert.Equal(0, Assert.Single(Assert.Single(s.prelayer.layer).prefilter.filter_index));
		Assert.Equal("1 0 False", s.filter.Count + " " + s.subfilter.Count + " " + s.copy_filter_select);
	}

	[Fact]
	public void erase_object_erases_the_layer_level_it_created() {
		var s = Scene.create();
		var output = add_layer(s, O.@object).object_output;
		for (int i = 0; i < 3; i++) s.add_object(output, i);
		// Objects 1 and 2 each create a layer level, which become prelayers 1 and 2.
		for (int i = 1; i < 3; i++) add_child_prelayer(s, output.@object[i]);

		var last = filter_of(s, s.prelayers[2].layer[0].prefilter);
		s.erase_object(output, 1);
		// Erasing object 1 removes prelayer 1 and its filter (4 filters become 3) and drops the
		// value list to 2; object 2, now at index 1, has its prelayer_index moved from 2 to 1.
		Assert.Equal("Objects(2) 2 1 3", output.object_text + " " + output.object_value.value.Count + " " + output.@object[1].prelayer_index + " " + s.filter.Count);
		// The filter of the former prelayer 2 is still reached from its layer after the indices
		// shift.
		Assert.Same(last, filter_of(s, s.prelayers[1].layer[0].prefilter));
		s.clear_object(output);
		// clear_object removes all objects together with the layer levels they made, leaving
		// prelayer 0 and its two filters.
		Assert.Equal("0 1 2", output.@object.Count + " " + s.prelayers.Count + " " + s.filter.Count);
	}

	[Fact]
	public void swap_tree_and_color_range_move_value_and_active_flag() {
		var s = Scene.create();
		var output = add_layer(s, O.tree).tree_output;
		var tree1 = add_trees(output, 2)[1];
		output.tree_value.active[1] = false;
		s.swap_tree(output, 0, output, 1);
		// Swapping trees 0 and 1 moves tree 1, its value 20 and its inactive flag to the front
		// together.
		Assert.Same(tree1, output.tree[0]);
		Assert.Equal(new[] { 20f, 10f }, output.tree_value.value);
		Assert.Equal(new[] { false, true }, output.tree_value.active);
		var ranges = tree1.precolor_range;
		add_ranges(ranges, 2);
		ranges.color_range_value.active[0] = false;
		s.swap_color_range(ranges, 0, ranges, 1);
		// The outputs 0 and 1 act as marks that show the order; the values and the inactive flag
		// follow the ranges.
		Assert.Equal(new[] { 1f, 0f }, ranges.color_range.Select(r => r.output));
		Assert.Equal(new[] { 20f, 10f }, ranges.color_range_value.value);
		Assert.Equal(new[] { true, false }, ranges.color_range_value.active);
	}

	// links keep their subfilters (marks 1, 2 on filter 0, 3 on filter 1, 0 new); swaps move them with their active flag
	[Theory]
	[InlineData("erase_subfilter", "2", "3", 2)]
	[InlineData("erase_subfilters", "", "3", 1)]
	[InlineData("erase_subfilter_reference", "2", "3", 3)]
	[InlineData("erase_subfilter_unlinked", "2", "3", 2)]
	[InlineData("add_subfilter", "102", "3", 4)]
	[InlineData("swap_subfilter", "32", "1", 3)]
	[InlineData("swap_subfilter2", "32", "1", 3)]
	public void subfilter_edits_keep_the_other_links(string edit, string marks0, string marks1, int count) {
		var s = Scene.create();
		var p0 = Scene.first_filter(s).presubfilter;
		var p1 = filter_of(s, add_layer(s, O.splat).prefilter).presubfilter;
		s.add_subfilter(0, p0);
		s.add_subfilter(1, p0);
		s.add_subfilter(0, p1);
		// range_count marks subfilters 0, 1 and 2 as 1, 2 and 3; the first two are linked from
		// filter 0 and the third from the splat layer's filter.
		for (int i = 0; i < 3; i++) s.subfilter[i].range_count = i + 1;
		s.subfilter[2].active = false;
		if (edit == "erase_subfilter") s.erase_subfilter(0, p0);
		if (edit == "erase_subfilters") s.erase_subfilters(Scene.first_filter(s));
		if (edit.StartsWith("erase_subfilter_")) s.erase_subfilter_reference(p0, 0);
		if (edit == "erase_subfilter_unlinked") s.erase_subfilter_unlinked(0);
		if (edit == "add_subfilter") s.add_subfilter(1, p0);
		if (edit == "swap_subfilter") s.swap_subfilter(p0, 0, p1, 0);
		if (edit == "swap_subfilter2") s.swap_subfilter2(0, 2, true);
		// Marks are read in link order. erase_subfilter drops mark 1 with its subfilter;
		// erase_subfilter_reference drops the link but keeps the subfilter, which
		// erase_subfilter_unlinked then removes; add_subfilter at 1 inserts a new subfilter with
		// mark 0; both swaps exchange mark 1 and mark 3.
		Assert.Equal(marks0 + marks1, string.Concat(p0.subfilter_index.Concat(p1.subfilter_index).Select(i => s.subfilter[i].range_count)));
		// The inactive flag must stay with mark 3, wherever that subfilter ends up.
		Assert.Equal(marks1 == "3", !s.subfilter[p1.subfilter_index[0]].active);
		Assert.Equal(count, s.subfilter.Count);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void change_methods_set_or_invert(bool invert) {
		var s = Scene.create();
		var layer = add_layer(s, O.tree);
		s.add_filter(1, layer.prefilter);
		s.filter[^1].foldout = true;
		s.change_filters_foldout(layer.prefilter, invert);
		// Filter 0 starts closed and filter 1 open: without invert both end closed, and with
		// invert each one flips.
		Assert.Equal(new[] { invert, false }, layer.prefilter.filter_index.Select(i => s.filter[i].foldout));
		add_trees(layer.tree_output, 2);
		layer.tree_output.tree_value.active[1] = false;
		s.change_trees_active(layer.tree_output, invert);
		// The trees start active and inactive: without invert both end active, and with invert
		// each flag flips.
		Assert.Equal(new[] { !invert, true }, layer.tree_output.tree_value.active);
	}

	[Theory]
	[InlineData(O.heightmap, 0)]
	[InlineData(O.splat, 2)]
	[InlineData(O.tree, 1)]
	[InlineData(O.@object, 3)]
	[InlineData((O)6, -1)]
	public void get_output_length_counts_the_entries(O output, int length) {
		var s = Scene.create();
		var layer = add_layer(s, output);
		layer.splat_output.splat.AddRange(new[] { 0, 1 });
		add_trees(layer.tree_output, 1);
		for (int i = 0; i < 3; i++) s.add_object(layer.object_output, i);
		// All three lists are filled (2 splats, 1 tree, 3 objects), so the result shows which list
		// the output counts; heightmap gives 0 and the cast value 6 gives -1.
		Assert.Equal(length, s.get_output_length(layer));
	}

	[Fact]
	public void line_points_are_added_and_erased_at_their_place() {
		var s = Scene.create();
		var line_list = s.prelayer.layer[0].object_output.line_placement.line_list;
		var first = line_list[0];
		s.add_line_point(line_list, 0);
		Assert.Same(first, line_list[1]);
		// add_line_point at 0 inserts a new line of 256 points ahead of the first, pushing that
		// line to index 1; erasing at 0 restores the list.
		Assert.Equal(256, line_list[0].points.Count);
		s.erase_line_point(line_list, 0);
		Assert.Same(first, line_list.Single());
	}

	[Fact]
	public void set_view_only_selected_shows_one_output() {
		var s = Scene.create();
		var p = s.prelayer;
		s.set_view_only_selected(p, O.tree);
		Assert.Equal(new[] { false, false, false, true, false, false }, new[] { p.view_heightmap_layer, p.view_color_layer, p.view_splat_layer, p.view_tree_layer, p.view_grass_layer, p.view_object_layer });
	}

	// the reset_* methods, tree_placed_reset and the "(rsc)" pass
	[Fact]
	public void resets_clear_swap_marks_paths_versions_and_placed_counts() {
		var s = tree_scene(out var layer, out var tree, out var filter);
		var d = s.prelayer.predescription.description[0];
		s.copy_description_select = d.copy_select = layer.swap_select = filter.copy_select = s.subfilter[0].swap_select = true;
		d.swap_text = layer.swap_text = filter.swap_text = s.subfilter[0].swap_text = s.subfilter[0].precurve_list[0].curve_text = "S*";
		s.raw_path = s.pattern_tool.export_path = "x";
		s.software_id = layer.software_id = tree.placed = layer.tree_output.placed = 3;
		s.reset_swapcopy();
		s.reset_paths();
		s.reset_software_version();
		s.tree_placed_reset();
		// The concatenation equals "Curve" only if curve_text went back to "Curve" and both paths
		// became empty strings.
		Assert.Equal("Curve", s.subfilter[0].precurve_list[0].curve_text + s.raw_path + s.pattern_tool.export_path);
		// Both ids and the tree's placed count are now 0, while the tree output's placed count
		// keeps 3 until the pass below.
		Assert.Equal(0, s.software_id + layer.software_id + tree.placed);
		s.loop_prelayer("(rsc)", 0, false);
		// "(rsc)" strips the trailing * from every swap text, sets the tree output's placed count
		// to 0 and clears every copy and swap selection set above.
		Assert.Equal("SSSS0", d.swap_text + layer.swap_text + filter.swap_text + s.subfilter[0].swap_text + layer.tree_output.placed);
		Assert.False(s.copy_description_select || d.copy_select || layer.swap_select || filter.copy_select || s.subfilter[0].swap_select);
	}

	[Fact]
	public void swap_search_layer_marks_the_parent_layer() {
		var s = Scene.create();
		var layer = add_layer(s, O.@object);
		s.add_object(layer.object_output, 0);
		add_child_prelayer(s, layer.object_output.@object[0]);
		s.swap_search_layer(s.prelayer, s.prelayers[1], s.prelayers[1].layer[0], "S", "S*");
		// For the layer in prelayer 1, the layer holding the object that created it ends with
		// "S*", and prelayer 0's layer 0 ends with "S".
		Assert.Equal("S S*", s.prelayer.layer[0].swap_text + " " + layer.swap_text);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void set_all_tree_filters_and_color_ranges_give_each_tree_its_own_copy(bool all) {
		var s = Scene.create();
		var output = add_layer(s, O.tree).tree_output;
		var trees = add_trees(output, 3);
		output.tree_value.active[2] = false;
		s.add_filter(0, trees[0].prefilter);
		var source = filter_of(s, trees[0].prefilter);
		source.strength = 0.3f;
		s.add_subfilter(0, source.presubfilter);
		s.add_filter(0, trees[1].prefilter);
		var ranges = add_ranges(trees[0].precolor_range, 2);
		// Copies tree 0's filters and colour ranges to the other trees; without all, the inactive
		// tree 2 is left out.
		s.set_all_tree_filters(output, 0, all);
		s.set_all_tree_precolor_range(output, 0, all);
		int copies = all ? 2 : 1;
		// Before copying there are four filters (scene, layer, tree 0, tree 1); the total of 3 +
		// copies shows that tree 1's own filter does not remain next to its copy.
		Assert.Equal(3 + copies, s.filter.Count);
		for (int i = 1; i <= copies; i++) {
			var copy = filter_of(s, trees[i].prefilter);
			Assert.Equal(0.3f, copy.strength);
			// Each copy links its own new subfilter, not subfilter 0.
			Assert.NotEqual(0, copy.presubfilter.subfilter_index[0]);
			// Colour ranges are copied as new objects, not shared.
			Assert.NotSame(ranges[1], trees[i].precolor_range.color_range[1]);
		}

		// The inactive tree 2 gets ranges only when all is set.
		Assert.Equal(all ? 2 : 0, trees[2].precolor_range.color_range.Count);
	}

	// filter 0 and subfilter 0 linked twice; filter 1, subfilter 1 and layer level 2 (filter 3) linked by nothing
	[Theory]
	[InlineData("(fix)", 3, 3, 2)]
	[InlineData("(inf)", 4, 2, 3)]
	public void fix_and_info_pass(string command, int filters, int subfilters, int prelayers) {
		var s = Scene.create();
		s.add_subfilter(0, Scene.first_filter(s).presubfilter);
		var layer = add_layer(s, O.@object);
		layer.prefilter.filter_index[0] = 0;
		s.subfilter.Add(new subfilter_class());
		s.add_object(layer.object_output, 0);
		add_child_prelayer(s, layer.object_output.@object[0]);
		s.prelayers.Add(new prelayer_class(1, 2));
		s.add_filter(0, s.prelayers[2].layer[0].prefilter);
		// Layer 1's link is set to filter 0, which leaves filter 1 unlinked; filter 2 belongs to
		// the child prelayer and also links subfilter 0.
		s.filter[2].presubfilter.subfilter_index.Add(0);
		s.loop_prelayer(command, 0, true);
		// From 4 filters, "(fix)" drops filter 1, prelayer 2 and its filter 3, and gives the
		// second link to filter 0 its own copy, leaving 3. Subfilter 1 goes, and the three links
		// to subfilter 0 each end with their own, leaving 3. "(inf)" changes no list.
		Assert.Equal(new[] { filters, subfilters, prelayers }, new[] { s.filter.Count, s.subfilter.Count, s.prelayers.Count });
		var links = s.prelayers.SelectMany(p => p.layer).SelectMany(l => l.prefilter.filter_index).OrderBy(i => i);
		// After the pass each index 0, 1 and 2 is linked exactly once, both for filters and for
		// subfilters.
		if (command == "(fix)") Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, links.Concat(s.filter.SelectMany(f => f.presubfilter.subfilter_index).OrderBy(i => i)));
		else Assert.Equal(new[] { 3, 1, 1 }, new[] { s.settings.filters_linked, s.settings.subfilters_linked, s.settings.prelayers_linked });
	}

	// filter and subfilter references past their lists: "(fix)" erases them, "(inf)" leaves them
	[Theory, InlineData("(fix)"), InlineData("(inf)")]
	public void fix_and_info_pass_dangling_references(string command) {
		var s = Scene.create();
		var prefilter = s.prelayer.layer[0].prefilter;
		prefilter.filter_index.Add(99);
		// Index 99 lies past the end of both lists.
		Scene.first_filter(s).presubfilter.subfilter_index.Add(99);
		s.loop_prelayer(command, 0, true);
		bool fix = command == "(fix)";
		Assert.Equal(fix ? new[] { 0 } : new[] { 0, 99 }, prefilter.filter_index);
		Assert.Equal(fix ? new int[0] : new[] { 99 }, Scene.first_filter(s).presubfilter.subfilter_index);
		// Neither pass adds or erases list entries here.
		Assert.Equal(new[] { 1, 0 }, new[] { s.filter.Count, s.subfilter.Count });
	}

	// "(ed)": an erased splat entry takes its image selections along, the higher ones move down
	[Fact]
	public void erase_deactive_erases_inactive_layers_filters_and_entries() {
		var s = Scene.create(1, 2);
		s.heightmap_output = s.splat_output = s.tree_output = true;
		var filter0 = Scene.first_filter(s);
		s.add_filter(1, s.prelayer.layer[0].prefilter);
		s.filter[1].active = false;
		s.add_subfilter(0, filter0.presubfilter);
		s.add_subfilter(1, filter0.presubfilter);
		s.subfilter[0].active = false;
		filter0.precurve_list.Add(new animation_curve_class { active = false });
		add_layer(s, O.heightmap).active = false;
		var splat = add_layer(s, O.splat).splat_output;
		splat.splat.AddRange(new[] { 0, 0, 1, 1 });
		splat.splat_calc.AddRange(new float[4]);
		splat.curves.AddRange(new animation_curve_class[4]);
		for (int i = 0; i < 4; i++) splat.splat_value.add_value(i, 50);
		splat.splat_value.active[1] = false;
		var image = s.filter[^1];
		image.type = condition_type_enum.Image;
		image.preimage.select_mode = select_mode_enum.select;
		var ranges = add_ranges(image.preimage.precolor_range, 4);
		var trees = add_trees(add_layer(s, O.tree).tree_output, 2);
		s.prelayer.layer[3].tree_output.tree_value.active[0] = false;
		s.loop_prelayer("(ed)", 0, false);
		// From 4 layers, 5 filters, 2 subfilters and 2 curves, "(ed)" removes the inactive
		// heightmap layer with its filter, the inactive filter 1, the inactive subfilter and the
		// inactive curve.
		Assert.Equal(new[] { 3, 3, 1, 1 }, new[] { s.prelayer.layer.Count, s.filter.Count, s.subfilter.Count, filter0.precurve_list.Count });
		Assert.Same(filter0, filter_of(s, s.prelayer.layer[0].prefilter));
		// Entry 1 of the splat list [0, 0, 1, 1] is inactive and is erased, leaving [0, 1, 1].
		Assert.Equal(new[] { 0, 1, 1 }, splat.splat);
		// The range selecting entry 1 goes with it, and the ranges for entries 2 and 3 move down
		// to 1 and 2; their output marks show which ranges survived.
		Assert.Equal("0:0 1:2 2:3", string.Join(" ", ranges.Select(r => r.select_output + ":" + r.output)));
		// The inactive tree 0 is erased, and tree 1 keeps its prototypeindex.
		Assert.Equal(1, Assert.Single(trees).prototypeindex);
		s.disable_prefilter_select_mode(s.prelayer.layer[1].prefilter);
		// After the erase, layer 1 is the splat layer, and disabling its select mode sets the
		// image filter back to free.
		Assert.Equal(select_mode_enum.free, image.preimage.select_mode);
	}

	// "(caf)" closes every foldout, "(ff)"/"(fs)" open them down to the filter/subfilter with that index
	[Theory]
	[InlineData("(caf)")]
	[InlineData("(ff)")]
	[InlineData("(fs)")]
	public void foldout_passes(string command) {
		var s = tree_scene(out var layer, out var tree, out var filter);
		var d = s.prelayer.predescription.description[0];
		bool open = command != "(caf)";
		d.foldout = layer.foldout = layer.tree_output.foldout = tree.foldout = tree.prefilter.foldout = filter.foldout = !open;
		filter.presubfilter.foldout = s.subfilter[0].foldout = !open;
		// "(ff)" is given the tree filter's index, and the other commands get 0.
		s.loop_prelayer(command, command == "(ff)" ? tree.prefilter.filter_index[0] : 0, false);
		Assert.Equal(Enumerable.Repeat(open, 6), new[] { d.foldout, layer.foldout, layer.tree_output.foldout, tree.foldout, tree.prefilter.foldout, filter.foldout });
		// Subfilter foldouts open only for "(fs)".
		Assert.Equal(new[] { command == "(fs)" }, new[] { s.subfilter[0].foldout, filter.presubfilter.foldout }.Distinct());
		// Tree 0 is not on the path and stays closed in every case.
		Assert.False(layer.tree_output.tree[0].foldout);
	}

	[Fact]
	public void set_as_default_stores_each_curve_as_its_default() {
		var s = tree_scene(out _, out _, out _);
		Scene.first_filter(s).precurve_list[0].curve = AnimationCurve.Linear(0, 1, 1, 0);
		s.subfilter[0].precurve.curve = AnimationCurve.Linear(0, 0.5f, 1, 0.5f);
		s.loop_prelayer("(sad)", 0, false);
		Assert.Equal(1, Scene.first_filter(s).precurve_list[0].default_curve.Evaluate(0));
		// Evaluating the defaults returns the values the curves were set to, so "(sad)" reached
		// both the filter's curve and the subfilter's.
		Assert.Equal(0.5f, s.subfilter[0].precurve.default_curve.Evaluate(1));
	}

	[Fact]
	public void references_are_stored_by_name_and_found_again() {
		var s = Scene.create();
		var terrain = s.terrains[0].terrain;
		terrain.name = "reference_terrain";
		var output = add_layer(s, O.@object).object_output;
		s.add_object(output, 0);
		var object1 = output.@object[0];
		var rock = object1.object1 = new GameObject("reference_rock");
		var parent = object1.parent = new GameObject("reference_parent").transform;
		s.set_references();
		// set_references stores each reference's name; restore_references finds the objects again
		// from those names after the references are cleared.
		Assert.Equal("reference_terrain reference_rock reference_parent", s.terrains[0].name + " " + object1.name + " " + object1.parent_name);
		s.terrains[0].terrain = null;
		object1.object1 = null;
		object1.parent = null;
		s.restore_references();
		Assert.Equal(new Object[] { terrain, rock, parent }, new Object[] { s.terrains[0].terrain, object1.object1, object1.parent });
	}

	[Fact]
	public void calc_area_max_clamps_the_area_to_the_terrain_tiles() {
		var s = Scene.create(4);
		// fit_terrain_tiles returns 1 once the four terrains are tiled.
		Assert.Equal(1, s.fit_terrain_tiles(s.terrains[0], true));
		var prearea = s.prelayer.prearea;
		prearea.area = new Rect(-1500, -200, 3000, 500);
		s.calc_area_max(prearea);
		Assert.Equal(new Rect(-1000, -1000, 2000, 2000), prearea.area_max);
		// area_max is the grid from -1000 to 1000; the area's x from -1500 to 1500 is clipped to
		// it, while its z from -200 to 300 fits and stays.
		Assert.Equal(new Rect(-1000, -200, 2000, 500), prearea.area);
	}

	[Fact]
	public void set_area_cube_covers_the_terrain_area() {
		var s = Scene.create();
		s.terrains[0].prearea.area = new Rect(100, 200, 300, 400);
		s.transform.position = new Vector3(0, 7, 0);
		s.set_area_cube(0);
		// The area's centre (250, 400) lands at (-250, -100), 500 lower on both axes, and y keeps
		// 7.
		Assert.Equal(new Vector3(-250, 7, -100), s.transform.position);
		// The scale is the area's width 300 and length 400, with 50 for height.
		Assert.Equal(new Vector3(300, 50, 400), s.transform.localScale);
	}

	[Fact]
	public void set_area_cube_spans_a_2000_m_terrain() {
		var s = Scene.create(1, 0, 2000);
		s.set_area_cube(0);
		// A 2000 m terrain's full area is centred on the origin.
		Assert.Equal(new Vector3(0, 0, 0), s.transform.position);
		Assert.Equal(new Vector3(2000, 50, 2000), s.transform.localScale);
	}
}
