/*
 * Evaluates filter and subfilter chains for one terrain sample and writes the results into shared
 * fields and the current terrain's splat, colour and grass buffers. calc_filter_value reads a
 * source value into filter_input and reshapes it with the filter's curve list. It then runs each
 * listed subfilter through calc_subfilter_value, which either adjusts subfilter_value or blends
 * filter_input with stored neighbour samples, and merges the result into filter_value and
 * preterrain by the filter's output mode. calc_raw_value samples a two-byte-per-pixel raw
 * heightmap for the RawHeightmap source. All state passes through class fields (filter_input,
 * subfilter_value, current_layer, preterrain, prelayer, count_value), so these must be set before
 * each call.
 */
using System;
using UnityEngine;

public partial class terraincomposer_save : MonoBehaviour
{
	/// <summary>
	/// Pushes the parent's rotation to every child. It resets placed_prelayer for children without
	/// place_maximum_total. It reparents a child to object2's transform when the child has no
	/// parent or when its parent was set here before.
	/// </summary>
	public virtual void set_object_child(object_class @object, Vector3 rotation)
	{
		for (int i = 0;
		i < @object.object_child.Count;
		i++)
		{
			@object.object_child[i].parent_rotation = rotation;
			// Children with place_maximum_total keep their placed_prelayer count across calls; all
			// others start from zero again.
			if (!@object.object_child[i].place_maximum_total)
			{
				@object.object_child[i].placed_prelayer = 0;
			}
			// Unity's implicit bool on a Transform is false for null or destroyed objects, so both
			// count as missing. A parent assigned elsewhere (parent_set false) is left untouched.
			if (!@object.object_child[i].parent || @object.object_child[i].parent_set)
			{
				@object.object_child[i].parent = @object.object2.transform;
				@object.object_child[i].parent_set = true;
			}
		}
	}

	/// <summary>
	/// Collects the output objects of every object-output layer in the object's prelayer into
	/// object_child. The list is not cleared first, so a second call appends the same entries
	/// again.
	/// </summary>
	public virtual void create_object_child_list(object_class @object)
	{
		// Without a created prelayer, prelayer_index is not used and the list stays as it is.
		if (!@object.prelayer_created)
		{
			return;
		}
		for (var i = 0; i < prelayers[@object.prelayer_index].layer.Count; i++)
		{
			if (prelayers[@object.prelayer_index].layer[i].output == layer_output_enum.@object)
			{
				for (var d = 0; d < prelayers[@object.prelayer_index].layer[i].object_output.@object.Count; d++)
				{
					@object.object_child.Add(prelayers[@object.prelayer_index].layer[i].object_output.@object[d]);
				}
			}
		}
	}

