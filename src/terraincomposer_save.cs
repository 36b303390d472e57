using UnityEngine;
using Boo.Lang.Runtime;
using System.Collections.Generic;
using System.IO;
using System;

public partial class terraincomposer_save : MonoBehaviour
{
	public virtual void swap_tree(tree_output_class tree_output1, int tree_number1, tree_output_class tree_output2, int tree_number2) {
		var tree_class0 = tree_output1.tree[(tree_number1)];
		var num = tree_output1.tree_value.value[(tree_number1)];
		var boolean_active = tree_output1.tree_value.active[(tree_number1)];
		tree_output1.tree[(tree_number1)] = tree_output2.tree[(tree_number2)];
		tree_output2.tree[(tree_number2)] = tree_class0;
		if (!(tree_output1.tree[(tree_number1)].color_tree[0] >= 1.5f)) {
			tree_output1.tree[(tree_number1)].color_tree = (tree_output1.tree[(tree_number1)].color_tree + new Color(0.5f, 0.5f, 0.5f, 0));
		};
		if (!(tree_output2.tree[(tree_number2)].color_tree[0] >= 1.5f)) {
			tree_output2.tree[(tree_number2)].color_tree = (tree_output2.tree[(tree_number2)].color_tree + new Color(0.5f, 0.5f, 0.5f, 0));
		};
		tree_output1.tree_value.value[(tree_number1)] = tree_output2.tree_value.value[(tree_number2)];
		tree_output2.tree_value.value[(tree_number2)] = num;
		tree_output1.tree_value.active[(tree_number1)] = tree_output2.tree_value.active[(tree_number2)];
		tree_output2.tree_value.active[(tree_number2)] = boolean_active;
		tree_output1.tree_value.calc_value();
		if (!RuntimeServices.EqualityOperator(tree_output1, tree_output2)) {
			tree_output2.tree_value.calc_value();
		};
	}

	public virtual void add_object(object_output_class object_output, int object_number) {
		object_output.@object.Insert((int)(object_number), (new object_class()));
		object_output.object_value.add_value(object_number, 50);
		object_output.set_object_text();
	}

	public virtual void erase_object(object_output_class object_output, int object_number) {
		if ((int)(object_output.@object.Count) > 0) {
			if (object_output.@object[object_number].prelayer_created) {
				erase_prelayer(object_output.@object[object_number].prelayer_index);
			};
			object_output.@object.RemoveAt(object_number);
			object_output.object_value.erase_value(object_number);
			object_output.set_object_text();
		};
	}

	public virtual void clear_object(object_output_class object_output) {
		var count0 = (int)(object_output.@object.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			erase_object(object_output, (int)(object_output.@object.Count - 1));
		};
	}

	public virtual void swap_color_range(precolor_range_class precolor_range1, int color_range_number1, precolor_range_class precolor_range2, int color_range_number2) {
		var color_range_class0 = precolor_range1.color_range[(color_range_number1)];
		var num = precolor_range1.color_range_value.value[(color_range_number1)];
		var boolean_active = precolor_range1.color_range_value.active[(color_range_number1)];
		precolor_range1.color_range[(color_range_number1)] = precolor_range2.color_range[(color_range_number2)];
		precolor_range2.color_range[(color_range_number2)] = color_range_class0;
		if (!(precolor_range1.color_range[(color_range_number1)].color_color_range[0] >= 1.5f)) {
			precolor_range1.color_range[(color_range_number1)].color_color_range = (precolor_range1.color_range[(color_range_number1)].color_color_range + new Color(1, 1, 1, 1));
		};
		if (!(precolor_range2.color_range[(color_range_number2)].color_color_range[0] >= 1.5f)) {
			precolor_range2.color_range[(color_range_number2)].color_color_range = (precolor_range2.color_range[(color_range_number2)].color_color_range + new Color(1, 1, 1, 1));
		};
		precolor_range1.color_range_value.value[(color_range_number1)] = precolor_range2.color_range_value.value[(color_range_number2)];
		precolor_range2.color_range_value.value[(color_range_number2)] = num;
		precolor_range1.color_range_value.active[(color_range_number1)] = precolor_range2.color_range_value.active[(color_range_number2)];
		precolor_range2.color_range_value.active[(color_range_number2)] = boolean_active;
		precolor_range1.color_range_value.calc_value();
		precolor_range1.set_precolor_range_curve();
		if (!RuntimeServices.EqualityOperator(precolor_range1, precolor_range2)) {
			precolor_range2.color_range_value.calc_value();
			precolor_range2.set_precolor_range_curve();
		};
		if (precolor_range1.one_color) {
			precolor_range1.color_range[(color_range_number1)].one_color = true;
		};
		if (precolor_range2.one_color) {
			precolor_range2.color_range[(color_range_number2)].one_color = true;
		};
	}

