/*
 * Keeps the layer model consistent as entries are added, erased and copied. Filters and subfilters
 * live in the flat filter and subfilter pools, and layer prefilters, tree prefilters and
 * presubfilters refer to them by position. Erasing a pool entry moves the last entry into the gap
 * and rewrites every reference that held the old last position. Copying appends deep copies and
 * points the copy's indexes at them. Erasing a layer also erases its filters and the prelayers its
 * objects created, which can recurse through erase_prelayer. The linked flags are cleared by the
 * reset methods, and the erase_unlinked methods report or remove entries still unmarked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Reflection;

public partial class terraincomposer_save : MonoBehaviour
{
	/// <summary>
	/// Total layers across all prelayers, recomputed by count_layers.
	/// </summary>
	public int layer_count;

	/// <summary>
	/// Appends a new filter at the end of the pool and inserts its pool position into the prefilter
	/// at filter_number, so the prefilter can place it at any slot. With more than one terrain, the
	/// new filter's image mode starts as MultiTerrain.
	/// </summary>
	public virtual void add_filter(int filter_number, prefilter_class prefilter) {
		filter.Add(new filter_class());
		prefilter.filter_index.Insert(filter_number, filter.Count - 1);
		if (terrains.Count > 1) filter[filter.Count - 1].preimage.image_mode = image_mode_enum.MultiTerrain;
	}

	public virtual void count_layers() {
		layer_count = 0;
		for (int count0 = 0; count0 < prelayers.Count; count0++) layer_count += prelayers[count0].layer.Count;
	}

	/// <summary>
	/// Removes layers from last to first. Each erase_layer can erase other prelayers created by its
	/// objects, which shifts this list. Remaining prelayers get their index reset to their new
	/// position, and object references to later prelayers move down by one: removing prelayer 2
	/// turns a stored 5 into 4 and leaves 1 alone.
	/// </summary>
	public virtual void erase_prelayer(int prelayer_number) {
		var prelayer1 = prelayers[prelayer_number];
		while (prelayer1.layer.Count > 0) erase_layer(prelayer1, prelayer1.layer.Count - 1, 0, 0, false, false, false);
		// Looked up again by reference because the recursive erasures above may have moved this
		// prelayer to a lower position.
		prelayer_number = prelayers.IndexOf(prelayer1);
		prelayers.RemoveAt(prelayer_number);
		for (int count0 = 0; count0 < prelayers.Count; count0++) {
			prelayers[count0].index = count0;
			for (int count1 = 0; count1 < prelayers[count0].layer.Count; count1++) {
				var objects = prelayers[count0].layer[count1].object_output.@object;
				for (int count2 = 0; count2 < objects.Count; count2++) {
					if (objects[count2].prelayer_created && objects[count2].prelayer_index > prelayer_number) objects[count2].prelayer_index--;
				}
			}
		}
	}

	/// <summary>
	/// Expects the last subfilter to have just been moved into slot subfilter_number and removed
	/// from the end, so subfilter.Count now equals its old position. Example: with 6 subfilters,
	/// erasing 2 moves 5 into 2, Count becomes 5, and references holding 5 become 2.
	/// </summary>
	public virtual void relink_subfilter_index(int subfilter_number) {
		for (int count0 = 0; count0 < filter.Count; count0++) {
			var index = filter[count0].presubfilter.subfilter_index;
			for (int count1 = 0; count1 < index.Count; count1++) {
				if (index[count1] == subfilter.Count) index[count1] = subfilter_number;
			}
		}
	}

	/// <summary>
	/// Same repointing for filters, searching each layer's prefilter and each tree's prefilter;
	/// erase_filter_unlinked calls it right after its swap.
	/// </summary>
	public virtual void relink_filter_index(int filter_number) {
		void relink(prefilter_class prefilter) {
			for (int count0 = 0; count0 < prefilter.filter_index.Count; count0++) {
				if (prefilter.filter_index[count0] == filter.Count) prefilter.filter_index[count0] = filter_number;
			}
		}
		for (int count0 = 0; count0 < prelayers.Count; count0++) {
			for (int count1 = 0; count1 < prelayers[count0].layer.Count; count1++) {
				var layer = prelayers[count0].layer[count1];
				relink(layer.prefilter);
				for (int count2 = 0; count2 < layer.tree_output.tree.Count; count2++) relink(layer.tree_output.tree[count2].prefilter);
			}
		}
	}

	public virtual void reset_link_filter() {
		// Clears every filter's linked mark; erase_unlinked_filter then treats any filter not
		// marked again as unused.
		for (int count0 = 0; count0 < filter.Count; count0++) filter[count0].linked = false;
	}

	public virtual void reset_link_subfilter() {
		for (int count0 = 0; count0 < subfilter.Count; count0++) subfilter[count0].linked = false;
	}

	/// <summary>
	/// Erases the layer's filters, then each tree's filters, then every prelayer its objects
	/// created, and only then removes the layer. In the description index lists, entries equal to
	/// the removed layer are dropped and larger ones shift down: removing layer 2 turns [1, 2, 4]
	/// into [1, 3]. count_layers runs only when count_layer is true.
	/// </summary>
	public virtual void erase_layer(prelayer_class prelayer, int layer_number, int description_number, int layer_index, bool description, bool loop_layer, bool count_layer) {
		var layer = prelayer.layer[layer_number];
		erase_filters(layer.prefilter);
		for (int count0 = 0; count0 < layer.tree_output.tree.Count; count0++) erase_filters(layer.tree_output.tree[count0].prefilter);
		for (int count0 = 0; count0 < layer.object_output.@object.Count; count0++) {
			if (layer.object_output.@object[count0].prelayer_created) erase_prelayer(layer.object_output.@object[count0].prelayer_index);
		}
		prelayer.layer.RemoveAt(layer_number);
		for (int count0 = 0; count0 < prelayer.predescription.description.Count; count0++) {
			var index = prelayer.predescription.description[count0].layer_index;
			for (int count1 = 0; count1 < index.Count; count1++) {
				if (index[count1] == layer_number) {
					index.RemoveAt(count1);
					// Stepping back makes the entry that slid into this slot get checked too.
					count1--;
				}
				else if (index[count1] > layer_number) index[count1]--;
			}
		}
		if (count_layer) count_layers();
	}

	/// <summary>
	/// active is indexed in step with color_range. Each inactive range is erased and the index
	/// steps back, so the next entry, now at this position, is still checked.
	/// </summary>
	public virtual void erase_deactive_color_range(precolor_range_class precolor_range) {
		for (int count0 = 0; count0 < precolor_range.color_range.Count; count0++) {
			if (!precolor_range.color_range_value.active[count0]) {
				precolor_range.erase_color_range(count0);
				count0--;
			}
		}
	}

	/// <summary>
	/// Same removal with step-back for curves whose active flag is off.
	/// </summary>
	public virtual void erase_deactive_animation_curve(List<animation_curve_class> precurve_list) {
		for (int count0 = 0; count0 < precurve_list.Count; count0++) {
			if (!precurve_list[count0].active) {
				precurve_list.RemoveAt(count0);
				count0--;
			}
		}
	}

	/// <summary>
	/// Without erase, it only logs the linked count against the prelayer count minus one, because
	/// prelayer 0 is never judged, and it returns before any flag is cleared. With erase, each
	/// unlinked prelayer from 1 up is erased and the scan restarts, since one erasure can remove
	/// others. Afterwards every linked flag is cleared for the next pass.
	/// </summary>
	public virtual void erase_unlinked_prelayer(bool erase) {
		if (!erase) {
			Debug.Log("Prelayers linked -> " + settings.prelayers_linked + " of " + (prelayers.Count - 1));
			return;
		}
		for (int count0 = 1; count0 < prelayers.Count; count0++) {
			if (!prelayers[count0].linked) {
				Debug.Log("Prelayer -> " + count0 + " not linked, erasing...");
				erase_prelayer(count0);
				// Set to 0 so the increment resumes the scan at 1.
				count0 = 0;
			}
		}
		for (int count0 = 0; count0 < prelayers.Count; count0++) prelayers[count0].linked = false;
	}

	/// <summary>
	/// Logs each unlinked filter and, when erasing, removes it. Removal moves the last filter into
	/// this slot, so the index steps back to check the filter that was moved.
	/// </summary>
	public virtual void erase_unlinked_filter(bool erase) {
		for (int count0 = 0; count0 < filter.Count; count0++) {
			if (!filter[count0].linked) {
				Debug.Log("Filter -> " + count0 + " not linked" + (erase ? ", erasing..." : string.Empty));
				if (erase) {
					erase_filter_unlinked(count0);
					count0--;
				}
			}
		}
	}

	/// <summary>
	/// Same as erase_unlinked_filter, for the subfilter pool.
	/// </summary>
	public virtual void erase_unlinked_subfilter(bool erase) {
		for (int count0 = 0; count0 < subfilter.Count; count0++) {
			if (!subfilter[count0].linked) {
				Debug.Log("Subfilter -> " + count0 + " not linked" + (erase ? ", erasing..." : string.Empty));
				if (erase) {
					erase_subfilter_unlinked(count0);
					count0--;
				}
			}
		}
	}

	/// <summary>
	/// Removes in constant time by copying the last filter over the slot, dropping the end and
	/// repointing references to the old last position. References to the erased filter itself have
	/// to be dropped by the caller first, as erase_filter does.
	/// </summary>
	public virtual void erase_filter_unlinked(int filter_number) {
		filter[filter_number] = filter[filter.Count - 1];
		filter.RemoveAt(filter.Count - 1);
		relink_filter_index(filter_number);
	}

	/// <summary>
	/// filter_number is a position in the prefilter's list and num is the pool position. Subfilters
	/// go first while filter[num] still names the right filter; then the reference is dropped, then
	/// the pool slot is freed. An empty prefilter makes this a no-op.
	/// </summary>
	public virtual void erase_filter(int filter_number, prefilter_class prefilter) {
		if (prefilter.filter_index.Count > 0) {
			var num = prefilter.filter_index[filter_number];
			erase_subfilters(filter[num]);
			prefilter.filter_index.RemoveAt(filter_number);
			erase_filter_unlinked(num);
		}
	}

	/// <summary>
	/// Drops only the reference; the filter stays in the pool.
	/// </summary>
	public virtual void erase_filter_reference(prefilter_class prefilter, int filter_index) {
		prefilter.filter_index.RemoveAt(filter_index);
	}

	/// <summary>
	/// Deep-copies the filter. With copy_subfilter, each referenced subfilter is copied to the end
	/// of the pool and the copy's index is repointed to it, so the two filters share no subfilters.
	/// Without it, the copy points at the same ones.
	/// </summary>
	public virtual filter_class copy_filter(filter_class filter, bool copy_subfilter) {
		var filter1 = (filter_class)copy_object(filter);
		if (copy_subfilter) {
			for (int count0 = 0; count0 < filter1.presubfilter.subfilter_index.Count; count0++) {
				subfilter.Add(this.copy_subfilter(subfilter[filter1.presubfilter.subfilter_index[count0]]));
				filter1.presubfilter.subfilter_index[count0] = subfilter.Count - 1;
			}
		}
		return filter1;
	}

	public virtual subfilter_class copy_subfilter(subfilter_class subfilter) {
		return (subfilter_class)copy_object(subfilter);
	}

	/// <summary>
	/// Returns the first description whose layer list contains layer_index, or -1 if none does.
	/// </summary>
	public virtual int get_layer_description(prelayer_class prelayer, int layer_index) {
		for (int count0 = 0; count0 < prelayer.predescription.description.Count; count0++) {
			if (prelayer.predescription.description[count0].layer_index.Contains(layer_index)) return count0;
		}
		return -1;
	}

	/// <summary>
	/// Always erases position 0; each erase_filter shortens filter_index by one until it is empty.
	/// </summary>
	public virtual void erase_filters(prefilter_class prefilter) {
		while (prefilter.filter_index.Count > 0) erase_filter(0, prefilter);
	}

	/// <summary>
	/// Copies the prefilter together with every filter and subfilter it uses. Example: a prefilter
	/// pointing at filters [3, 7] in a pool of 10 yields a copy pointing at [10, 11].
	/// </summary>
	public virtual prefilter_class copy_prefilter(prefilter_class prefilter) {
		var prefilter1 = (prefilter_class)copy_object(prefilter);
		for (int count0 = 0; count0 < prefilter1.filter_index.Count; count0++) {
			filter.Add(copy_filter(filter[prefilter1.filter_index[count0]], true));
			prefilter1.filter_index[count0] = filter.Count - 1;
		}
		return prefilter1;
	}

	public virtual precolor_range_class copy_precolor_range(precolor_range_class precolor_range) {
		return (precolor_range_class)copy_object(precolor_range);
	}

	// deep copy of data objects: Unity objects are shared, curves, lists and classes are copied
	public virtual object copy_object(object source) {
		if (source == null || source is string || source is UnityEngine.Object || source.GetType().IsValueType) return source;
		// Rebuilt from its keys array, so editing the copy's keys leaves the source curve
		// unchanged.
		if (source is AnimationCurve) return new AnimationCurve(((AnimationCurve)source).keys);
		// Arrays are cloned, then each element of a one-dimensional array is copied again;
		// multi-dimensional arrays keep the elements of the clone.
		if (source is Array) {
			var array = (Array)((Array)source).Clone();
			if (array.Rank == 1) for (int count0 = 0; count0 < array.Length; count0++) array.SetValue(copy_object(array.GetValue(count0)), count0);
			return array;
		}
		// Needs a public parameterless constructor. Lists are refilled item by item with copies;
		// other classes get each public instance field copied recursively, while properties and
		// non-public fields keep what the constructor set.
		var copy = Activator.CreateInstance(source.GetType());
		if (source is IList) {
			foreach (var item in (IList)source) ((IList)copy).Add(copy_object(item));
			return copy;
		}
		foreach (var field in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) field.SetValue(copy, copy_object(field.GetValue(source)));
		return copy;
	}
}