	/// <summary>
	/// Computes one filter's input for the current sample, passes it through curves and subfilters,
	/// and folds it into filter_value and the preterrain buffers. x is the world position along the
	/// row, used for the Math device and for the neighbour column index. counter_y is forwarded to
	/// subfilters.
	/// </summary>
	public virtual void calc_filter_value(filter_class filter, float counter_y, float x)
	{
		float distort1 = default(float);
		float distort2 = default(float);
		Color image = default(Color);
		Color preimage1 = default(Color);
		// Starts at 0, so any source that is skipped feeds 0 into the curves. Examples are Current
		// outside filter change mode, RandomRange outside its range, and Image without output.
		filter_input = 0;
		// This is multiplied rather than assigned, so it holds the product of every filter
		// evaluated since it was last set.
		filter_strength *= filter.strength;
		if (filter.device == filter_devices_enum.Standard)
		{
			var type = filter.type;
			if (type == condition_type_enum.Height)
			{
				filter_input = height;
			}
			else if (type == condition_type_enum.Current)
			{
				if (filter.change_mode == change_mode_enum.filter)
				{
					filter_input = filter_value;
				}
			}
			else if (type == condition_type_enum.Always)
			{
				filter_input = filter.curve_position;
			}
			else if (type == condition_type_enum.Steepness)
			{
				// Maps a slope of 0–90 degrees to 0–1. For example, 45 degrees gives 0.5.
				filter_input = degree / 90f;
			}
			else if (type == condition_type_enum.Direction)
			{
				float direction_x;
				float direction_y;
				float direction_z;
				// Each normal component goes through its own curve, with separate left and right
				// curves for negative and non-negative x and z. For a normal of (-0.3, 0.9, 0.3),
				// the input is x_left(-0.3) + y(0.9) + z_right(0.3), and it can exceed 1.
				if (!(normal.x < 0f))
				{
					direction_x = filter.precurve_x_right.curve.Evaluate(normal.x);
				}
				else
				{
					direction_x = filter.precurve_x_left.curve.Evaluate(normal.x);
				}
				if (!(normal.z < 0f))
				{
					direction_z = filter.precurve_z_right.curve.Evaluate(normal.z);
				}
				else
				{
					direction_z = filter.precurve_z_left.curve.Evaluate(normal.z);
				}
				direction_y = filter.precurve_y.curve.Evaluate(normal.y);
				filter_input = direction_x + direction_y + direction_z;
			}
			else if (type == condition_type_enum.Image)
			{
				// The sampled colour is kept in preimage1 for colour output when preimage.rgb is
				// set.
				preimage1 = calc_image_value(filter.preimage, layer_x, layer_y);
				if (filter.preimage.output)
				{
					filter_input = filter.preimage.output_pos;
				}
			}
			else if (type == condition_type_enum.RawHeightmap)
			{
				calc_raw_value(filter.raw, layer_x, layer_y);
				filter_input = filter.raw.output_pos;
			}
			else if (type == condition_type_enum.Random)
			{
				filter_input = UnityEngine.Random.Range(0f, 1f);
			}
			else if (type == condition_type_enum.RandomRange)
			{
				// Both ends are excluded here, while the subfilter version includes them.
				if (!(random_range <= filter.range_start) && !(random_range >= filter.range_end))
				{
					filter_input = UnityEngine.Random.Range(0f, 1f);
				}
			}
		}
		else if (filter.device == filter_devices_enum.Math)
		{
			var type = filter.type2;
			if (type == device2_type_enum.Sin)
			{
				// x/20 is used as radians, so the wave repeats every 2π·20, about 125.7 units of
				// x.
				filter_input = Mathf.Sin(x * 1f / 20f);
			}
			else if (type == device2_type_enum.Cos)
			{
				filter_input = Mathf.Cos(x * 1f / 20f);
			}
		}
		// Curves apply in list order. Normal remaps the value. Random adds a random offset whose
		// size is the curve value at the current input. Perlin adds noise scaled by the same kind
		// of curve value.
		for (var index = 0; index < filter.precurve_list.Count; index++)
		{
			curve_type_enum type = filter.precurve_list[index].type;
			if (type == curve_type_enum.Normal)
			{
				filter_input = filter.precurve_list[index].curve.Evaluate(filter_input);
				continue;
			}
			if (type == curve_type_enum.Random)
			{
				distort1 = filter.precurve_list[index].curve.Evaluate(filter_input);
				if (!filter.precurve_list[index].abs)
				{
					filter_input += UnityEngine.Random.Range(-distort1, distort1);
				}
				else
				{
					filter_input += UnityEngine.Random.Range(0f, distort1);
				}
				continue;
			}
			if (type != curve_type_enum.Perlin)
			{
				continue;
			}
			distort2 = filter.precurve_list[index].curve.Evaluate(filter_input);
			// distort2 is the amplitude a, and distort1 is the noise n times a.
			distort1 = perlin_noise(prelayer.x, prelayer.counter_y, filter.precurve_list[index].offset.x, filter.precurve_list[index].offset.y, filter.precurve_list[index].frequency, filter.precurve_list[index].detail, filter.precurve_list[index].detail_strength) * distort2;
			if (!filter.precurve_list[index].abs)
			{
				// Adds (2n-1)·a, centring the noise on zero. For example, a = 0.2 and n = 0.75
				// gives +0.1. In abs mode only n·a is added, so the value never drops.
				filter_input += distort1 * 2f - distort2;
			}
			else
			{
				filter_input += distort1;
			}
		}
		// With sub_strength_set the subfilters build subfilter_value up from 0. Otherwise they
		// scale it down from 1. Filters without subfilters always use 1.
		if (filter.presubfilter.subfilter_index.Count > 0)
		{
			if (filter.sub_strength_set)
			{
				subfilter_value = 0;
			}
			else
			{
				subfilter_value = 1;
			}
			for (var b = 0; b < filter.presubfilter.subfilter_index.Count; b++)
			{
				// current_subfilter is set before each call.
				current_subfilter = subfilter[filter.presubfilter.subfilter_index[b]];
				calc_subfilter_value(filter, current_subfilter, counter_y, x);
			}
			// The input after subfilters is stored in column slot index2 of last_value_y and in
			// last_value_x[0], for smoothing by later samples' subfilters. For example, xMin 0,
			// step 2 and x 10 give slot 5.
			if (filter.last_value_declared)
			{
				int index2 = (int)((x - prelayer.prearea.area.xMin) / prelayer.prearea.step.x);
				filter.last_value_y[index2] = filter_input;
				filter.last_pos_x = index2;
				filter.last_value_x[0] = filter_input;
			}
		}
		else
		{
			subfilter_value = 1;
		}
		// For an Image filter with edge_blur, splat_calc is not refreshed here, and the output
		// branches below use whatever it already holds.
		if (filter.type != condition_type_enum.Image || !filter.preimage.edge_blur)
		{
			if (current_layer.output == layer_output_enum.splat)
			{
				count_value = 0;
				while (count_value < current_layer.splat_output.splat.Count)
				{
					// There are two stages. The shared splat_value curve maps the input, then each
					// splat's own curve maps that result into its weight.
					current_layer.splat_output.splat_calc[count_value] = current_layer.splat_output.curves[count_value].curve.Evaluate(current_layer.splat_output.splat_value.curve.Evaluate(filter_input));
					count_value++;
				}
			}
		}
		if (current_layer.output == layer_output_enum.color)
		{
			// Colour comes from the sampled image directly when rgb is set. Otherwise it comes
			// from the selected precolor_range, whose shared color_range_value curve feeds three
			// channel curves. Alpha is zeroed.
			if (filter.type == condition_type_enum.Image && filter.preimage.rgb)
			{
				image = preimage1;
			}
			else
			{
				image[0] = current_layer.color_output.precolor_range[filter.color_output_index].curve_red.Evaluate(current_layer.color_output.precolor_range[filter.color_output_index].color_range_value.curve.Evaluate(filter_input));
				image[1] = current_layer.color_output.precolor_range[filter.color_output_index].curve_green.Evaluate(current_layer.color_output.precolor_range[filter.color_output_index].color_range_value.curve.Evaluate(filter_input));
				image[2] = current_layer.color_output.precolor_range[filter.color_output_index].curve_blue.Evaluate(current_layer.color_output.precolor_range[filter.color_output_index].color_range_value.curve.Evaluate(filter_input));
				image[3] = 0f;
			}
			// The export tint multiplies all four channels, but only RGB are then curved, with
			// per-channel curves or one shared curve.
			if (export_color_advanced)
			{
				image *= export_color;
				if (export_color_curve_advanced)
				{
					image[0] = export_color_curve_red.Evaluate(image[0]);
					image[1] = export_color_curve_green.Evaluate(image[1]);
					image[2] = export_color_curve_blue.Evaluate(image[2]);
				}
				else
				{
					image[0] = export_color_curve.Evaluate(image[0]);
					image[1] = export_color_curve.Evaluate(image[1]);
					image[2] = export_color_curve.Evaluate(image[2]);
				}
			}
		}
		else
		{
			if (current_layer.output == layer_output_enum.grass)
			{
				count_value = 0;
				// grass_calc is filled up to its own length, but the later loops index it by
				// positions in grass, so it must have at least as many entries.
				while (count_value < current_layer.grass_output.grass_calc.Count)
				{
					current_layer.grass_output.grass_calc[count_value] = current_layer.grass_output.curves[count_value].curve.Evaluate(current_layer.grass_output.grass_value.curve.Evaluate(filter_input));
					count_value++;
				}
			}
		}
		// For heightmap layers, filter_value combines input × filter.strength × subfilter_value.
		// Other layers combine the raw input into filter_value and put the weighting on the
		// per-texture buffers. For colour layers, the first three splat entries hold RGB.
		condition_output_enum output = filter.output;
		if (output == condition_output_enum.add)
		{
			if (current_layer.output == layer_output_enum.heightmap)
			{
				// For example, input 0.5, strength 0.8 and subfilter_value 1 add 0.4.
				filter_value += filter_input * filter.strength * subfilter_value;
			}
			else
			{
				filter_value += filter_input;
			}
			if (current_layer.output == layer_output_enum.color)
			{
				count_value = 0;
				while (count_value < 3)
				{
					// Each buffer gets its computed value times layer strength × filter strength ×
					// subfilter_value.
					preterrain.splat[count_value] = preterrain.splat[count_value] + image[count_value] * (current_layer.strength * filter.strength * subfilter_value);
					count_value++;
				}
			}
			else
			{
				if (current_layer.output == layer_output_enum.splat)
				{
					count_value = 0;
					while (count_value < current_layer.splat_output.splat.Count)
					{
						var d = current_layer.splat_output.splat[count_value];
						float f;
						preterrain.splat[d] = f = preterrain.splat[d] + current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.grass)
					{
						count_value = 0;
						while (count_value < current_layer.grass_output.grass.Count)
						{
							preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] + current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
							count_value++;
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.subtract)
		{
			if (current_layer.output == layer_output_enum.heightmap)
			{
				filter_value -= filter_input * filter.strength * subfilter_value;
			}
			else
			{
				filter_value -= filter_input;
			}
			if (current_layer.output == layer_output_enum.color)
			{
				count_value = 0;
				while (count_value < 3)
				{
					preterrain.splat[count_value] = preterrain.splat[count_value] - image[count_value] * (current_layer.strength * filter.strength * subfilter_value);
					count_value++;
				}
			}
			else
			{
				if (current_layer.output == layer_output_enum.splat)
				{
					count_value = 0;
					while (count_value < current_layer.splat_output.splat.Count)
					{
						var d2 = current_layer.splat_output.splat[count_value];
						float f;
						preterrain.splat[d2] = f = preterrain.splat[d2] - current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.grass)
					{
						count_value = 0;
						while (count_value < current_layer.grass_output.grass.Count)
						{
							preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] - current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
							count_value++;
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.change)
		{
			if (current_layer.output == layer_output_enum.heightmap)
			{
				// This is a linear blend with weight w = subfilter_value × strength. For example,
				// value 0.2, input 0.6 and w 0.25 give 0.2·0.75 + 0.6·0.25 = 0.3.
				filter_value = filter_value * (1f - subfilter_value * filter.strength) + filter_input * (subfilter_value * filter.strength);
			}
			else
			{
				filter_value = filter_value * (1f - subfilter_value) + filter_input * subfilter_value;
			}
			if (current_layer.output == layer_output_enum.color)
			{
				// A Current-type change filter writes no new colour. It fades the existing entries
				// by (1 - subfilter_value) × layer strength × filter strength: splat in filter
				// change mode, splat_layer otherwise. For example, 0.8 with subfilter_value 0.5
				// and both strengths 1 becomes 0.4.
				if (filter.type == condition_type_enum.Current)
				{
					if (filter.change_mode == change_mode_enum.filter)
					{
						count_value = 0;
						while (count_value < 3)
						{
							preterrain.splat[count_value] = preterrain.splat[count_value] - preterrain.splat[count_value] * (1f - subfilter_value) * current_layer.strength * filter.strength;
							count_value++;
						}
					}
					else
					{
						count_value = 0;
						while (count_value < 3)
						{
							preterrain.splat_layer[count_value] = preterrain.splat_layer[count_value] - preterrain.splat_layer[count_value] * (1f - subfilter_value) * current_layer.strength * filter.strength;
							count_value++;
						}
					}
				}
				else
				{
					count_value = 0;
					while (count_value < 3)
					{
						// Other colour change filters blend splat_layer toward the image colour
						// with weight subfilter_value × filter strength × layer strength.
						preterrain.splat_layer[count_value] = preterrain.splat_layer[count_value] * (1f - subfilter_value * filter.strength * current_layer.strength) + image[count_value] * subfilter_value * filter.strength * current_layer.strength;
						count_value++;
					}
				}
			}
			else
			{
				if (current_layer.output == layer_output_enum.splat)
				{
					if (filter.type == condition_type_enum.Current)
					{
						if (filter.change_mode == change_mode_enum.filter)
						{
							count_value = 0;
							// Here the loop covers every splat entry, not only those listed in
							// splat_output.
							while (count_value < preterrain.splat.Length)
							{
								preterrain.splat[count_value] = preterrain.splat[count_value] - preterrain.splat[count_value] * (1f - subfilter_value) * current_layer.strength * filter.strength;
								count_value++;
							}
						}
						else
						{
							count_value = 0;
							while (count_value < preterrain.splat.Length)
							{
								preterrain.splat_layer[count_value] = preterrain.splat_layer[count_value] - preterrain.splat_layer[count_value] * (1f - subfilter_value) * current_layer.strength * filter.strength;
								count_value++;
							}
						}
					}
					else
					{
						// In filter change mode, each listed splat blends toward its splat_calc
						// with the same combined weight.
						if (filter.change_mode == change_mode_enum.filter)
						{
							count_value = 0;
							while (count_value < current_layer.splat_output.splat.Count)
							{
								preterrain.splat[current_layer.splat_output.splat[count_value]] = preterrain.splat[current_layer.splat_output.splat[count_value]] * (1f - filter.strength * current_layer.strength * subfilter_value) + current_layer.splat_output.splat_calc[count_value] * subfilter_value * filter.strength * current_layer.strength;
								count_value++;
							}
						}
						else
						{
							// In the other mode, every splat_layer entry is first scaled down by
							// the weight. The listed splats then get their weighted splat_calc
							// added in splat.
							count_value = 0;
							while (count_value < preterrain.splat.Length)
							{
								preterrain.splat_layer[count_value] = preterrain.splat_layer[count_value] * (1f - filter.strength * current_layer.strength * subfilter_value);
								count_value++;
							}
							count_value = 0;
							while (count_value < current_layer.splat_output.splat.Count)
							{
								var d3 = current_layer.splat_output.splat[count_value];
								float f;
								preterrain.splat[d3] = f = preterrain.splat[d3] + current_layer.splat_output.splat_calc[count_value] * subfilter_value * filter.strength * current_layer.strength;
								count_value++;
							}
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.multiply)
		{
			if (current_layer.output == layer_output_enum.heightmap)
			{
				filter_value *= filter_input * filter.strength * subfilter_value;
			}
			else
			{
				filter_value *= filter_input;
			}
			if (current_layer.output == layer_output_enum.color)
			{
				count_value = 0;
				while (count_value < 3)
				{
					// Multiply scales each buffer by its weighted value, so a zero weight clears
					// it.
					preterrain.splat[count_value] = preterrain.splat[count_value] * (image[count_value] * (current_layer.strength * filter.strength * subfilter_value));
					count_value++;
				}
			}
			else
			{
				if (current_layer.output == layer_output_enum.splat)
				{
					count_value = 0;
					while (count_value < current_layer.splat_output.splat.Count)
					{
						preterrain.splat[current_layer.splat_output.splat[count_value]] = preterrain.splat[current_layer.splat_output.splat[count_value]] * (current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value));
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.grass)
					{
						count_value = 0;
						while (count_value < current_layer.grass_output.grass.Count)
						{
							preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] * (current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value));
							count_value++;
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.devide)
		{
			if (current_layer.output == layer_output_enum.heightmap)
			{
				// Any division whose divisor is 0 is skipped, and the value keeps its previous
				// content.
				if (filter_input * filter.strength * subfilter_value != 0f)
				{
					filter_value /= filter_input * filter.strength * subfilter_value;
				}
			}
			else
			{
				if (filter_input != 0f)
				{
					filter_value /= filter_input;
				}
			}
			if (current_layer.output == layer_output_enum.color)
			{
				count_value = 0;
				while (count_value < 3)
				{
					if (image[count_value] * (current_layer.strength * filter.strength * subfilter_value) != 0f)
					{
						preterrain.splat[count_value] = preterrain.splat[count_value] / (image[count_value] * (current_layer.strength * filter.strength * subfilter_value));
					}
					count_value++;
				}
			}
			else
			{
				if (current_layer.output == layer_output_enum.splat)
				{
					count_value = 0;
					while (count_value < current_layer.splat_output.splat.Count)
					{
						if (current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value) != 0f)
						{
							preterrain.splat[current_layer.splat_output.splat[count_value]] = preterrain.splat[current_layer.splat_output.splat[count_value]] / (current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value));
						}
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.grass)
					{
						count_value = 0;
						while (count_value < current_layer.grass_output.grass.Count)
						{
							if (current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value) != 0f)
							{
								preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] / (current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value));
							}
							count_value++;
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.average)
		{
			if (current_layer.output == layer_output_enum.heightmap)
			{
				// Each filter adds its share divided by the layer's filter count. For example,
				// four filters each contributing 0.8 add up to 0.8 from a start of 0.
				filter_value += filter_input * filter.strength * subfilter_value / current_layer.prefilter.filter_index.Count;
			}
			else
			{
				filter_value += filter_input / current_layer.prefilter.filter_index.Count;
			}
			if (current_layer.output == layer_output_enum.color)
			{
				count_value = 0;
				while (count_value < 3)
				{
					preterrain.splat[count_value] = preterrain.splat[count_value] + image[count_value] * (current_layer.strength * filter.strength * subfilter_value) / current_layer.prefilter.filter_index.Count;
					count_value++;
				}
			}
			else
			{
				if (current_layer.output == layer_output_enum.splat)
				{
					count_value = 0;
					while (count_value < current_layer.splat_output.splat.Count)
					{
						preterrain.splat[current_layer.splat_output.splat[count_value]] = preterrain.splat[current_layer.splat_output.splat[count_value]] + current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value) / current_layer.prefilter.filter_index.Count;
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.grass)
					{
						count_value = 0;
						while (count_value < current_layer.grass_output.grass.Count)
						{
							preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] + current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value) / current_layer.prefilter.filter_index.Count;
							count_value++;
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.difference)
		{
			if (current_layer.output == layer_output_enum.heightmap)
			{
				// Stores the absolute distance between the running value and the weighted input.
				filter_value = Mathf.Abs(filter_value - filter_input * filter.strength * subfilter_value);
			}
			else
			{
				filter_value = Mathf.Abs(filter_value - filter_input);
			}
			if (current_layer.output == layer_output_enum.color)
			{
				count_value = 0;
				while (count_value < 3)
				{
					preterrain.splat[count_value] = Mathf.Abs(preterrain.splat[count_value] - image[count_value] * (current_layer.strength * filter.strength * subfilter_value));
					count_value++;
				}
			}
			else
			{
				if (current_layer.output == layer_output_enum.splat)
				{
					count_value = 0;
					while (count_value < current_layer.splat_output.splat.Count)
					{
						preterrain.splat[current_layer.splat_output.splat[count_value]] = Mathf.Abs(preterrain.splat[current_layer.splat_output.splat[count_value]] - current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value));
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.grass)
					{
						count_value = 0;
						while (count_value < current_layer.grass_output.grass.Count)
						{
							preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = Mathf.Abs(preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] - current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value));
							count_value++;
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.max)
		{
			// The test compares input × filter.strength without subfilter_value, but a heightmap
			// stores the product with it. For example, value 0.3, input 0.5 and strength 0.8 pass
			// because 0.4 > 0.3. On a pass the buffers are overwritten, not blended.
			if (!(filter_input * filter.strength <= filter_value))
			{
				if (current_layer.output == layer_output_enum.heightmap)
				{
					filter_value = filter_input * filter.strength * subfilter_value;
				}
				else
				{
					filter_value = filter_input;
				}
				if (current_layer.output == layer_output_enum.color)
				{
					count_value = 0;
					while (count_value < 3)
					{
						preterrain.splat[count_value] = image[count_value] * (current_layer.strength * filter.strength * subfilter_value);
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.splat)
					{
						count_value = 0;
						while (count_value < current_layer.splat_output.splat.Count)
						{
							preterrain.splat[current_layer.splat_output.splat[count_value]] = current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
							count_value++;
						}
					}
					else
					{
						if (current_layer.output == layer_output_enum.grass)
						{
							count_value = 0;
							while (count_value < current_layer.grass_output.grass.Count)
							{
								preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
								count_value++;
							}
						}
					}
				}
			}
		}
		else if (output == condition_output_enum.min)
		{
			// Mirrors the max branch: a pass needs input × strength strictly below the current
			// value.
			if (!(filter_input * filter.strength >= filter_value))
			{
				if (current_layer.output == layer_output_enum.heightmap)
				{
					filter_value = filter_input * filter.strength * subfilter_value;
				}
				else
				{
					filter_value = filter_input;
				}
				if (current_layer.output == layer_output_enum.color)
				{
					count_value = 0;
					while (count_value < 3)
					{
						preterrain.splat[count_value] = image[count_value] * (current_layer.strength * filter.strength * subfilter_value);
						count_value++;
					}
				}
				else
				{
					if (current_layer.output == layer_output_enum.splat)
					{
						count_value = 0;
						while (count_value < current_layer.splat_output.splat.Count)
						{
							preterrain.splat[current_layer.splat_output.splat[count_value]] = current_layer.splat_output.splat_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
							count_value++;
						}
					}
					else
					{
						if (current_layer.output == layer_output_enum.grass)
						{
							count_value = 0;
							while (count_value < current_layer.grass_output.grass.Count)
							{
								preterrain.grass[current_layer.grass_output.grass[count_value].prototypeindex] = current_layer.grass_output.grass_calc[count_value] * (current_layer.strength * filter.strength * subfilter_value);
								count_value++;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Computes one subfilter's source value into distort1 and runs it through the subfilter's
	/// curves. In strength mode it then changes subfilter_value. In smooth or lerp mode it blends
	/// filter_input with the stored neighbour samples.
	/// </summary>
	public virtual void calc_subfilter_value(filter_class filter, subfilter_class subfilter, float counter_y, float x)
	{
		float distort1 = 0;
		// The random draw happens on every call, whatever the type, so each subfilter advances
		// Unity's random sequence once.
		float distort2 = UnityEngine.Random.Range(0f, 1f);
		float distort1part1 = default(float);
		float distort2part1 = default(float);
		Color image = default(Color);
		int indexer = default(int);
		condition_type_enum type = subfilter.type;
		if (type == condition_type_enum.RandomRange)
		{
			// Both range ends are included. range_count counts the samples that fall inside.
			if (!(random_range < subfilter.range_start) && !(random_range > subfilter.range_end))
			{
				distort1 = distort2;
				subfilter.range_count = subfilter.range_count + 1;
			}
		}
		else
		{
			if (type == condition_type_enum.Random)
			{
				distort1 = distort2;
			}
			else
			{
				if (type == condition_type_enum.Height)
				{
					distort1 = height;
				}
				else
				{
					if (type == condition_type_enum.Steepness)
					{
						distort1 = degree / 90f;
					}
					else
					{
						if (type == condition_type_enum.Always)
						{
							distort1 = subfilter.curve_position;
						}
						else
						{
							if (type == condition_type_enum.Image)
							{
								image = calc_image_value(subfilter.preimage, layer_x, layer_y);
								if (subfilter.preimage.output)
								{
									distort1 = subfilter.preimage.output_pos;
									// For tree layers with from_tree, the image colour times
									// strength goes to tree_color. Only Normal curves are applied
									// to those channels.
									if (current_layer.output == layer_output_enum.tree)
									{
										if (subfilter.from_tree)
										{
											tree_color[0] = image[0] * subfilter.strength;
											tree_color[1] = image[1] * subfilter.strength;
											tree_color[2] = image[2] * subfilter.strength;
											indexer = 0;
											while (indexer < subfilter.precurve_list.Count)
											{
												curve_type_enum type2 = subfilter.precurve_list[indexer].type;
												if (type2 == curve_type_enum.Normal)
												{
													tree_color[0] = subfilter.precurve_list[indexer].curve.Evaluate(tree_color[0]);
													tree_color[1] = subfilter.precurve_list[indexer].curve.Evaluate(tree_color[1]);
													tree_color[2] = subfilter.precurve_list[indexer].curve.Evaluate(tree_color[2]);
												}
												indexer++;
											}
										}
									}
								}
							}
							else
							{
								// MaxCount skips the curves and modes. Once output_count reaches
								// output_max, it forces subfilter_value to 0. It counts the sample
								// whenever subfilter_value is at least output_count_min. Types
								// handled nowhere above leave distort1 at 0.
								if (type == condition_type_enum.MaxCount)
								{
									if (subfilter.output_count >= subfilter.output_max)
									{
										subfilter_value = 0;
									}
									if (!(subfilter_value < subfilter.output_count_min))
									{
										subfilter.output_count = subfilter.output_count + 1;
									}
									return;
								}
							}
						}
					}
				}
			}
		}
		indexer = 0;
		// This is the same curve chain as in calc_filter_value: Normal remaps, Random adds scaled
		// noise, and Perlin adds (2n-1)·a, or n·a in abs mode.
		while (indexer < subfilter.precurve_list.Count)
		{
			curve_type_enum type2 = subfilter.precurve_list[indexer].type;
			if (type2 == curve_type_enum.Normal)
			{
				distort1 = subfilter.precurve_list[indexer].curve.Evaluate(distort1);
			}
			else
			{
				if (type2 == curve_type_enum.Random)
				{
					distort1part1 = subfilter.precurve_list[indexer].curve.Evaluate(distort1);
					if (!subfilter.precurve_list[indexer].abs)
					{
						distort1 += UnityEngine.Random.Range(-distort1part1, distort1part1);
					}
					else
					{
						distort1 += UnityEngine.Random.Range(0f, distort1part1);
					}
				}
				else
				{
					if (type2 == curve_type_enum.Perlin)
					{
						distort2part1 = subfilter.precurve_list[indexer].curve.Evaluate(distort1);
						distort1part1 = perlin_noise(prelayer.x, prelayer.counter_y, subfilter.precurve_list[indexer].offset.x, subfilter.precurve_list[indexer].offset.y, subfilter.precurve_list[indexer].frequency, subfilter.precurve_list[indexer].detail, subfilter.precurve_list[indexer].detail_strength) * distort2part1;
						if (!subfilter.precurve_list[indexer].abs)
						{
							distort1 += distort1part1 * 2f - distort2part1;
						}
						else
						{
							distort1 += distort1part1;
						}
					}
				}
			}
			indexer++;
		}
		// Smooth and lerp blend the current input with stored samples, using t = 1 - distort1.
		// With distort1 = 1 the stored value wins, and with 0 the current value is kept. For
		// example, lerp from 0.2 to 0.6 with distort1 0.5 and strength 1 gives 0.4.
		if (subfilter.mode != subfilter_mode_enum.strength)
		{
			float x2 = filter_input;
			float y2 = filter_input;
			int index = (int)((x - prelayer.prearea.area.xMin) / prelayer.prearea.step.x);
			// The horizontal neighbour is used only when the current column is within step.x of
			// last_pos_x.
			if (!(Mathf.Abs(index - filter.last_pos_x) > prelayer.prearea.step.x))
			{
				if (subfilter.mode == subfilter_mode_enum.smooth)
				{
					x2 = Mathf.SmoothStep(filter.last_value_x[0], x2, 1f - distort1) * subfilter.strength;
				}
				if (subfilter.mode == subfilter_mode_enum.lerp)
				{
					x2 = Mathf.Lerp(filter.last_value_x[0], x2, 1f - distort1) * subfilter.strength;
				}
			}
			indexer = 0;
			// The row neighbour is used only when the position, snapped to the heightmap grid and
			// one conversion step further in y, lies in the rect of the terrain whose index
			// matches preterrain.index.
			while (indexer < terrains.Count)
			{
				if (terrains[indexer].rect.Contains(new Vector2(Mathf.Round(x / preterrain.heightmap_conversion.x) * preterrain.heightmap_conversion.x, counter_y + preterrain.heightmap_conversion.y)) && indexer == preterrain.index)
				{
					if (subfilter.mode == subfilter_mode_enum.smooth)
					{
						y2 = Mathf.SmoothStep(filter.last_value_y[index], y2, 1f - distort1) * subfilter.strength;
					}
					else
					{
						if (subfilter.mode == subfilter_mode_enum.lerp)
						{
							y2 = Mathf.Lerp(filter.last_value_y[index], y2, 1f - distort1) * subfilter.strength;
						}
					}
				}
				indexer++;
			}
			// If neither condition held, x2 and y2 both stay equal to filter_input, so the average
			// leaves it unchanged.
			filter_input = (x2 + y2) / 2f;
		}
		else
		{
			subfilter_output_enum output = subfilter.output;
			if (output == subfilter_output_enum.add)
			{
				subfilter_value += distort1 * subfilter.strength;
			}
			else
			{
				if (output == subfilter_output_enum.subtract)
				{
					subfilter_value -= distort1 * subfilter.strength;
				}
				else
				{
					if (output == subfilter_output_enum.min)
					{
						if (!(distort1 * subfilter.strength >= subfilter_value))
						{
							// On a pass, min and max blend toward the scaled value. For example,
							// strength 0.5, current 1 and distort1 0.4 give 0.2 + 0.5 = 0.7.
							subfilter_value = distort1 * subfilter.strength + subfilter_value * (1f - subfilter.strength);
						}
					}
					else
					{
						if (output == subfilter_output_enum.max)
						{
							if (!(distort1 * subfilter.strength <= subfilter_value))
							{
								subfilter_value = distort1 * subfilter.strength + subfilter_value * (1f - subfilter.strength);
							}
						}
						else
						{
							if (output == subfilter_output_enum.average)
							{
								// Average divides each share by the number of subfilters on the
								// filter.
								subfilter_value += distort1 * subfilter.strength / filter.presubfilter.subfilter_index.Count;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a layer position to a pixel of the selected raw file and clamps it. It reads two bytes
	/// there and stores the result, scaled to 0–1, in raw.output_pos. The clamped pixel is left in
	/// h_local_x and h_local_y.
	/// </summary>
	public virtual void calc_raw_value(raw_class raw, float local_x, float local_y)
	{
		// In Terrain list mode the file follows preterrain.index_old. It falls back to the first
		// file when preterrain.index is past the end of the list.
		if (raw.raw_list_mode == list_condition_enum.Terrain)
		{
			if (preterrain.index > raw.file_index.Count - 1)
			{
				raw.raw_number = 0;
			}
			else
			{
				raw.raw_number = preterrain.index_old;
			}
		}
		if (raw.raw_number > raw.file_index.Count - 1)
		{
			raw.raw_number = 0;
		}
		Vector2 pixel = default(Vector2);
		float plusx = 0;
		float plusy = 0;
		float multix = 1;
		float multiy = 1;
		// Flipping mirrors a pixel by negating it and adding resolution - 1. For example, with
		// resolution 513, pixel 10 becomes 502.
		if (raw.flip_x)
		{
			multix = -1;
			plusx = raw_files[raw.file_index[raw.raw_number]].resolution - 1;
		}
		if (raw.flip_y)
		{
			multiy = -1;
			plusy = raw_files[raw.file_index[raw.raw_number]].resolution - 1;
		}
		if (raw.raw_mode == image_mode_enum.MultiTerrain)
		{
			float tileoffset_x = default(float);
			// Each tile starts (resolution - 1) / tiles × tile index pixels in. For example,
			// resolution 1025, 4 tiles and tile 2 give 512.
			tileoffset_x = (raw_files[raw.file_index[raw.raw_number]].resolution - 1) / preterrain.tiles.x * preterrain.tile_x;
			float tileoffset_y = default(float);
			tileoffset_y = (raw_files[raw.file_index[raw.raw_number]].resolution - 1) / preterrain.tiles.y * preterrain.tile_z;
			pixel.x = Mathf.Round((((local_x / raw.conversion_step.x + tileoffset_x) * multix - raw.tile_offset_x + plusx) / raw.tile_x));
			pixel.y = Mathf.Round((((local_y / raw.conversion_step.y + tileoffset_y) * multiy - raw.tile_offset_y + plusy) / raw.tile_y));
		}
		else
		{
			if (raw.raw_mode == image_mode_enum.Area)
			{
				// Area mode measures from the area's old origin, and the remaining mode uses the
				// local position as given. All modes then apply tile offset and tile scale.
				pixel.x = Mathf.Round((((local_x - prelayer.prearea.area_old.x) / raw.conversion_step.x * multix - raw.tile_offset_x + plusx) / raw.tile_x));
				pixel.y = Mathf.Round((((local_y - prelayer.prearea.area_old.y) / raw.conversion_step.y * multiy - raw.tile_offset_y + plusy) / raw.tile_y));
			}
			else
			{
				pixel.x = Mathf.Round((((local_x) / raw.conversion_step.x * multix - raw.tile_offset_x + plusx) / raw.tile_x));
				pixel.y = Mathf.Round((((local_y) / raw.conversion_step.y * multiy - raw.tile_offset_y + plusy) / raw.tile_y));
			}
		}
		if (raw.rotation)
		{
			// Rotation turns the pixel about the file centre, expressed in conversion-step units.
			pixel = calc_rotation_pixel(pixel.x, pixel.y, raw_files[raw.file_index[raw.raw_number]].resolution / 2 / raw.conversion_step.x, raw_files[raw.file_index[raw.raw_number]].resolution / 2 / raw.conversion_step.y, raw.rotation_value);
		}
		h_local_x = (int)pixel.x;
		h_local_y = (int)pixel.y;
		// Clamping to 0..resolution-1 makes out-of-range positions read edge pixels.
		if (h_local_y < 0)
		{
			h_local_y = 0;
		}
		if (h_local_y > raw_files[raw.file_index[raw.raw_number]].resolution - 1)
		{
			h_local_y = raw_files[raw.file_index[raw.raw_number]].resolution - 1;
		}
		if (h_local_x < 0)
		{
			h_local_x = 0;
		}
		if (h_local_x > raw_files[raw.file_index[raw.raw_number]].resolution - 1)
		{
			h_local_x = raw_files[raw.file_index[raw.raw_number]].resolution - 1;
		}
		// Pixels are two bytes each, stored row by row. For example, resolution 513 at x 3, y 2
		// gives 2·513·2 + 6 = 2058.
		int position = h_local_y * raw_files[raw.file_index[raw.raw_number]].resolution * 2 + h_local_x * 2;
		// Mac files store the high byte first and Windows files the low byte first. Dividing by
		// 65535 maps the 16-bit value to 0–1. Any other mode leaves output_pos as it was.
		if (raw_files[raw.file_index[raw.raw_number]].mode == raw_mode_enum.Mac)
		{
			raw.output_pos = (raw_files[raw.file_index[raw.raw_number]].bytes[position] * 256f + raw_files[raw.file_index[raw.raw_number]].bytes[position + 1]) / 65535f;
		}
		else
		{
			if (raw_files[raw.file_index[raw.raw_number]].mode == raw_mode_enum.Windows)
			{
				raw.output_pos = (raw_files[raw.file_index[raw.raw_number]].bytes[position] + raw_files[raw.file_index[raw.raw_number]].bytes[position + 1] * 256f) / 65535f;
			}
		}
	}

	public virtual float calc_pixel_edge(Texture2D texture, int local_x, int local_y, int radius, Color color)
	{
		return 0;
	}
}