	public virtual void change_filters_active(prefilter_class prefilter, bool invert) {
		var count0 = (int)(prefilter.filter_index.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				filter[prefilter.filter_index[i1]].active = prefilter.filters_active;
}
else {
				filter[prefilter.filter_index[i1]].active = !filter[prefilter.filter_index[i1]].active;
};
		};
	}

	public virtual void change_filters_foldout(prefilter_class prefilter, bool invert) {
		var count0 = (int)(prefilter.filter_index.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				filter[prefilter.filter_index[i1]].foldout = prefilter.filters_foldout;
}
else {
				filter[prefilter.filter_index[i1]].foldout = !filter[prefilter.filter_index[i1]].foldout;
};
		};
	}

	public virtual void change_subfilters_active(presubfilter_class presubfilter, bool invert) {
		var count0 = (int)(presubfilter.subfilter_index.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				subfilter[presubfilter.subfilter_index[i1]].active = presubfilter.subfilters_active;
}
else {
				subfilter[presubfilter.subfilter_index[i1]].active = !subfilter[presubfilter.subfilter_index[i1]].active;
};
		};
	}

	public virtual void change_subfilters_foldout(presubfilter_class presubfilter, bool invert) {
		var count0 = (int)(presubfilter.subfilter_index.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				subfilter[presubfilter.subfilter_index[i1]].foldout = presubfilter.subfilters_foldout;
}
else {
				subfilter[presubfilter.subfilter_index[i1]].foldout = !subfilter[presubfilter.subfilter_index[i1]].foldout;
};
		};
	}

	public virtual void change_terrains_active(bool invert) {
		var count0 = (int)(terrains.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				terrains[i1].active = terrains_active;
}
else {
				terrains[i1].active = !terrains[i1].active;
};
		};
	}

	public virtual void change_terrains_foldout(bool invert) {
		var count0 = (int)(terrains.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				terrains[i1].foldout = terrains_foldout2;
}
else {
				terrains[i1].foldout = !terrains[i1].foldout;
};
		};
	}

	public virtual void change_trees_active(tree_output_class tree_output, bool invert) {
		var count0 = (int)(tree_output.tree.Count);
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
		var count0 = (int)(tree_output.tree.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				tree_output.tree[i1].foldout = tree_output.trees_foldout;
}
else {
				tree_output.tree[i1].foldout = !tree_output.tree[i1].foldout;
};
		};
	}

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

	public virtual void change_objects_active(object_output_class object_output, bool invert) {
		var count0 = (int)(object_output.@object.Count);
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
		var count0 = (int)(object_output.@object.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				object_output.@object[i1].foldout = object_output.objects_foldout;
}
else {
				object_output.@object[i1].foldout = !object_output.@object[i1].foldout;
};
		};
	}

	public virtual void change_color_ranges_active(precolor_range_class precolor_range, bool invert) {
		var count0 = (int)(precolor_range.color_range.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			if (!invert) {
				precolor_range.color_range_value.active[i1] = precolor_range.color_ranges_active;
}
else {
				precolor_range.color_range_value.active[i1] = !precolor_range.color_range_value.active[i1];
};
		};
	}

	public virtual void erase_subfilters(filter_class filter) {
		var count0 = (int)(filter.presubfilter.subfilter_index.Count);
		for (int i1 = 0; i1 < count0; i1++) {
			erase_subfilter(0, filter.presubfilter);
		};
	}

	public virtual void add_subfilter(int subfilter_number, presubfilter_class presubfilter) {
		subfilter.Add((new subfilter_class()));
		presubfilter.subfilter_index.Insert(subfilter_number, (int)(subfilter.Count - 1));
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

	public virtual void erase_subfilter(int subfilter_number, presubfilter_class presubfilter) {
		if ((int)(presubfilter.subfilter_index.Count) > 0) {
			var num = presubfilter.subfilter_index[(subfilter_number)];
			swap_subfilter2(num, (int)(subfilter.Count - 1), false);
			subfilter.RemoveAt(subfilter.Count - 1);
			presubfilter.subfilter_index.RemoveAt(subfilter_number);
			relink_subfilter_index(num);
			presubfilter.set_subfilter_text(presubfilter.subfilter_index.Count);
		};
	}

	public virtual void erase_subfilter_reference(presubfilter_class presubfilter, int subfilter_index) {
		presubfilter.subfilter_index.RemoveAt(subfilter_index);
		presubfilter.set_subfilter_text(presubfilter.subfilter_index.Count);
	}

	public virtual void erase_subfilter_unlinked(int subfilter_number) {
		swap_subfilter2(subfilter_number, (int)(subfilter.Count - 1), false);
		subfilter.RemoveAt(subfilter.Count - 1);
		relink_subfilter_index(subfilter_number);
	}

	public virtual void swap_subfilter(presubfilter_class presubfilter1, int subfilter_index1, presubfilter_class presubfilter2, int subfilter_index2) {
		if ((int)(subfilter_index2) < 0 || (int)(subfilter_index2) > (int)(presubfilter2.subfilter_index.Count - 1)) {
			return;
		};
		var subfilter_class0 = subfilter[(presubfilter1.subfilter_index[(subfilter_index1)])];
		subfilter[(presubfilter1.subfilter_index[(subfilter_index1)])] = subfilter[(presubfilter2.subfilter_index[(subfilter_index2)])];
		subfilter[(presubfilter2.subfilter_index[(subfilter_index2)])] = subfilter_class0;
		if (!(subfilter[(presubfilter1.subfilter_index[(subfilter_index1)])].color_subfilter[0] >= 1.5f)) {
			subfilter[(presubfilter1.subfilter_index[(subfilter_index1)])].color_subfilter = (subfilter[(presubfilter1.subfilter_index[(subfilter_index1)])].color_subfilter + new Color(1, 1, 1, 1));
		};
		if (!(subfilter[(presubfilter2.subfilter_index[(subfilter_index2)])].color_subfilter[0] >= 1.5f)) {
			subfilter[(presubfilter2.subfilter_index[(subfilter_index2)])].color_subfilter = (subfilter[(presubfilter2.subfilter_index[(subfilter_index2)])].color_subfilter + new Color(1, 1, 1, 1));
		};
	}

	public virtual void swap_subfilter2(int subfilter_number1, int subfilter_number2, bool blink) {
		var subfilter_class0 = subfilter[(subfilter_number1)];
		subfilter[(subfilter_number1)] = subfilter[(subfilter_number2)];
		subfilter[(subfilter_number2)] = subfilter_class0;
		if (blink) {
			if (!(subfilter[subfilter_number1].color_subfilter[0] >= 1.5f)) {
				subfilter[subfilter_number1].color_subfilter = (subfilter[subfilter_number1].color_subfilter + new Color(1, 1, 1, 1));
			};
			if (!(subfilter[subfilter_number2].color_subfilter[0] >= 1.5f)) {
				subfilter[subfilter_number2].color_subfilter = (subfilter[subfilter_number2].color_subfilter + new Color(1, 1, 1, 1));
			};
		};
	}

	public virtual void new_layers() {
		filter.Clear();
		subfilter.Clear();
		prelayers.Clear();
		reset_swapcopy();
		prelayers.Add((new prelayer_class(1, 0)));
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
		var count0 = 0;
		for (count0 = 0; count0 < filter.Count; count0++) {
			var count1 = 0;
			for (; count1 < filter[count0].precurve_list.Count; count1++) {
				filter[count0].precurve_list[count1].curve_text = "Curve";
			};
		};
		var count2 = 0;
		for (; count2 < subfilter.Count; count2++) {
			var count3 = 0;
			for (; count3 < subfilter[count2].precurve_list.Count; count3++) {
				subfilter[count2].precurve_list[count3].curve_text = "Curve";
			};
		};
	}

	public virtual void reset_software_version() {
		software_id = 0;
		var count0 = 0;
		for (; count0 < prelayers.Count; count0++) {
			var count1 = 0;
			for (; count1 < prelayers[count0].layer.Count; count1++) {
				prelayers[count0].layer[count1].software_id = 0;
			};
		};
	}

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
					return (int)(layer.splat_output.splat.Count);
				}
				else {
					if (layer.output == layer_output_enum.tree) {
						return (int)(layer.tree_output.tree.Count);
					}
					else {
						if (layer.output == layer_output_enum.grass) {
							return (int)(layer.grass_output.grass.Count);
						}
						else {
							if (layer.output == layer_output_enum.@object) {
								return (int)(layer.object_output.@object.Count);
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

	public virtual bool swap_search_layer(prelayer_class prelayer1, prelayer_class prelayer2, layer_class layer, string text1, string text2) {
		if ((int)(prelayer2.index) > 0) {
			var count0 = 0;
			for (; count0 < prelayer1.layer.Count; count0++) {
				var count1 = 0;
				for (; count1 < prelayer1.layer[count0].object_output.@object.Count; count1++) {
					if (prelayer1.layer[count0].object_output.@object[count1].prelayer_created) {
						var count2 = 0;
						for (; count2 < prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index].layer.Count; count2++) {
							if (RuntimeServices.EqualityOperator(prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index].layer[count2], layer)) {
								prelayer1.layer[count0].swap_text = prelayer1.layer[count0].swap_text.Replace(text1, text2);
							};
							if ((int)(prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index].layer.Count) > 0 && swap_search_layer(prelayers[prelayer1.layer[count0].object_output.@object[count1].prelayer_index], prelayer2, layer, text1, text2)) {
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

	public virtual void set_area_cube(int terrain_number) {
		var terrain_class0 = terrains[terrain_number];
		var axis = new Vector3();
		var num = terrain_class0.terrain.terrainData.size.x / resolution;
		var num1 = terrain_class0.terrain.terrainData.size.z / resolution;
		var vector30 = terrain_class0.terrain.transform.position;
		axis.x = (terrain_class0.prearea.area.xMax - terrain_class0.prearea.area.x) * num;
		axis.z = (terrain_class0.prearea.area.yMax - terrain_class0.prearea.area.y) * num1;
		axis.y = 50;
		vector30.x = vector30.x + (terrain_class0.prearea.area.x * num + axis.x / 2);
		vector30.z = vector30.z + (terrain_class0.prearea.area.y * num1 + axis.z / 2);
		vector30.y = transform.position.y;
		transform.position = vector30;
		transform.localScale = axis;
	}

	public virtual void calc_area_max(area_class prearea) {
		var rect0 = new Rect();
		rect0.width = terrains[0].tiles.x * terrains[0].size.x;
		rect0.height = terrains[0].tiles.y * terrains[0].size.z;
		int num1 = 0;
		for (int i1 = 0; i1 < terrains.Count; i1++) {
			if (terrains[i1].tile_z == 0 && terrains[i1].tile_x == 0) {
				num1 = i1;
				if (!(bool)terrains[i1].terrain) {
					return;
				};
				break;
			};
		};
		rect0.x = terrains[num1].terrain.transform.position.x;
		rect0.y = terrains[num1].terrain.transform.position.z;
		prearea.area_max = rect0;
		prearea.round_area_to_step(prearea.area_max);
		correct_area_max(prearea);
	}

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

	public virtual void set_terrain_length(int length_new) {
		if (length_new != terrains.Count) {
			if (length_new > terrains.Count) {
				terrains.Add((new terrain_class()));
				if (terrains.Count > 1) {
					terrains[(terrains.Count - 1)].size = terrains[(terrains.Count - 2)].size;
					terrains[(terrains.Count - 1)].heightmap_resolution_list = terrains[(terrains.Count - 2)].heightmap_resolution_list;
					terrains[(terrains.Count - 1)].splatmap_resolution_list = terrains[(terrains.Count - 2)].splatmap_resolution_list;
					terrains[(terrains.Count - 1)].basemap_resolution_list = terrains[(terrains.Count - 2)].basemap_resolution_list;
					terrains[(terrains.Count - 1)].detailmap_resolution_list = terrains[(terrains.Count - 2)].detailmap_resolution_list;
					terrains[(terrains.Count - 1)].detail_resolution_per_patch_list = terrains[(terrains.Count - 2)].detail_resolution_per_patch_list;
					set_terrain_resolution_from_list(terrains[terrains.Count - 1]);
				};
				terrains[(terrains.Count - 1)].prearea.area.xMax = resolution;
				terrains[(terrains.Count - 1)].prearea.area.yMax = resolution;
				terrains[(terrains.Count - 1)].index = (int)(terrains.Count - 1);
}
else {
				terrains.RemoveAt(terrains.Count - 1);
			};
		};
		if (terrains.Count == 1) {
			terrains[0].tile_x = 0;
			terrains[0].tile_z = 0;
			terrains[0].tiles = new Vector2(1, 1);
		};
		calc_terrain_one_more_tile();
		set_smooth_tool_terrain_popup();
		set_terrain_text();
	}

	public virtual void clear_terrains() {
		terrains.Clear();
		set_terrain_length(1);
	}

	public virtual void set_terrain_text() {
		if (terrains.Count > 1) {
			terrain_text = (("Terrains(" + terrains.Count) + ")");
}
else {
			terrain_text = (("Terrain(" + terrains.Count) + ")");
		};
	}

	public virtual int add_raw_file(string file) {
		var num = check_raw_file_in_list(file);
		var fileinfo0 = new FileInfo(file);
		int num1;
		if (fileinfo0.Exists) {
			var single0 = Mathf.Sqrt((fileinfo0.Length / 2));
			if (num != -1) {
				raw_files[(num)].resolution = (int)(single0);
				num1 = num;
}
else {
				if (single0 == Mathf.Round(Mathf.Sqrt((fileinfo0.Length / 2)))) {
					raw_files.Add((new raw_file_class()));
					raw_files[raw_files.Count - 1].filename = fileinfo0.Name;
					raw_files[raw_files.Count - 1].file = file;
					raw_files[raw_files.Count - 1].resolution = (int)(single0);
					raw_files[raw_files.Count - 1].assigned = true;
					raw_files[raw_files.Count - 1].created = true;
					num1 = raw_files.Count - 1;
				}
				else {
					num1 = -2;
				};
			};
}
else {
			num1 = -1;
		};
		return num1;
	}

	public virtual bool erase_raw_file(int raw_file_index) {
		int num;
		if (raw_file_index < raw_files.Count) {
			raw_files[(raw_file_index)] = raw_files[raw_files.Count - 1];
			raw_files.RemoveAt(raw_files.Count - 1);
			loop_raw_file(raw_file_index, false, true, false);
			num = 1;
}
else {
			num = 0;
		};
		return num != 0;
	}

	public virtual int check_raw_file_in_list(string file) {
		var count0 = 0;
		for (; count0 < raw_files.Count; count0++) {
			if (file.ToLower() == raw_files[(count0)].file.ToLower()) {
				return count0;
			};
		};
		return -1;
	}

	public virtual void strip_auto_search_file(auto_search_class auto_search) {
		var str0 = new string("0"[0], auto_search.digits);
		var str1 = auto_search.format.Replace("%x", auto_search.start_x.ToString(str0));
		str1 = str1.Replace("%y", auto_search.start_y.ToString(str0));
		str1 = str1.Replace("%n", auto_search.start_n.ToString(str0));
		auto_search.filename = Path.GetFileNameWithoutExtension(auto_search.path_full).Replace(str1, string.Empty);
		auto_search.extension = Path.GetExtension(auto_search.path_full);
		if (auto_search.extension.Length != 0) {
			auto_search.filename = auto_search.filename.Replace(auto_search.extension, string.Empty);
		};
	}

	public virtual void auto_search_raw(raw_class raw) {
		if ((int)(raw.file_index.Count) < 2 || raw.file_index[0] < 0) {
			return;
		};
		if (!raw_files[raw.file_index[0]].assigned) {
			return;
		};
		var raw_file_class0 = raw_files[raw.file_index[0]].filename;
		var str0 = raw_files[raw.file_index[0]].file.Replace(raw_file_class0, string.Empty);
		var num1 = 0;
		var str1 = raw.auto_search.format;
		string str2 = null;
		var str3 = new string("0"[0], raw.auto_search.digits);
		var num2 = (int)(Mathf.Sqrt((raw.file_index.Count)));
		for (int i1 = 0; i1 < num2; i1++) {
			for (int i2 = 0; i2 < num2; i2++) {
				str2 = str1.Replace("%x", (i1 + raw.auto_search.start_x).ToString(str3));
				str2 = str2.Replace("%y", (i2 + raw.auto_search.start_y).ToString(str3));
				str2 = str2.Replace("%n", (num1 + raw.auto_search.start_n).ToString(str3));
				var num3 = add_raw_file((((str0 + raw.auto_search.filename) + str2) + raw.auto_search.extension));
				if (num3 > -1) {
					raw.file_index[(num1)] = num3;
				};
				num1++;
			};
		};
		clean_raw_file_list();
	}

	public virtual void clean_raw_file_list() {
		loop_raw_file(0, false, false, true);
		var count0 = 0;
		for (; count0 < raw_files.Count; count0++) {
			if (!raw_files[count0].linked) {
				erase_raw_file(count0);
				count0--;
			};
		};
	}

	public virtual bool loop_raw_file(int raw_file_index, bool check_double, bool relink, bool mark_linked) {
		var num = 0;
		if (mark_linked) {
			var count0 = 0;
			for (; count0 < raw_files.Count; count0++) {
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
						num++;
					};
					if (num > 1) {
						return true;
					};
				};
				if (relink && terrains[i1].raw_file_index == raw_files.Count) {
					terrains[i1].raw_file_index = raw_file_index;
				};
			};
		};
		for (int i2 = 0; i2 < filter.Count; i2++) {
			var count1 = 0;
			for (; count1 < filter[i2].raw.file_index.Count; count1++) {
				if (filter[i2].raw.file_index[count1] > -1) {
					if (mark_linked) {
						raw_files[filter[i2].raw.file_index[count1]].linked = true;
					};
					if (check_double) {
						if (filter[i2].raw.file_index[count1] == raw_file_index) {
							num++;
						};
						if (num > 1) {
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
			var count2 = 0;
			for (; count2 < subfilter[i3].raw.file_index.Count; count2++) {
				if (subfilter[i3].raw.file_index[count2] > -1) {
					if (mark_linked) {
						raw_files[subfilter[i3].raw.file_index[count2]].linked = true;
					};
					if (check_double) {
						if (subfilter[i3].raw.file_index[count2] == raw_file_index) {
							num++;
						};
						if (num > 1) {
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

	public virtual void auto_search_heightmap(terrain_class preterrain1) {
		var file = raw_files[(preterrain1.raw_file_index)].file;
		var fileinfo0 = new FileInfo(file);
		var str0 = fileinfo0.DirectoryName.Replace("\\", "/");
		string str2 = null;
		int index;
		for (int i1 = 0; i1 < terrains.Count; i1++) {
			if (!(bool)terrains[i1].terrain) {
				continue;
			};
			if (!(bool)terrains[i1].terrain.terrainData) {
				continue;
			};
			str2 = ((str0 + "/") + terrains[i1].terrain.name) + ".raw";
			index = add_raw_file(str2);
			if (index > -1) {
				terrains[i1].raw_file_index = index;
				raw_files[index].mode = raw_files[(preterrain1.raw_file_index)].mode;
				if (!(terrains[i1].color_terrain[0] >= 1.5f)) {
					terrains[i1].color_terrain = (terrains[i1].color_terrain + new Color(0.5f, 0.5f, 1, 0.5f));
				};
			};
		};
		clean_raw_file_list();
	}

	public virtual void assign_heightmap_all_terrain() {
		for (int i1 = 0; i1 < terrains.Count; i1++) {
			if (!(bool)terrains[i1].terrain) {
				continue;
			};
			if (terrains[i1].raw_file_index > -1) {
				assign_heightmap(terrains[i1]);
			};
		};
	}

}
