/*
 * Edits the terrain tool's data model held on this component: it swaps, inserts and erases entries
 * in tree, object, color-range and subfilter lists, sets or flips the active and foldout flags of
 * whole groups, resets layers, paths and selections, resizes the terrain list and its areas, and
 * keeps a shared list of raw heightmap files. Filters and subfilters sit in flat shared lists that
 * groups reach through index lists. Erasing a subfilter or raw file moves the last entry into the
 * freed slot and removes the last one, and references to the moved slot are then redirected. For
 * raw files, loop_raw_file scans terrains, filters and subfilters to mark, count or redirect
 * references. Swaps brighten the moved items' display color unless its red channel is already 1.5
 * or more.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public partial class terraincomposer_save : MonoBehaviour
{
	/// <summary>
	/// Swaps one tree entry with its value and active flag between two outputs, or within one
	/// output when both are the same object. The tint adds 0.5 to red, green and blue only while
	/// red is below 1.5, so each item brightens at most once before its tint is reset. calc_value
	/// runs on the second output only when it differs, which avoids a second recalculation of the
	/// same list.
	/// </summary>
	public virtual void swap_tree(tree_output_class tree_output1, int tree_number1, tree_output_class tree_output2, int tree_number2) {
		var tree_swap = tree_output1.tree[tree_number1];
		var value_swap = tree_output1.tree_value.value[tree_number1];
		var active_swap = tree_output1.tree_value.active[tree_number1];
		tree_output1.tree[tree_number1] = tree_output2.tree[tree_number2];
		tree_output2.tree[tree_number2] = tree_swap;
		if (!(tree_output1.tree[tree_number1].color_tree[0] >= 1.5f)) {
			tree_output1.tree[tree_number1].color_tree = tree_output1.tree[tree_number1].color_tree + new Color(0.5f, 0.5f, 0.5f, 0);
		};
		if (!(tree_output2.tree[tree_number2].color_tree[0] >= 1.5f)) {
			tree_output2.tree[tree_number2].color_tree = tree_output2.tree[tree_number2].color_tree + new Color(0.5f, 0.5f, 0.5f, 0);
		};
		tree_output1.tree_value.value[tree_number1] = tree_output2.tree_value.value[tree_number2];
		tree_output2.tree_value.value[tree_number2] = value_swap;
		tree_output1.tree_value.active[tree_number1] = tree_output2.tree_value.active[tree_number2];
		tree_output2.tree_value.active[tree_number2] = active_swap;
		tree_output1.tree_value.calc_value();
		if (tree_output1 != tree_output2) {
			tree_output2.tree_value.calc_value();
		};
	}

	/// <summary>
	/// Inserts a blank object at object_number and gives it a starting value of 50 at the same
	/// position, so the object list and the value list stay aligned. object_number must lie from 0
	/// to Count for Insert to succeed.
	/// </summary>
	public virtual void add_object(object_output_class object_output, int object_number) {
		object_output.@object.Insert(object_number, new object_class());
		object_output.object_value.add_value(object_number, 50);
		object_output.set_object_text();
	}

	/// <summary>
	/// Does nothing on an empty list, but object_number itself is not range-checked. A prelayer
	/// that this object created is erased before the object is removed, because its prelayer_index
	/// is read from the object and cannot be reached after RemoveAt.
	/// </summary>
	public virtual void erase_object(object_output_class object_output, int object_number) {
		if (object_output.@object.Count > 0) {
			if (object_output.@object[object_number].prelayer_created) {
				erase_prelayer(object_output.@object[object_number].prelayer_index);
			};
			object_output.@object.RemoveAt(object_number);
			object_output.object_value.erase_value(object_number);
			object_output.set_object_text();
		};
	}

	/// <summary>
	/// Takes the count once, before the loop, because each erase shrinks the list. It always erases
	/// the current last element, so the indices of the remaining items never shift during the loop.
	/// </summary>
	public virtual void clear_object(object_output_class object_output) {
		var count0 = object_output.@object.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			erase_object(object_output, object_output.@object.Count - 1);
		};
	}

	/// <summary>
	/// Works like swap_tree for color ranges, but the brightening tint adds 1 to every channel,
	/// alpha included. The curve is rebuilt after the values are recalculated. When a group is set
	/// to one_color, the entry that arrived in it is forced to one_color as well, because it may
	/// have come from a group without that setting.
	/// </summary>
	public virtual void swap_color_range(precolor_range_class precolor_range1, int color_range_number1, precolor_range_class precolor_range2, int color_range_number2) {
		var color_range_swap = precolor_range1.color_range[color_range_number1];
		var value_swap = precolor_range1.color_range_value.value[color_range_number1];
		var active_swap = precolor_range1.color_range_value.active[color_range_number1];
		precolor_range1.color_range[color_range_number1] = precolor_range2.color_range[color_range_number2];
		precolor_range2.color_range[color_range_number2] = color_range_swap;
		if (!(precolor_range1.color_range[color_range_number1].color_color_range[0] >= 1.5f)) {
			precolor_range1.color_range[color_range_number1].color_color_range = precolor_range1.color_range[color_range_number1].color_color_range + new Color(1, 1, 1, 1);
		};
		if (!(precolor_range2.color_range[color_range_number2].color_color_range[0] >= 1.5f)) {
			precolor_range2.color_range[color_range_number2].color_color_range = precolor_range2.color_range[color_range_number2].color_color_range + new Color(1, 1, 1, 1);
		};
		precolor_range1.color_range_value.value[color_range_number1] = precolor_range2.color_range_value.value[color_range_number2];
		precolor_range2.color_range_value.value[color_range_number2] = value_swap;
		precolor_range1.color_range_value.active[color_range_number1] = precolor_range2.color_range_value.active[color_range_number2];
		precolor_range2.color_range_value.active[color_range_number2] = active_swap;
		precolor_range1.color_range_value.calc_value();
		precolor_range1.set_precolor_range_curve();
		if (precolor_range1 != precolor_range2) {
			precolor_range2.color_range_value.calc_value();
			precolor_range2.set_precolor_range_curve();
		};
		if (precolor_range1.one_color) {
			precolor_range1.color_range[color_range_number1].one_color = true;
		};
		if (precolor_range2.one_color) {
			precolor_range2.color_range[color_range_number2].one_color = true;
		};
	}

	/// <summary>
	/// filter_index holds positions in the shared filter list. With invert false, every referenced
	/// filter takes the group's filters_active value. With invert true, each filter flips its own
	/// flag, so mixed states stay mixed but reversed.
	/// </summary>
	public virtual void change_filters_active(prefilter_class prefilter, bool invert) {
		var count0 = prefilter.filter_index.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				filter[prefilter.filter_index[i1]].active = prefilter.filters_active;
}
else {
				filter[prefilter.filter_index[i1]].active = !filter[prefilter.filter_index[i1]].active;
};
		};
	}

	/// <summary>
	/// Same scheme as change_filters_active, applied to the foldout flag of the referenced filters.
	/// </summary>
	public virtual void change_filters_foldout(prefilter_class prefilter, bool invert) {
		var count0 = prefilter.filter_index.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				filter[prefilter.filter_index[i1]].foldout = prefilter.filters_foldout;
}
else {
				filter[prefilter.filter_index[i1]].foldout = !filter[prefilter.filter_index[i1]].foldout;
};
		};
	}

	/// <summary>
	/// Same set-or-flip scheme, applied to the active flag of subfilters reached through
	/// subfilter_index.
	/// </summary>
	public virtual void change_subfilters_active(presubfilter_class presubfilter, bool invert) {
		var count0 = presubfilter.subfilter_index.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				subfilter[presubfilter.subfilter_index[i1]].active = presubfilter.subfilters_active;
}
else {
				subfilter[presubfilter.subfilter_index[i1]].active = !subfilter[presubfilter.subfilter_index[i1]].active;
};
		};
	}

	/// <summary>
	/// Same set-or-flip scheme, applied to the foldout flag of the referenced subfilters.
	/// </summary>
	public virtual void change_subfilters_foldout(presubfilter_class presubfilter, bool invert) {
		var count0 = presubfilter.subfilter_index.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				subfilter[presubfilter.subfilter_index[i1]].foldout = presubfilter.subfilters_foldout;
}
else {
				subfilter[presubfilter.subfilter_index[i1]].foldout = !subfilter[presubfilter.subfilter_index[i1]].foldout;
};
		};
	}

	/// <summary>
	/// Sets every terrain's active flag to terrains_active, or flips each flag when invert is true.
	/// </summary>
	public virtual void change_terrains_active(bool invert) {
		var count0 = terrains.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				terrains[i1].active = terrains_active;
}
else {
				terrains[i1].active = !terrains[i1].active;
};
		};
	}

	/// <summary>
	/// The shared value here comes from terrains_foldout2.
	/// </summary>
	public virtual void change_terrains_foldout(bool invert) {
		var count0 = terrains.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				terrains[i1].foldout = terrains_foldout2;
}
else {
				terrains[i1].foldout = !terrains[i1].foldout;
};
		};
	}

	/// <summary>
	/// Active flags live in tree_value, not on the tree entries. calc_value is called after the
	/// loop so the values derived from the active flags match the new states.
	/// </summary>
	public virtual void change_trees_active(tree_output_class tree_output, bool invert) {
		var count0 = tree_output.tree.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				tree_output.tree_value.active[i1] = tree_output.trees_active;
}
else {
				tree_output.tree_value.active[i1] = !tree_output.tree_value.active[i1];
};
		};
		tree_output.tree_value.calc_value();
	}

	public virtual void change_trees_foldout(tree_output_class tree_output, bool invert) {
		var count0 = tree_output.tree.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				tree_output.tree[i1].foldout = tree_output.trees_foldout;
}
else {
				tree_output.tree[i1].foldout = !tree_output.tree[i1].foldout;
};
		};
	}

	/// <summary>
	/// Sets or flips the foldout of each tree prototype of the given terrain.
	/// </summary>
	public virtual void change_trees_settings_foldout(terrain_class preterrain1, bool invert) {
		var count0 = preterrain1.treePrototypes.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				preterrain1.treePrototypes[i1].foldout = preterrain1.trees_foldout;
}
else {
				preterrain1.treePrototypes[i1].foldout = !preterrain1.treePrototypes[i1].foldout;
};
		};
	}

	public virtual void change_splats_settings_foldout(terrain_class preterrain1, bool invert) {
		var count0 = preterrain1.splatPrototypes.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				preterrain1.splatPrototypes[i1].foldout = preterrain1.splats_foldout;
}
else {
				preterrain1.splatPrototypes[i1].foldout = !preterrain1.splatPrototypes[i1].foldout;
};
		};
	}

	/// <summary>
	/// Loops over the array settings.color_splatPrototypes rather than over the terrain's own list,
	/// yet takes the value to set from preterrain1.splats_foldout.
	/// </summary>
	public virtual void change_color_splats_settings_foldout(terrain_class preterrain1, bool invert) {
		var count0 = (int)(settings.color_splatPrototypes.Length);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				settings.color_splatPrototypes[i1].foldout = preterrain1.splats_foldout;
}
else {
				settings.color_splatPrototypes[i1].foldout = !settings.color_splatPrototypes[i1].foldout;
};
		};
	}

	public virtual void change_details_settings_foldout(terrain_class preterrain1, bool invert) {
		var count0 = preterrain1.detailPrototypes.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				preterrain1.detailPrototypes[i1].foldout = preterrain1.details_foldout;
}
else {
				preterrain1.detailPrototypes[i1].foldout = !preterrain1.detailPrototypes[i1].foldout;
};
		};
	}

	/// <summary>
	/// Same as change_trees_active for objects: the flags live in object_value and calc_value runs
	/// once after the loop.
	/// </summary>
	public virtual void change_objects_active(object_output_class object_output, bool invert) {
		var count0 = object_output.@object.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				object_output.object_value.active[i1] = object_output.objects_active;
}
else {
				object_output.object_value.active[i1] = !object_output.object_value.active[i1];
};
		};
		object_output.object_value.calc_value();
	}

	public virtual void change_objects_foldout(object_output_class object_output, bool invert) {
		var count0 = object_output.@object.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				object_output.@object[i1].foldout = object_output.objects_foldout;
}
else {
				object_output.@object[i1].foldout = !object_output.@object[i1].foldout;
};
		};
	}

	/// <summary>
	/// Sets or flips the active flags held in color_range_value.
	/// </summary>
	public virtual void change_color_ranges_active(precolor_range_class precolor_range, bool invert) {
		var count0 = precolor_range.color_range.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				precolor_range.color_range_value.active[i1] = precolor_range.color_ranges_active;
}
else {
				precolor_range.color_range_value.active[i1] = !precolor_range.color_range_value.active[i1];
};
		};
	}

	/// <summary>
	/// Erases position 0 as many times as the group had entries at the start. After each erase the
	/// next reference moves to position 0, so the group ends up empty.
	/// </summary>
	public virtual void erase_subfilters(filter_class filter) {
		var count0 = filter.presubfilter.subfilter_index.Count;
		for (int i1 = 0; i1 < count0; i1++) {
			erase_subfilter(0, filter.presubfilter);
		};
	}

	/// <summary>
	/// The new subfilter is appended to the shared list, and its index (Count - 1) is inserted into
	/// the group at subfilter_number. Its place in the group can therefore differ from its slot in
	/// the shared list.
	/// </summary>
	public virtual void add_subfilter(int subfilter_number, presubfilter_class presubfilter) {
		subfilter.Add(new subfilter_class());
		presubfilter.subfilter_index.Insert(subfilter_number, subfilter.Count - 1);
		// With more than one terrain, a new subfilter's image starts in MultiTerrain mode.
		if (terrains.Count > 1) {
			subfilter[subfilter.Count - 1].preimage.image_mode = image_mode_enum.MultiTerrain;
		};
		presubfilter.set_subfilter_text(presubfilter.subfilter_index.Count);
	}

	public virtual void add_line_point(List<line_list_class> line_list, int line_point_number) {
		line_list.Insert(line_point_number, (new line_list_class()));
	}

	public virtual void erase_line_point(List<line_list_class> line_list, int line_point_number) {
		line_list.RemoveAt(line_point_number);
	}

	/// <summary>
	/// Swap-remove: the target moves to the last slot of the shared list and is removed there, so
	/// the former last subfilter now occupies subfilter_index. That slot is handed to
	/// relink_subfilter_index. blink is false so the moved entry is not tinted.
	/// </summary>
	public virtual void erase_subfilter(int subfilter_number, presubfilter_class presubfilter) {
		if (presubfilter.subfilter_index.Count > 0) {
			var subfilter_index = presubfilter.subfilter_index[subfilter_number];
			swap_subfilter2(subfilter_index, subfilter.Count - 1, false);
			subfilter.RemoveAt(subfilter.Count - 1);
			presubfilter.subfilter_index.RemoveAt(subfilter_number);
			relink_subfilter_index(subfilter_index);
			presubfilter.set_subfilter_text(presubfilter.subfilter_index.Count);
		};
	}

	/// <summary>
	/// Removes only the group's reference at position subfilter_index. The subfilter itself stays
	/// in the shared list.
	/// </summary>
	public virtual void erase_subfilter_reference(presubfilter_class presubfilter, int subfilter_index) {
		presubfilter.subfilter_index.RemoveAt(subfilter_index);
		presubfilter.set_subfilter_text(presubfilter.subfilter_index.Count);
	}

	/// <summary>
	/// Swap-removes the subfilter at the given shared-list slot without touching any group's index
	/// list, then passes that slot to relink_subfilter_index.
	/// </summary>
	public virtual void erase_subfilter_unlinked(int subfilter_number) {
		swap_subfilter2(subfilter_number, subfilter.Count - 1, false);
		subfilter.RemoveAt(subfilter.Count - 1);
		relink_subfilter_index(subfilter_number);
	}

	/// <summary>
	/// Only the second position is range-checked, and the method returns silently if it is out of
	/// range. The contents of the two referenced shared-list slots are exchanged, so both groups
	/// keep the same index values while the subfilters move.
	/// </summary>
	public virtual void swap_subfilter(presubfilter_class presubfilter1, int subfilter_index1, presubfilter_class presubfilter2, int subfilter_index2) {
		if (subfilter_index2 < 0 || subfilter_index2 > presubfilter2.subfilter_index.Count - 1) {
			return;
		};
		var subfilter_swap = subfilter[presubfilter1.subfilter_index[subfilter_index1]];
		subfilter[presubfilter1.subfilter_index[subfilter_index1]] = subfilter[presubfilter2.subfilter_index[subfilter_index2]];
		subfilter[presubfilter2.subfilter_index[subfilter_index2]] = subfilter_swap;
		if (!(subfilter[presubfilter1.subfilter_index[subfilter_index1]].color_subfilter[0] >= 1.5f)) {
			subfilter[presubfilter1.subfilter_index[subfilter_index1]].color_subfilter = subfilter[presubfilter1.subfilter_index[subfilter_index1]].color_subfilter + new Color(1, 1, 1, 1);
		};
		if (!(subfilter[presubfilter2.subfilter_index[subfilter_index2]].color_subfilter[0] >= 1.5f)) {
			subfilter[presubfilter2.subfilter_index[subfilter_index2]].color_subfilter = subfilter[presubfilter2.subfilter_index[subfilter_index2]].color_subfilter + new Color(1, 1, 1, 1);
		};
	}

	/// <summary>
	/// Exchanges two shared-list slots directly. It tints the moved subfilters only when blink is
	/// true, which lets erase use it without a visual effect.
	/// </summary>
	public virtual void swap_subfilter2(int subfilter_number1, int subfilter_number2, bool blink) {
		var subfilter_swap = subfilter[subfilter_number1];
		subfilter[subfilter_number1] = subfilter[subfilter_number2];
		subfilter[subfilter_number2] = subfilter_swap;
		if (blink) {
			if (!(subfilter[subfilter_number1].color_subfilter[0] >= 1.5f)) {
				subfilter[subfilter_number1].color_subfilter = subfilter[subfilter_number1].color_subfilter + new Color(1, 1, 1, 1);
			};
			if (!(subfilter[subfilter_number2].color_subfilter[0] >= 1.5f)) {
				subfilter[subfilter_number2].color_subfilter = subfilter[subfilter_number2].color_subfilter + new Color(1, 1, 1, 1);
			};
		};
	}

	/// <summary>
	/// Rebuilds an empty project: one prelayer, the area disabled, no filename, and one filter in
	/// the first layer. reset_swapcopy runs after the filter and subfilter lists are cleared, so
	/// its curve loops find nothing to reset. terrains[0] must exist because set_area_resolution
	/// reads it.
	/// </summary>
	public virtual void new_layers() {
		filter.Clear();
		subfilter.Clear();
		prelayers.Clear();
		reset_swapcopy();
		prelayers.Add(new prelayer_class(1, 0));
		prelayer = prelayers[0];
		prelayer.prearea.active = false;
		filename = string.Empty;
		set_area_resolution(terrains[0], prelayer.prearea);
		add_filter(0, prelayers[0].layer[0].prefilter);
		settings.colormap = false;
		count_layers();
	}

	public virtual void reset_paths() {
		raw_path = string.Empty;
		raw_save_path = string.Empty;
		terrain_path = string.Empty;
		export_path = string.Empty;
		heightmap_tool.export_path = string.Empty;
		pattern_tool.export_path = string.Empty;
	}

	/// <summary>
	/// Clears every pending swap and copy selection, then puts the "Curve" label back on every
	/// curve of every filter and subfilter.
	/// </summary>
	public virtual void reset_swapcopy() {
		swap_layer_select = false;
		swap_filter_select = false;
		swap_subfilter_select = false;
		swap_object_select = false;
		swap_color_range_select = false;
		swap_description_select = false;
		copy_layer_select = false;
		copy_filter_select = false;
		copy_subfilter_select = false;
		copy_object_select = false;
		copy_color_range_select = false;
		copy_description_select = false;
		for (int count0 = 0; count0 < filter.Count; count0++) {
			for (int count1 = 0; count1 < filter[count0].precurve_list.Count; count1++) {
				filter[count0].precurve_list[count1].curve_text = "Curve";
			};
		};
		for (int count2 = 0; count2 < subfilter.Count; count2++) {
			for (int count3 = 0; count3 < subfilter[count2].precurve_list.Count; count3++) {
				subfilter[count2].precurve_list[count3].curve_text = "Curve";
			};
		};
	}

	/// <summary>
	/// Zeroes the global software_id and the one on each layer of every prelayer.
	/// </summary>
	public virtual void reset_software_version() {
		software_id = 0;
		for (int count0 = 0; count0 < prelayers.Count; count0++) {
			for (int count1 = 0; count1 < prelayers[count0].layer.Count; count1++) {
				prelayers[count0].layer[count1].software_id = 0;
			};
		};
	}

	/// <summary>
	/// Heightmap and color outputs have no list of items, so they report 0. Splat, tree, grass and
	/// object outputs report their list size, and any other output gives -1.
	/// </summary>
	public virtual int get_output_length(layer_class layer) {
		if (layer.output == layer_output_enum.heightmap) {
			return 0;
		}
		else {
			if (layer.output == layer_output_enum.color) {
				return 0;
			}
			else {
				if (layer.output == layer_output_enum.splat) {
					return layer.splat_output.splat.Count;
				}
				else {
					if (layer.output == layer_output_enum.tree) {
						return layer.tree_output.tree.Count;
					}
					else {
						if (layer.output == layer_output_enum.grass) {
							return layer.grass_output.grass.Count;
						}
						else {
							if (layer.output == layer_output_enum.@object) {
								return layer.object_output.@object.Count;
							}
							else {
								return -1;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Clears all six view flags, then sets only the flag that matches selected. A value outside
	/// these six leaves every flag false.
	/// </summary>
	public virtual void set_view_only_selected(prelayer_class prelayer, layer_output_enum selected) {
		prelayer.view_heightmap_layer = prelayer.view_color_layer = prelayer.view_splat_layer = prelayer.view_tree_layer = prelayer.view_grass_layer = prelayer.view_object_layer = false;
		if (selected == layer_output_enum.heightmap) {
			prelayer.view_heightmap_layer = true;
		};
		if (selected == layer_output_enum.color) {
			prelayer.view_color_layer = true;
		};
		if (selected == layer_output_enum.splat) {
			prelayer.view_splat_layer = true;
		};
		if (selected == layer_output_enum.tree) {
			prelayer.view_tree_layer = true;
		};
		if (selected == layer_output_enum.grass) {
			prelayer.view_grass_layer = true;
		};
		if (selected == layer_output_enum.@object) {
			prelayer.view_object_layer = true;
		};
	}

	/// <summary>
	/// Runs only when prelayer2.index is above 0. It walks each layer's objects that created a
	/// prelayer. When a layer of that child prelayer is the given layer, text1 is replaced by text2
	/// in the parent layer's swap_text.
	/// </summary>
	public virtual bool swap_search_layer(prelayer_class prelayer1, prelayer_class prelayer2, layer_class layer, string text1, string text2) {
		if (prelayer2.index > 0) {
			for (int count0 = 0; count0 < prelayer1.layer.Count; count0++) {
				for (int count1 = 0; count1 < prelayer1.layer[count0].object_output.@object.Count; count1++) {
					if (prelayer1.layer[count0].object_output.@object[count1].prelayer_created) {
						for (int count2 = 0; count2 < prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index].layer.Count; count2++) {
							if (prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index].layer[count2] == layer) {
								prelayer1.layer[count0].swap_text = prelayer1.layer[count0].swap_text.Replace(text1, text2);
							};
							// The recursive call goes one prelayer deeper for each child layer.
							// When it returns true, the replacement is applied at this level too
							// before returning.
							if (prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index].layer.Count > 0 && swap_search_layer(prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index], prelayer2, layer, text1, text2)) {
								prelayer1.layer[count0].swap_text = prelayer1.layer[count0].swap_text.Replace(text1, text2);
								return true;
							};
						};
					};
				};
			};
		};
		return false;
	}

	/// <summary>
	/// Fits this component's transform as a box over the terrain's area, which is stored in units
	/// where resolution spans the full terrain. Example: size.x 1024 and resolution 2048 give a
	/// conversion of 0.5. An area x from 100 to 500 then becomes a width of 200 centered at terrain
	/// x + 50 + 100 = 150. The height is fixed at 50 and y keeps the transform's current height.
	/// </summary>
	public virtual void set_area_cube(int terrain_number) {
		var preterrain1 = terrains[terrain_number];
		var cube_size = new Vector3();
		var conversion_x = preterrain1.terrain.terrainData.size.x / resolution;
		var conversion_z = preterrain1.terrain.terrainData.size.z / resolution;
		var cube_position = preterrain1.terrain.transform.position;
		cube_size.x = (preterrain1.prearea.area.xMax - preterrain1.prearea.area.x) * conversion_x;
		cube_size.z = (preterrain1.prearea.area.yMax - preterrain1.prearea.area.y) * conversion_z;
		cube_size.y = 50;
		cube_position.x = cube_position.x + (preterrain1.prearea.area.x * conversion_x + cube_size.x / 2);
		cube_position.z = cube_position.z + (preterrain1.prearea.area.y * conversion_z + cube_size.z / 2);
		cube_position.y = transform.position.y;
		transform.position = cube_position;
		transform.localScale = cube_size;
	}

	/// <summary>
	/// The maximum area spans the whole tile grid, using the tile counts and tile size of
	/// terrains[0]. Its origin is the world position of the tile at (0,0). If that tile has no
	/// Terrain the method returns and nothing changes. If no tile is at (0,0), first_tile stays 0.
	/// </summary>
	public virtual void calc_area_max(area_class prearea) {
		var area_max = new Rect();
		area_max.width = terrains[0].tiles.x * terrains[0].size.x;
		area_max.height = terrains[0].tiles.y * terrains[0].size.z;
		int first_tile = 0;
		for (int i1 = 0; i1 < terrains.Count; i1++) {
			if (terrains[i1].tile_z == 0 && terrains[i1].tile_x == 0) {
				first_tile = i1;
				if (!terrains[i1].terrain) {
					return;
				};
				break;
			};
		};
		area_max.x = terrains[first_tile].terrain.transform.position.x;
		area_max.y = terrains[first_tile].terrain.transform.position.z;
		prearea.area_max = area_max;
		// The rounded maximum is set first, then the current area is clamped to it.
		prearea.round_area_to_step(prearea.area_max);
		correct_area_max(prearea);
	}

	/// <summary>
	/// Clamps each edge of the area into area_max. The negated comparisons are also true for NaN,
	/// so a NaN edge is replaced by the limit.
	/// </summary>
	public virtual void correct_area_max(area_class prearea) {
		if (!(prearea.area.xMin >= prearea.area_max.xMin)) {
			prearea.area.xMin = prearea.area_max.xMin;
		};
		if (!(prearea.area.xMax <= prearea.area_max.xMax)) {
			prearea.area.xMax = prearea.area_max.xMax;
		};
		if (!(prearea.area.yMin >= prearea.area_max.yMin)) {
			prearea.area.yMin = prearea.area_max.yMin;
		};
		if (!(prearea.area.yMax <= prearea.area_max.yMax)) {
			prearea.area.yMax = prearea.area_max.yMax;
		};
	}

	/// <summary>
	/// Changes the count by at most one per call, adding or removing a single terrain at the end. A
	/// new terrain copies the size and resolution lists of the one before it, and its area ends at
	/// resolution on both axes.
	/// </summary>
	public virtual void set_terrain_length(int length_new) {
		if (length_new != terrains.Count) {
			if (length_new > terrains.Count) {
				terrains.Add(new terrain_class());
				if (terrains.Count > 1) {
					terrains[terrains.Count - 1].size = terrains[terrains.Count - 2].size;
					terrains[terrains.Count - 1].heightmap_resolution_list = terrains[terrains.Count - 2].heightmap_resolution_list;
					terrains[terrains.Count - 1].splatmap_resolution_list = terrains[terrains.Count - 2].splatmap_resolution_list;
					terrains[terrains.Count - 1].basemap_resolution_list = terrains[terrains.Count - 2].basemap_resolution_list;
					terrains[terrains.Count - 1].detailmap_resolution_list = terrains[terrains.Count - 2].detailmap_resolution_list;
					terrains[terrains.Count - 1].detail_resolution_per_patch_list = terrains[terrains.Count - 2].detail_resolution_per_patch_list;
					set_terrain_resolution_from_list(terrains[terrains.Count - 1]);
				};
				terrains[terrains.Count - 1].prearea.area.xMax = resolution;
				terrains[terrains.Count - 1].prearea.area.yMax = resolution;
				terrains[terrains.Count - 1].index = terrains.Count - 1;
}
else {
				terrains.RemoveAt(terrains.Count - 1);
			};
		};
		// A lone terrain is always reset to a 1 by 1 grid at tile (0,0).
		if (terrains.Count == 1) {
			terrains[0].tile_x = 0;
			terrains[0].tile_z = 0;
			terrains[0].tiles = new Vector2(1, 1);
		};
		calc_terrain_one_more_tile();
		set_smooth_tool_terrain_popup();
		set_terrain_text();
	}

	/// <summary>
	/// Leaves exactly one fresh terrain: with the list empty, set_terrain_length adds one, and that
	/// terrain has no predecessor to copy from.
	/// </summary>
	public virtual void clear_terrains() {
		terrains.Clear();
		set_terrain_length(1);
	}

	/// <summary>
	/// Plural only above one, for example "Terrains(3)", while a count of 1 or 0 gives "Terrain(1)"
	/// or "Terrain(0)".
	/// </summary>
	public virtual void set_terrain_text() {
		if (terrains.Count > 1) {
			terrain_text = "Terrains(" + terrains.Count + ")";
}
else {
			terrain_text = "Terrain(" + terrains.Count + ")";
		};
	}

	/// <summary>
	/// Returns a list index, -1 when the file does not exist, or -2 when a new file is not square.
	/// The resolution assumes two bytes per sample in a square grid. Example: 8,388,608 bytes give
	/// 4,194,304 samples, whose square root is 2048. A file already in the list returns its index
	/// with a truncated resolution and skips the square check.
	/// </summary>
	public virtual int add_raw_file(string file) {
		var list_index = check_raw_file_in_list(file);
		var file_info = new FileInfo(file);
		int result;
		if (file_info.Exists) {
			var raw_resolution = Mathf.Sqrt(file_info.Length / 2);
			if (list_index != -1) {
				raw_files[list_index].resolution = (int)raw_resolution;
				result = list_index;
}
else {
				// Length / 2 is integer division on a long. The square root is compared with its
				// own rounded value, so only whole-number sides pass.
				if (raw_resolution == Mathf.Round(Mathf.Sqrt(file_info.Length / 2))) {
					raw_files.Add(new raw_file_class());
					raw_files[raw_files.Count - 1].filename = file_info.Name;
					raw_files[raw_files.Count - 1].file = file;
					raw_files[raw_files.Count - 1].resolution = (int)raw_resolution;
					raw_files[raw_files.Count - 1].assigned = true;
					raw_files[raw_files.Count - 1].created = true;
					result = raw_files.Count - 1;
				}
				else {
					result = -2;
				};
			};
}
else {
			result = -1;
		};
		return result;
	}

	/// <summary>
	/// Swap-remove: the last file moves into the erased slot. loop_raw_file then redirects
	/// references equal to the new Count, which was the old last index, to raw_file_index. An index
	/// at or past Count returns false and changes nothing.
	/// </summary>
	public virtual bool erase_raw_file(int raw_file_index) {
		bool result;
		if (raw_file_index < raw_files.Count) {
			raw_files[raw_file_index] = raw_files[raw_files.Count - 1];
			raw_files.RemoveAt(raw_files.Count - 1);
			loop_raw_file(raw_file_index, false, true, false);
			result = true;
}
else {
			result = false;
		};
		return result;
	}

	/// <summary>
	/// Compares lower-cased full paths and returns the first match, or -1.
	/// </summary>
	public virtual int check_raw_file_in_list(string file) {
		for (int count0 = 0; count0 < raw_files.Count; count0++) {
			if (file.ToLower() == raw_files[count0].file.ToLower()) {
				return count0;
			};
		};
		return -1;
	}

	/// <summary>
	/// Builds the numbering part from the format using the start values, zero-padded to digits.
	/// Example: format "_x%x_y%y", start 1 and 1 with 2 digits give "_x01_y01", so
	/// "terrain_x01_y01.raw" leaves filename "terrain". Any other copy of the extension inside the
	/// name is removed too.
	/// </summary>
	public virtual void strip_auto_search_file(auto_search_class auto_search) {
		var digits_format = new string('0', auto_search.digits);
		var numbers = auto_search.format.Replace("%x", auto_search.start_x.ToString(digits_format));
		numbers = numbers.Replace("%y", auto_search.start_y.ToString(digits_format));
		numbers = numbers.Replace("%n", auto_search.start_n.ToString(digits_format));
		auto_search.filename = Path.GetFileNameWithoutExtension(auto_search.path_full).Replace(numbers, string.Empty);
		auto_search.extension = Path.GetExtension(auto_search.path_full);
		if (auto_search.extension.Length != 0) {
			auto_search.filename = auto_search.filename.Replace(auto_search.extension, string.Empty);
		};
	}

	public virtual void auto_search_raw(raw_class raw) {
		// Needs at least two slots and an assigned first file, because that file supplies the
		// folder.
		if (raw.file_index.Count < 2 || raw.file_index[0] < 0) {
			return;
		};
		if (!raw_files[raw.file_index[0]].assigned) {
			return;
		};
		var filename = raw_files[raw.file_index[0]].filename;
		// The folder is the full path with the file name removed by string replacement.
		var path = raw_files[raw.file_index[0]].file.Replace(filename, string.Empty);
		var file_number = 0;
		var format = raw.auto_search.format;
		string numbers = null;
		var digits_format = new string('0', raw.auto_search.digits);
		// Assumes a square grid: 4 slots give 2 by 2 tiles. x is the outer loop and file_number
		// counts every attempt, so slot n receives tile (n / tiles, n % tiles) only when that file
		// was added. Slots whose file fails keep their previous index.
		var tiles = (int)Mathf.Sqrt(raw.file_index.Count);
		for (int i1 = 0; i1 < tiles; i1++) {
			for (int i2 = 0; i2 < tiles; i2++) {
				numbers = format.Replace("%x", (i1 + raw.auto_search.start_x).ToString(digits_format));
				numbers = numbers.Replace("%y", (i2 + raw.auto_search.start_y).ToString(digits_format));
				numbers = numbers.Replace("%n", (file_number + raw.auto_search.start_n).ToString(digits_format));
				var raw_file_index = add_raw_file(path + raw.auto_search.filename + numbers + raw.auto_search.extension);
				if (raw_file_index > -1) {
					raw.file_index[file_number] = raw_file_index;
				};
				file_number++;
			};
		};
		clean_raw_file_list();
	}

	/// <summary>
	/// Marks the linked files first. When an unlinked file is erased, the last entry moves into its
	/// slot, so count0 is stepped back to check that slot again.
	/// </summary>
	public virtual void clean_raw_file_list() {
		loop_raw_file(0, false, false, true);
		for (int count0 = 0; count0 < raw_files.Count; count0++) {
			if (!raw_files[count0].linked) {
				erase_raw_file(count0);
				count0--;
			};
		};
	}

	/// <summary>
	/// Three modes. mark_linked resets created files to unlinked, then flags each file referenced
	/// by a terrain, filter or subfilter. check_double counts references to raw_file_index in that
	/// same order and returns true at the second one. relink redirects references equal to
	/// raw_files.Count, the slot vacated by a swap-remove, to raw_file_index.
	/// </summary>
	public virtual bool loop_raw_file(int raw_file_index, bool check_double, bool relink, bool mark_linked) {
		var link_count = 0;
		// Only created entries are reset, so other entries keep whatever linked state they already
		// had.
		if (mark_linked) {
			for (int count0 = 0; count0 < raw_files.Count; count0++) {
				if (raw_files[count0].created) {
					raw_files[count0].linked = false;
				};
			};
		};
		for (int i1 = 0; i1 < terrains.Count; i1++) {
			if (terrains[i1].raw_file_index > -1) {
				if (mark_linked) {
					raw_files[terrains[i1].raw_file_index].linked = true;
				};
				if (check_double) {
					if (terrains[i1].raw_file_index == raw_file_index) {
						link_count++;
					};
					if (link_count > 1) {
						return true;
					};
				};
				if (relink && terrains[i1].raw_file_index == raw_files.Count) {
					terrains[i1].raw_file_index = raw_file_index;
				};
			};
		};
		for (int i2 = 0; i2 < filter.Count; i2++) {
			for (int count1 = 0; count1 < filter[i2].raw.file_index.Count; count1++) {
				if (filter[i2].raw.file_index[count1] > -1) {
					if (mark_linked) {
						raw_files[filter[i2].raw.file_index[count1]].linked = true;
					};
					if (check_double) {
						if (filter[i2].raw.file_index[count1] == raw_file_index) {
							link_count++;
						};
						if (link_count > 1) {
							return true;
						};
					};
					if (relink && filter[i2].raw.file_index[count1] == raw_files.Count) {
						filter[i2].raw.file_index[count1] = raw_file_index;
					};
				};
			};
		};
		for (int i3 = 0; i3 < subfilter.Count; i3++) {
			for (int count2 = 0; count2 < subfilter[i3].raw.file_index.Count; count2++) {
				if (subfilter[i3].raw.file_index[count2] > -1) {
					if (mark_linked) {
						raw_files[subfilter[i3].raw.file_index[count2]].linked = true;
					};
					if (check_double) {
						if (subfilter[i3].raw.file_index[count2] == raw_file_index) {
							link_count++;
						};
						if (link_count > 1) {
							return true;
						};
					};
					if (relink && subfilter[i3].raw.file_index[count2] == raw_files.Count) {
						subfilter[i3].raw.file_index[count2] = raw_file_index;
					};
				};
			};
		};
		return false;
	}

	/// <summary>
	/// Looks in the folder of this terrain's raw file for "&lt;terrain name&gt;.raw" for each
	/// terrain that has both a Terrain and terrain data. Backslashes are turned into forward
	/// slashes before the path is built.
	/// </summary>
	public virtual void auto_search_heightmap(terrain_class preterrain1) {
		var file = raw_files[preterrain1.raw_file_index].file;
		var file_info = new FileInfo(file);
		var directory = file_info.DirectoryName.Replace("\\", "/");
		string terrain_file = null;
		int index;
		for (int i1 = 0; i1 < terrains.Count; i1++) {
			if (!terrains[i1].terrain) {
				continue;
			};
			if (!terrains[i1].terrain.terrainData) {
				continue;
			};
			terrain_file = directory + "/" + terrains[i1].terrain.name + ".raw";
			index = add_raw_file(terrain_file);
			// A found file is assigned, takes the mode of the source file and tints the terrain
			// once. Afterwards clean_raw_file_list drops created files that no terrain or filter
			// references.
			if (index > -1) {
				terrains[i1].raw_file_index = index;
				raw_files[index].mode = raw_files[preterrain1.raw_file_index].mode;
				if (!(terrains[i1].color_terrain[0] >= 1.5f)) {
					terrains[i1].color_terrain = terrains[i1].color_terrain + new Color(0.5f, 0.5f, 1, 0.5f);
				};
			};
		};
		clean_raw_file_list();
	}

	/// <summary>
	/// Skips entries without a Terrain and those with no raw file index above -1.
	/// </summary>
	public virtual void assign_heightmap_all_terrain() {
		for (int i1 = 0; i1 < terrains.Count; i1++) {
			if (!terrains[i1].terrain) {
				continue;
			};
			if (terrains[i1].raw_file_index > -1) {
				assign_heightmap(terrains[i1]);
			};
		};
	}

}
