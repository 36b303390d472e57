/*
 * Scans a prelayer's rectangular area row by row from the top down. At each sample point it finds
 * the terrain under the point, reads its height, angle and normal, and runs each layer's filters.
 * The result goes into the heightmap, splat or colour accumulators, grass detail, tree instances
 * or instantiated objects. Work is sliced across calls: a batch of rows, or an early pause after
 * many placed objects, ends a call, and the resume point is kept in prelayer3.y and break_x_value.
 * An object that owns a prelayer pushes that prelayer onto prelayer_stack, and a finished child
 * pops back to its parent. When the root area is done, terrains are applied, optional export files
 * are written, and the pass moves on to the next terrain or ends.
 */
using UnityEngine;

public partial class terraincomposer_save : MonoBehaviour
{
	/// <summary>
	/// Returns 2 only after the root area's last row has been passed and that terrain pass has been
	/// wrapped up. Every other exit returns 0: end of a row batch, a pause after many objects, a
	/// nested prelayer push or pop, or generate_error. prelayer3 is the prelayer being scanned,
	/// while the batch bound, the row step and some jitter ranges are read from this.prelayer, the
	/// current top of prelayer_stack.
	/// </summary>
	public virtual int generate_output(prelayer_class prelayer3)
	{
		// Rows run downward starting at prelayer3.y, which holds the row saved by the previous
		// call (or the area top set when a child prelayer is pushed).
		prelayer3.counter_y = prelayer3.y;
		
		// Bounds one call to a batch of rows. With y 100, step 1 and generate_step 2, rows 100, 99
		// and 98 are processed and the loop ends when counter_y drops to 97.
		while (prelayer3.counter_y >= prelayer3.y - (generate_step * this.prelayer.prearea.step.y))
		{
			generate_call_time = Time.realtimeSinceStartup;
			// y is the batch's starting row, not counter_y; the on_row test below uses it.
			float y = prelayer3.y;
			
			// Dropping below yMin means every row of this area has been processed.
			if (prelayer3.counter_y < prelayer3.prearea.area.yMin)
			{
				// More than one stack entry means a child prelayer spawned by an object has
				// finished. Popping it and pointing this.prelayer back at the new stack top lets
				// the parent continue from the x and y it saved before the push.
				if (prelayer_stack.Count > 1)
				{
					if (line_output)
					{
						line_generate (prelayer3.index);
					}
					
					prelayer_stack.RemoveAt(prelayer_stack.Count - 1);
					prelayer = prelayers[prelayer_stack[prelayer_stack.Count - 1]];
					return 0;
				}
				
				// In world mode a single scan covers every terrain, so all of them are applied at
				// once. Otherwise only the current terrain is applied, and generation is switched
				// off when it is the last index.
				if (generate_world_mode)
				{
					generate = false;
					
					for (int i = 0; i < terrains.Count; i++)
					{
						terrain_apply (terrains[i]);
					}
				}
				else
				{
					if (prelayer3.count_terrain >= (terrains.Count - 1))
					{
						generate = false;
					}
					
					terrain_apply (terrains[prelayer3.count_terrain]);
				}
				
				// The export texture was filled pixel by pixel during the scan. Here it is
				// uploaded with Apply and written to export_path. With several terrains the
				// terrain index is appended, for example export_file "map" and terrain 2 give
				// "map_2". The texture is then resized to 0 by 0, which drops its pixel data
				// before the next terrain.
				if (button_export)
				{
					export_texture.Apply ();
					export_name = export_file;
					
					if (terrains.Count > 1)
					{
						export_name = export_name + "_" + prelayer.count_terrain;
					}
					
					export_texture_to_file (export_path, export_name, export_texture);
					
					if (settings.colormap)
					{
						// With colour or normal map auto-assign on, script_base.preterrain is
						// pointed at the terrain that was just exported.
						if (settings.colormap_auto_assign || settings.normalmap_auto_assign)
						{
							script_base.preterrain = script_base.terrains[prelayer3.count_terrain];
						}
					}
					
					export_texture.Resize (0, 0);
					export_texture.Apply ();
				}
				
				// generate_time is the elapsed real time since generate_time_start. It is also
				// refreshed at the end of every batch.
				generate_time = Time.realtimeSinceStartup - generate_time_start;
				
				// If generation is still on, count_terrain advances. If find_terrain succeeds,
				// that terrain becomes preterrain and its pass is started; otherwise generation
				// ends. A finished run calls set_neighbor(1).
				if (generate)
				{
					prelayer3.count_terrain++;
					
					if (find_terrain ())
					{
						preterrain = terrains[prelayer3.count_terrain];
						generate_terrain_start ();
					}
					else
					{
						generate = false;
					}
				}
				else
				{
					set_neighbor (1);
				}
				
				if (!generate && line_output)
				{
					line_generate (0);
				}
				
				return 2;
			}
			
			// In world mode, or for any prelayer whose index is above 0, each terrain's on_row
			// flag records whether its rect contains the point at its own area x and the batch's
			// starting row.
			if (generate_world_mode || prelayer3.index > 0)
			{
				for (int i = 0; i < terrains.Count; i++)
				{
					if (terrains[i].rect.Contains (new Vector2 (terrains[i].prearea.area.x, y)))
					{
						terrains[i].on_row = true;
					}
					else
					{
						terrains[i].on_row = false;
					}
				}
			}
			
			// break_x_value is 0 on a fresh row. After a pause it is the offset of the next
			// unprocessed column, so the row resumes rather than repeating columns.
			prelayer3.x = prelayer3.prearea.area.x + prelayer3.break_x_value;
			
			// xMax is inclusive. With area x 0, xMax 10 and step 2.5, the points 0, 2.5, 5, 7.5
			// and 10 are visited.
			for (; prelayer3.x <= prelayer3.prearea.area.xMax; prelayer3.x = prelayer3.x + prelayer3.prearea.step.x)
			{
				if (generate_error)
				{
					generate = false;
					return 0;
				}
				
				float pos_x = prelayer3.x;
				
				float pos_y = prelayer3.counter_y;
				bool is_map_outside = false;
				
				// The first terrain whose rect contains the point becomes preterrain, and points
				// covered by no terrain are skipped. Outside these modes preterrain keeps the
				// terrain already selected.
				if (generate_world_mode || prelayer3.index > 0)
				{
					is_map_outside = true;
					
					for (int i = 0; i < terrains.Count; i++)
					{
						if (terrains[i].rect.Contains (new Vector2 (pos_x, pos_y)))
						{
							is_map_outside = false;
							preterrain = terrains[i];
							break;
						}
					}
				}
				
				if (is_map_outside)
				{
					continue;
				}
				else
				{
					// local_x and local_y are the unrotated terrain-local coordinates, used later
					// for rotation-map lookups. The _rot pair is taken after rotating the world
					// point about the area center by rotation.y, and it drives every terrain
					// sample and map index.
					local_x = pos_x - preterrain.rect.x;
					local_y = pos_y - preterrain.rect.y;
					
					
					if (prelayer3.prearea.rotation_active)
					{
						Vector2 rotated = calc_rotation_pixel (pos_x, pos_y, prelayer3.prearea.center.x, prelayer3.prearea.center.y, prelayer3.prearea.rotation.y);
						
						pos_x = rotated.x;
						pos_y = rotated.y;
					}
					
					local_x_rot = pos_x - preterrain.rect.x;
					local_y_rot = pos_y - preterrain.rect.y;
					
					// Normally the slope, the height and optionally the normal come from the
					// terrain itself. The slice tool instead samples height from
					// slice_tool_terrain.
					if (!slice_tool_active)
					{
						if (!only_heightmap)
						{
							degree = calc_terrain_angle (preterrain, local_x_rot, local_y_rot, settings.smooth_angle);
							// GetHeight takes sample indices, so the local position is divided by
							// heightmap_conversion (units per sample) and truncated. Dividing by
							// size.y gives a height relative to the terrain's full height, 0 at
							// the base.
							height = (preterrain.terrain.terrainData.GetHeight ((int)(local_x_rot / preterrain.heightmap_conversion.x), (int)(local_y_rot / preterrain.heightmap_conversion.y)) / preterrain.size.y);
						}
						if (measure_normal)
						{
							normal = preterrain.terrain.terrainData.GetInterpolatedNormal (local_x_rot / preterrain.size.x, local_y_rot / preterrain.size.z);
						}
					}
					else
					{
						// The point is shifted by slice_tool_offset into the slice terrain's space
						// and normalised by its size. Points outside slice_tool_rect get
						// slice_tool_min_height.
						if (slice_tool_rect.Contains (new Vector2 (pos_x - slice_tool_offset.x, pos_y - slice_tool_offset.y)))
						{
							height = (slice_tool_terrain.terrainData.GetInterpolatedHeight ((pos_x - slice_tool_terrain.transform.position.x - slice_tool_offset.x) / slice_tool_terrain.terrainData.size.x, (pos_y - slice_tool_terrain.transform.position.z - slice_tool_offset.y) / slice_tool_terrain.terrainData.size.z) / slice_tool_terrain.terrainData.size.y);
						}
						else
						{
							height = slice_tool_min_height;
						}
					}
					
					random_range = Random.Range (0f, 1000f);
					
					if (color_output || splat_output)
					{
						// Rounds to the nearest splat texel and clamps it to 0..resolution-1. With
						// resolution 512, conversion 2 and local_x_rot 1023.5, 511.75 rounds to
						// 512 and is clamped to 511.
						map_x = (int)Mathf.Round (local_x_rot / preterrain.splatmap_conversion.x);
						map_y = (int)Mathf.Round (local_y_rot / preterrain.splatmap_conversion.y);
					
						if (map_y > (preterrain.splatmap_resolution - 1))
						{
							map_y = (int)(preterrain.splatmap_resolution - 1);
						}
						else
						{
							if (map_y < 0)
							{
								map_y = 0;
							}
						}
						
						
						if (map_x > (preterrain.splatmap_resolution - 1))
						{
							map_x = (int)(preterrain.splatmap_resolution - 1);
						}
						else
						{
							if (map_x < 0)
							{
								map_x = 0;
							}
						}
					}
					
					if (grass_output)
					{
						// Same rounding and clamping as the splat indices, but against
						// detail_resolution.
						detailmap_x = (int)(Mathf.Round (local_x_rot / preterrain.detailmap_conversion.x));
						detailmap_y = (int)(Mathf.Round (local_y_rot / preterrain.detailmap_conversion.y));
					
						if (detailmap_y > (preterrain.detail_resolution - 1))
						{
							detailmap_y = (int)(preterrain.detail_resolution - 1);
						}
						else
						{
							if (detailmap_y < 0)
							{
								detailmap_y = 0;
							}
						}
						
						
						if (detailmap_x > (preterrain.detail_resolution - 1))
						{
							detailmap_x = (int)(preterrain.detail_resolution - 1);
						}
						else
						{
							if (detailmap_x < 0)
							{
								detailmap_x = 0;
							}
						}
					}
					
					if (heightmap_output)
					{
						// Same rounding, clamped to heightmap_resolution-1. The _old copies keep
						// the unclamped indices of the previous point.
						heightmap_x = (int)Mathf.Round (local_x_rot / preterrain.heightmap_conversion.x);
						heightmap_y = (int)Mathf.Round (local_y_rot / preterrain.heightmap_conversion.y);
						
						if ((heightmap_x_old == heightmap_x) && (heightmap_y_old == heightmap_y))
						{
							Debug.Log ("Hit");
						}
						
						heightmap_x_old = heightmap_x;
						heightmap_y_old = heightmap_y;
						
						if (heightmap_y > (preterrain.heightmap_resolution - 1))
						{
							heightmap_y = (int)(preterrain.heightmap_resolution - 1);
						}
						else
						{
							if (heightmap_y < 0)
							{
								heightmap_y = 0;
							}
						}
						
						
						if (heightmap_x > (preterrain.heightmap_resolution - 1))
						{
							heightmap_x = (int)(preterrain.heightmap_resolution - 1);
						}
						else
						{
							if (heightmap_x < 0)
							{
								heightmap_x = 0;
							}
						}
					}
					
					for (int layer_index = 0; layer_index < prelayer3.layer.Count; layer_index++)
					{
						current_layer = prelayer3.layer[layer_index];
						// Both filter fields are reset for every layer, so one layer's filter
						// result never carries into the next.
						filter_value = 0;
						filter_strength = 1;
						
						//Heightmap
						if (current_layer.output == layer_output_enum.heightmap)
						{
							// Snaps the layer position to the grid point of the map the layer
							// writes, as the index times its conversion. For example, map_x 511
							// with conversion 2 gives 1022. Tree and object layers keep the exact
							// rotated position.
							layer_x = heightmap_x * preterrain.heightmap_conversion.x;
							layer_y = heightmap_y * preterrain.heightmap_conversion.y;
						}
						else
						{
							//Color, Splat
							if (current_layer.output == layer_output_enum.color || current_layer.output == layer_output_enum.splat)
							{
								layer_x = map_x * preterrain.splatmap_conversion.x;
								layer_y = map_y * preterrain.splatmap_conversion.y;
							}
							else
							{
								//Grass
								if (current_layer.output == layer_output_enum.grass)
								{
									layer_x = detailmap_x * preterrain.detailmap_conversion.x;
									layer_y = detailmap_y * preterrain.detailmap_conversion.y;
								}
								else
								{
									layer_x = local_x_rot;
									layer_y = local_y_rot;
								}
							}
						}

						// The filters are called with y before x on the rotated world position.
						// Everything after this reads filter_value, subfilter_value and
						// filter_strength, which were reset above.
						for (int n = 0; n < current_layer.prefilter.filter_index.Count; n++)
						{
							calc_filter_value (filter[current_layer.prefilter.filter_index[n]], pos_y, pos_x);
						}

						if (current_layer.output == layer_output_enum.tree)
						{
							// A tree needs a positive product of subfilter_value and strength. It
							// also keeps at least one step from the low x edge and from the far z
							// edge of the terrain.
							if (subfilter_value * current_layer.strength <= 0)
							{
								continue;
							}
							
							
							if (!(local_x_rot >= prelayer3.prearea.step.x))
							{
								continue;
							}
							
							if (!(local_y_rot <= preterrain.size.z - prelayer3.prearea.step.y))
							{
								continue;
							}
							
							
							if (current_layer.tree_output.tree.Count == 0)
							{
								continue;
							}
							
							TreeInstance treeinstance = default(TreeInstance);
							
							bool place_tree = true;
							
							// The layer's curve maps filter_value to a tree slot, which is then
							// clamped. With 3 trees, a curve value of 0.6 gives floor(1.8) = 1,
							// and 1.0 gives 3, which is clamped to 2.
							int tree_index = Mathf.FloorToInt (current_layer.tree_output.tree_value.curve.Evaluate (filter_value) * current_layer.tree_output.tree.Count);
							
							if (tree_index > current_layer.tree_output.tree.Count - 1)
							{
								tree_index = current_layer.tree_output.tree.Count - 1;
							}
							
							
							if (tree_index < 0)
							{
								tree_index = 0;
							}
							
							tree_class treeClass = current_layer.tree_output.tree[tree_index];
							treeinstance.prototypeIndex = treeClass.prototypeindex;
							random_range2 = Random.value;
							// Random.value is compared with a placement chance. With
							// resolution_density on, the chance is divided by the square of
							// resolution times resolution_density_conversion. A chance of 0.8 with
							// that product at 2 becomes 0.2.
							if (settings.resolution_density)
							{
								if (!(random_range2 <= subfilter_value * current_layer.strength * filter_strength / (prelayer3.prearea.resolution * settings.resolution_density_conversion * (prelayer3.prearea.resolution * settings.resolution_density_conversion))))
								{
									continue;
								}
							}
							else
							{
								if (!(random_range2 <= subfilter_value * current_layer.strength * filter_strength))
								{
									continue;
								}
							}
							
							// filter_value is zeroed and rebuilt from this tree's own filters, and
							// the size below uses that result rather than the layer's.
							filter_value = 0;
							
							for (int x = 0; x < treeClass.prefilter.filter_index.Count; x++)
							{
								calc_filter_value (filter[treeClass.prefilter.filter_index[x]], pos_y, pos_x);
							}
							
							// Height is lerped by filter_value, and the width band follows the
							// same fraction, widened by unlink times height_offset and clamped to
							// width_start..width_end. Example: height 2..6 and filter 0.5 give
							// offset 2 and height 4. Then width 1..3 with unlink 0.1 gives a band
							// of 1.8..2.2.
							float height_range = treeClass.height_end - treeClass.height_start;
							float height_offset = (height_range * filter_value);
							float tree_height = height_offset + treeClass.height_start;
							float height_factor = height_offset / height_range;
							float width_range = treeClass.width_end - treeClass.width_start;
							float width_min = (width_range * height_factor) - treeClass.unlink * height_offset + treeClass.width_start;
							
							if (!(width_min >= treeClass.width_start))
							{
								width_min = treeClass.width_start;
							}
							
							float width_max = (width_range * height_factor) + treeClass.unlink * height_offset + treeClass.width_start;
							
							if (!(width_max <= treeClass.width_end))
							{
								width_max = treeClass.width_end;
							}
							
							float value = Random.Range (width_min, width_max);
							// The chosen width becomes both the x and the z scale.
							scale = new Vector3 (value, tree_height, value);
							float offset_x = 0;
							float offset_z = 0;
							
							// Jitter of up to half a step in each direction keeps trees off a
							// visible grid.
							if (treeClass.random_position)
							{
								offset_x = Random.Range (-prelayer3.prearea.step.x / 2, this.prelayer.prearea.step.x / 2);
								offset_z = Random.Range (-prelayer3.prearea.step.y / 2, this.prelayer.prearea.step.y / 2);
							}
							
							// Terrain height is sampled at the jittered point. position stays in
							// terrain-local units until it is normalised for the TreeInstance.
							float terrain_height = preterrain.terrain.terrainData.GetInterpolatedHeight ((local_x_rot + offset_x) / preterrain.size.x, (local_y_rot + offset_z) / preterrain.size.z);
							position = new Vector3 (local_x_rot + offset_x, terrain_height, local_y_rot + offset_z);
							
							
							// The spacing check runs only when a wider level than This is chosen
							// or a minimum distance is set. check_object_distance is given a
							// placed list, while object_info carries the candidate's position and
							// spacing settings.
							if (treeClass.distance_level != distance_level_enum.This || treeClass.min_distance.x != 0 || treeClass.min_distance.z != 0 || treeClass.min_distance.y != 0)
							{
								object_info.position = position;
								object_info.min_distance = treeClass.min_distance;
								
								if (treeClass.distance_include_scale)
								{
									object_info.min_distance = new Vector3 (object_info.min_distance.x * scale.x, object_info.min_distance.y * scale.y, object_info.min_distance.z * scale.z);
								}
								
								if (treeClass.distance_include_scale_group)
								{
									object_info.min_distance = object_info.min_distance * current_layer.tree_output.scale;
								}
								
								
								object_info.distance_rotation = treeClass.distance_rotation_mode;
								object_info.distance_mode = treeClass.distance_mode;
								
								distance_level_enum tree_distance_level = treeClass.distance_level;
								
								// The distance level picks which placed list is checked: the
								// tree's own list, the layer's, the prelayer's, or the global
								// list.
								if (tree_distance_level == distance_level_enum.This)
								{
									place_tree = check_object_distance(treeClass.objects_placed);
								}
								else
								{
									if (tree_distance_level == distance_level_enum.Layer)
									{
										place_tree = check_object_distance(current_layer.objects_placed);
									}
									else
									{
										if (tree_distance_level == distance_level_enum.LayerLevel)
										{
											place_tree = check_object_distance(prelayer3.objects_placed);
										}
										else
										{
											if (tree_distance_level == distance_level_enum.Global)
											{
												place_tree = check_object_distance(objects_placed);
											}
										}
									}
								}
								
							}
							
							if (place_tree)
							{
								// TreeInstance positions are fractions of the terrain size, so
								// each local coordinate is divided by the matching size axis.
								treeinstance.position = new Vector3 (position.x / preterrain.size.x, position.y / preterrain.size.y, position.z / preterrain.size.z);
								
								if (!(treeClass.precolor_range.color_range.Count == 0))
								{
									// The colour range is picked by the curve applied to
									// subfilter_value and clamped to the last entry. A random
									// colour is then taken between its start and end.
									int color_index = Mathf.FloorToInt (treeClass.precolor_range.color_range_value.curve.Evaluate (subfilter_value) * treeClass.precolor_range.color_range.Count);
									
									if (color_index > treeClass.precolor_range.color_range.Count - 1)
									{
										color_index = treeClass.precolor_range.color_range.Count - 1;
									}
									
									color_range_class colorRange = treeClass.precolor_range.color_range[color_index];
									tree_color = random_color_from_range (colorRange.color_start, colorRange.color_end);
								}
								
								// Without colour ranges, tree_color keeps whatever value it last
								// held.
								treeinstance.color = tree_color;
								treeinstance.lightmapColor = tree_color;
								// The group scale of the tree output multiplies both scales. The
								// placed counters of the tree and the output increase once per
								// instance.
								treeinstance.heightScale = scale.y * current_layer.tree_output.scale;
								treeinstance.widthScale = scale.x * current_layer.tree_output.scale;
								preterrain.tree_instances.Add (treeinstance);
								treeClass.placed = treeClass.placed + 1;
								this.prelayer.layer[layer_index].tree_output.placed = this.prelayer.layer[layer_index].tree_output.placed + 1;
							}
						}
						else if (current_layer.output == layer_output_enum.grass)
						{
							// When the product is not positive, no grass is added, but the grass
							// buffer is still cleared below.
							if ((subfilter_value * current_layer.strength <= 0))
							{
								
							}
							else
							{
								int grass_index;
								
								if (settings.resolution_density)
								{
									grass_index = 0;
									
									for (; grass_index < preterrain.grass.Length; grass_index++)
									{
										// Each grass prototype's pending amount, times
										// grass_density, is added to the detail cell and truncated
										// to int. With resolution_density on, it is divided by the
										// squared resolution factor as for trees.
										preterrain.grass_detail[grass_index].detail[detailmap_y, detailmap_x] = (int)(preterrain.grass_detail[grass_index].detail[detailmap_y, detailmap_x] + preterrain.grass[grass_index] * settings.grass_density / (prelayer3.prearea.resolution * settings.resolution_density_conversion * (prelayer3.prearea.resolution * settings.resolution_density_conversion)));
									}
									
								}
								else
								{
									grass_index = 0;
									
									for (; grass_index < preterrain.grass.Length; grass_index++)
									{
										preterrain.grass_detail[grass_index].detail[detailmap_y, detailmap_x] = (int)(preterrain.grass_detail[grass_index].detail[detailmap_y, detailmap_x] + preterrain.grass[grass_index] * settings.grass_density);
									}
								}
							}
							
							// preterrain.grass is emptied after every grass layer, so amounts
							// never accumulate across layers or points.
							this.count_value = 0;
							
							for (; this.count_value < preterrain.grass.Length; this.count_value++)
							{
								preterrain.grass[this.count_value] = 0;
							}
						}
						else if (current_layer.output == layer_output_enum.@object)
						{
							// Same gating as trees, with filter_strength included in the product.
							if (subfilter_value * current_layer.strength * filter_strength <= 0)
							{
								continue;
							}
							
							if (!(local_x_rot >= prelayer3.prearea.step.x))
							{
								continue;
							}
							
							if (!(local_y_rot <= preterrain.size.z - prelayer3.prearea.step.y))
							{
								continue;
							}
							
							if (current_layer.object_output.@object.Count == 0)
							{
								continue;
							}
							
							
							// Line placement spawns nothing. When the red channel of the line
							// image matches the first line's colour, the point, with terrain
							// height, is stored in the referenced output's line list. The slot
							// index is the blue channel times 255.
							if (current_layer.object_output.object_mode == object_mode_enum.LinePlacement)
							{
								Color pixel = calc_image_value (current_layer.object_output.line_placement.preimage, local_x_rot, local_y_rot);
								
								if (pixel [0] == current_layer.object_output.line_placement.line_list[0].color [0])
								{
									if (current_layer.object_output.placed_reference != null)
									{
										height_interpolated = preterrain.terrain.terrainData.GetInterpolatedHeight (local_x_rot / preterrain.size.x, local_y_rot / preterrain.size.z);
										current_layer.object_output.placed_reference.line_placement.line_list[0].points[(int)(pixel [2] * 255)] = new Vector3 (pos_x, height_interpolated, pos_y);
									}
								}
								continue;
							}
							
							// An object slot is chosen by the curve and clamped in the same way as
							// tree slots.
							int object_index = Mathf.FloorToInt (current_layer.object_output.object_value.curve.Evaluate (filter_value) * current_layer.object_output.@object.Count);
							
							if (object_index > current_layer.object_output.@object.Count - 1)
							{
								object_index = current_layer.object_output.@object.Count - 1;
							}
							
							
							if (object_index < 0)
							{
								object_index = 0;
							}
							
							object_class objectClass = current_layer.object_output.@object[object_index];
							
							// With place_maximum on, the object stops spawning once
							// placed_prelayer reaches place_max.
							if (objectClass.place_maximum )
							{
								if (objectClass.placed_prelayer >= objectClass.place_max)
								{
									continue;
								}
							}
							
							if (!objectClass.object1)
							{
								continue;
							}
							
							// The same probability test as for trees: a random 0..1 value against
							// strength times filters, optionally divided by the squared resolution
							// factor.
							random_range2 = Random.Range (0, 1f);
							
							if (settings.resolution_density)
							{
								if (!(random_range2 <= subfilter_value * current_layer.strength * filter_strength / (prelayer3.prearea.resolution * settings.resolution_density_conversion * (prelayer3.prearea.resolution * settings.resolution_density_conversion))))
								{
									continue;
								}
							}
							else
							{
								if (!(random_range2 <= subfilter_value * current_layer.strength * filter_strength))
								{
									continue;
								}
							}
							
							
							
							bool place_object = true;
							Vector3 object_rotation = default(Vector3);
							
							// Objects use world x and z from the rotated point. y stays at the
							// offset's y unless terrain_height is set.
							position = new Vector3 (pos_x, 0, pos_y);
							
							Vector3 position_offset = new Vector3 ();
							Vector3 position_start = objectClass.position_start;
							Vector3 position_end = objectClass.position_end;
							
							// Each axis gets a random offset between position_start and
							// position_end. random_position adds up to half a step of jitter on x
							// and z.
							position_offset.x = Random.Range (position_start.x, position_end.x);
							position_offset.y = Random.Range (position_start.y, position_end.y);
							position_offset.z = Random.Range (position_start.z, position_end.z);
							
							if (objectClass.random_position)
							{
								position_offset.x = position_offset.x + Random.Range (-prelayer3.prearea.step.x / 2, this.prelayer.prearea.step.x / 2);
								position_offset.z = position_offset.z + Random.Range (-prelayer3.prearea.step.y / 2, this.prelayer.prearea.step.y / 2);
							}
							
							position = position + position_offset;
							
							// The terrain normal's x and z are scaled to two thirds, which lessens
							// the tilt. 90 degrees are then added to the x angle of its look
							// rotation.
							if (objectClass.terrain_rotate)
							{
								Vector3 terrain_normal = preterrain.terrain.terrainData.GetInterpolatedNormal ((local_x_rot + position_offset.x) / preterrain.size.x, (local_y_rot + position_offset.z) / preterrain.size.z);
								terrain_normal.x = terrain_normal.x / 3 * 2;
								terrain_normal.z = terrain_normal.z / 3 * 2;
								
								object_rotation = Quaternion.LookRotation (terrain_normal).eulerAngles;
								object_rotation.x = object_rotation.x + 90;
							}
							
							// Without rotation maps, a random angle per axis within
							// rotation_start..rotation_end, plus parent_rotation, is added.
							// Otherwise only y is taken from the map, and the layer map wins over
							// the object's own map. Maps are sampled at the unrotated local
							// position.
							if (!objectClass.rotation_map.active && !current_layer.object_output.rotation_map.active)
							{
								object_rotation.x = object_rotation.x + Random.Range (objectClass.rotation_start[0], objectClass.rotation_end[0]);
								object_rotation.y = object_rotation.y + Random.Range (objectClass.rotation_start[1], objectClass.rotation_end[1]);
								object_rotation.z = object_rotation.z + Random.Range (objectClass.rotation_start[2], objectClass.rotation_end[2]);
								object_rotation = object_rotation + objectClass.parent_rotation;
							}
							else
							{
								Color rotation_value = default(Color);
								
								if (current_layer.object_output.rotation_map.active)
								{
									rotation_value = calc_image_value (current_layer.object_output.rotation_map.preimage, local_x, local_y);
									object_rotation.y = current_layer.object_output.rotation_map.calc_rotation (rotation_value);
								}
								else
								{
									rotation_value = calc_image_value (objectClass.rotation_map.preimage, local_x, local_y);
									object_rotation.y = objectClass.rotation_map.calc_rotation (rotation_value);
								}
							}
							
							if (objectClass.look_at_parent)
							{
								// Turns the object around y so it faces the area center.
								object_rotation.y = Quaternion.LookRotation (new Vector3 (prelayer3.prearea.area.center.x, 0, prelayer3.prearea.area.center.y) - position).eulerAngles.y;
							}
							
							// Snaps each axis whose step is not zero to the nearest multiple of
							// that step. For example, y 47 with step 90 rounds 0.52 to 1 and gives
							// 90.
							if (objectClass.rotation_steps)
							{
								if (objectClass.rotation_step.x != 0)
								{
									object_rotation.x = Mathf.Round (object_rotation.x / objectClass.rotation_step.x) * objectClass.rotation_step.x;
								}
								
								if (objectClass.rotation_step.y != 0)
								{
									object_rotation.y = Mathf.Round (object_rotation.y / objectClass.rotation_step.y) * objectClass.rotation_step.y;
								}
								
								if (objectClass.rotation_step.z != 0)
								{
									object_rotation.z = Mathf.Round (object_rotation.z / objectClass.rotation_step.z) * objectClass.rotation_step.z;
								}
							}
							
							
							if (current_layer.object_output.group_rotation)
							{
								// check_object_rotate looks for a previously placed object of this
								// layer within the rotation distances. When one is found (not -1),
								// its rotation is copied so neighbours share an orientation.
								int rotation_index = check_object_rotate (current_layer.object_output.objects_placed, 
								                                          current_layer.object_output.objects_placed_rot, 
								                                          position, 
								                                          (int)(current_layer.object_output.min_distance_x_rot), 
								                                          (int)(current_layer.object_output.min_distance_z_rot));
								
								if (rotation_index != -1)
								{
									object_rotation = current_layer.object_output.objects_placed_rot[rotation_index];
									
									if (current_layer.object_output.group_rotation_steps)
									{
										if (current_layer.object_output.group_rotation_step.x != 0)
										{
											// Adds a random whole number of steps. With step 90,
											// Random.Range(0, 4) is rounded to 0..4, giving 0 to
											// 360 degrees in 90-degree steps.
											object_rotation.x = object_rotation.x + Mathf.Round (Random.Range (0, 360 / current_layer.object_output.group_rotation_step.x)) * current_layer.object_output.group_rotation_step.x;
										}
										
										if (current_layer.object_output.group_rotation_step.y != 0)
										{
											object_rotation.y = object_rotation.y + Mathf.Round (Random.Range (0, 360 / current_layer.object_output.group_rotation_step.y)) * current_layer.object_output.group_rotation_step.y;
										}
										
										if (current_layer.object_output.group_rotation_step.z != 0)
										{
											object_rotation.z = object_rotation.z + Mathf.Round (Random.Range (0, 360 / current_layer.object_output.group_rotation_step.z)) * current_layer.object_output.group_rotation_step.z;
										}
									}
								}
							}
							
							if (objectClass.terrain_height)
							{
								// Places the object on the terrain surface in world space: the
								// sampled height plus the terrain's y position plus the y offset.
								height_interpolated = preterrain.terrain.terrainData.GetInterpolatedHeight ((local_x_rot + position_offset.x) / preterrain.size.x, (local_y_rot + position_offset.z) / preterrain.size.z);
								position.y = (height_interpolated + preterrain.terrain.transform.position.y + position_offset.y);
							}
							
							// x scale is random. y and z are centred at the same fraction of their
							// ranges, with a spread of plus or minus unlink times scale_offset_x,
							// clamped to their start..end. Example: x 1..3 picks 2, so the
							// fraction is 0.5. With y 2..4, unlink_y 0 forces y to 3, while 0.5
							// allows 2.5..3.5.
							scale.x = Random.Range (objectClass.scale_start.x, objectClass.scale_end.x);
							float scale_range_x = objectClass.scale_end.x - objectClass.scale_start.x;
							float scale_offset_x = scale.x - objectClass.scale_start.x;
							float scale_factor = scale_offset_x / scale_range_x;
							float scale_range_y = objectClass.scale_end.y - objectClass.scale_start.y;
							float scale_min_y = (scale_range_y * scale_factor - objectClass.unlink_y * scale_offset_x + objectClass.scale_start.y);
							
							if (!(scale_min_y >= objectClass.scale_start.y))
							{
								scale_min_y = objectClass.scale_start.y;
							}
							
							float scale_max_y = (scale_range_y * scale_factor + objectClass.unlink_y * scale_offset_x + objectClass.scale_start.y);
							
							if (!(scale_max_y <= objectClass.scale_end.y))
							{
								scale_max_y = objectClass.scale_end.y;
							}
							
							scale.y = Random.Range (scale_min_y, scale_max_y);
							float scale_range_z = objectClass.scale_end.z - objectClass.scale_start.z;
							float scale_min_z = (scale_range_z * scale_factor - objectClass.unlink_z * scale_offset_x + objectClass.scale_start.z);
							
							if (!(scale_min_z >= objectClass.scale_start.z))
							{
								scale_min_z = objectClass.scale_start.z;
							}
							
							float scale_max_z = (scale_range_z * scale_factor + objectClass.unlink_z * scale_offset_x + objectClass.scale_start.z);
							
							
							if (!(scale_max_z <= objectClass.scale_end.z))
							{
								scale_max_z = objectClass.scale_end.z;
							}
							scale.z = Random.Range (scale_min_z, scale_max_z);
							
							
							// Spacing is checked as for trees, now with rotation. It uses the
							// scale before the output's group scale is applied on the next step.
							if (objectClass.distance_level != distance_level_enum.This || objectClass.min_distance.x != 0 || objectClass.min_distance.z != 0 || objectClass.min_distance.y != 0)
							{
								object_info.position = position;
								object_info.rotation = object_rotation;
								object_info.min_distance = objectClass.min_distance;
								
								if (objectClass.distance_include_scale)
								{
									object_info.min_distance = new Vector3 (object_info.min_distance.x * scale.x, object_info.min_distance.y * scale.y, object_info.min_distance.z * scale.z);
								}
								
								if (objectClass.distance_include_scale_group)
								{
									object_info.min_distance = object_info.min_distance * current_layer.object_output.scale;
								}
								
								object_info.distance_rotation = objectClass.distance_rotation_mode;
								object_info.distance_mode = objectClass.distance_mode;
								distance_level_enum object_distance_level = objectClass.distance_level;

								switch (object_distance_level)
								{
								case distance_level_enum.This:
									place_object = check_object_distance (objectClass.objects_placed);
									break;
								case distance_level_enum.Layer:
									place_object = check_object_distance (current_layer.objects_placed);
									break;
								case distance_level_enum.LayerLevel:
									place_object = check_object_distance (prelayer3.objects_placed);
									break;
								case distance_level_enum.Global:
									place_object = check_object_distance (objects_placed);
									break;
								}
							}

							// The output's group scale multiplies the final scale after the
							// spacing check.
							scale = scale * current_layer.object_output.scale;

							if (place_object)
							{
								GameObject placed_object = (GameObject) Instantiate(objectClass.object1, position, Quaternion.Euler (object_rotation));
								placed_object.transform.localScale = scale;
								int material_index = 0;
								
								if (objectClass.object_material.active)
								{
									// set_material returns the material index that selects the
									// combine group for this object.
									material_index = objectClass.object_material.set_material (placed_object, 0);
								}
								
								// With mesh_combine set, objects go under a shared
								// Combine_Children parent for each material. A new parent starts
								// when the count reaches mesh_combine, or at the first placement
								// in a prelayer when combine_total is off. With mesh_combine 50,
								// the 51st object opens a second group.
								if (objectClass.mesh_combine != 0)
								{
									if (objectClass.object_material.combine_count[material_index] >= objectClass.mesh_combine || (!objectClass.combine_total && objectClass.placed_prelayer == 0))
									{
										objectClass.object_material.combine_count[material_index] = 0;
									}
									
									if (objectClass.object_material.combine_count[material_index] == 0)
									{
										// A "_mat" index suffix keeps the parent names apart when
										// the object has several materials.
										string name_suffix = string.Empty;
										
										if (objectClass.object_material.material.Count > 1)
										{
											name_suffix = "_mat" + material_index;
										}
										
										objectClass.object_material.combine_parent[material_index] = (GameObject) Instantiate(Combine_Children);
										
										if (objectClass.combine_parent_name == string.Empty)
										{
											objectClass.object_material.combine_parent[material_index].name = (objectClass.object1.name + name_suffix);
										}
										else
										{
											objectClass.object_material.combine_parent[material_index].name = (objectClass.combine_parent_name + name_suffix);
										}
										
										objectClass.object_material.combine_parent[material_index].transform.parent = objectClass.parent;
									}
									
									placed_object.transform.parent = objectClass.object_material.combine_parent[material_index].transform;
								}
								else
								{
									placed_object.transform.parent = objectClass.parent;
								}
								// The combine count rises even when combining is off.
								objectClass.object_material.combine_count[material_index] ++;
								placed_object.name = objectClass.object1.name + "_" + objectClass.placed;
								
								// Positions, and rotations for group_rotation, are recorded only
								// when the layer has more than one object. These lists feed
								// check_object_rotate.
								if (current_layer.object_output.@object.Count>1)
								{
									current_layer.object_output.objects_placed.Add (position);
									
									if (current_layer.object_output.group_rotation)
									{
										current_layer.object_output.objects_placed_rot.Add (object_rotation);
									}
								}
								// row_object_count drives the pause below. object2 holds the last
								// instance placed.
								objectClass.placed = objectClass.placed + 1;
								objectClass.placed_prelayer = objectClass.placed_prelayer + 1;
								current_layer.object_output.placed = current_layer.object_output.placed + 1;
								row_object_count++;
								objectClass.object2 = placed_object;
								// An object that owns an active prelayer starts a nested scan. The
								// parent's resume point is saved first. The next column is used
								// when it still lies within xMax; otherwise the next row is used
								// with break_x_value 0.
								if (objectClass.prelayer_created && prelayers[objectClass.prelayer_index].prearea.active)
								{
									set_object_child (objectClass, object_rotation);
									prelayer3.x = prelayer3.x + prelayer3.prearea.step.x;
									prelayer3.y = prelayer3.counter_y;
									
									if (!(prelayer3.x > this.prelayer.prearea.area.xMax))
									{
										prelayer3.break_x_value = prelayer3.x - prelayer3.prearea.area.x;
									}
									else
									{
										
										prelayer3.y = prelayer3.y - prelayer3.prearea.step.y;
										prelayer3.break_x_value = 0;
									}
									// The child becomes the stack top and this.prelayer. Its area
									// is placed at the object, offset by twice area_old's x and y,
									// and scaled by the object's x and z scale.
									prelayer_stack.Add (objectClass.prelayer_index);
									this.prelayer = prelayers[prelayer_stack[prelayer_stack.Count - 1]];
									this.prelayer.prearea.area.x = position.x + this.prelayer.prearea.area_old.x * 2;
									this.prelayer.prearea.area.y = position.z + this.prelayer.prearea.area_old.y * 2;
									this.prelayer.prearea.area.width = this.prelayer.prearea.area_old.width * scale.x;
									this.prelayer.prearea.area.height = this.prelayer.prearea.area_old.height * scale.z;
									
									// A non-zero y rotation enables rotated sampling of the child
									// area around the object's position.
									if (!(object_rotation.y == 0))
									{
										this.prelayer.prearea.rotation = object_rotation;
										this.prelayer.prearea.rotation_active = true;
									}
									
									// The child's step is set to half the diagonal of step_old.
									// For example, step_old (2, 2) gives sqrt(8)/2, about 1.414,
									// on both axes.
									this.prelayer.prearea.step.y = Mathf.Sqrt (Mathf.Pow (this.prelayer.prearea.step_old.x, 2) + Mathf.Pow (this.prelayer.prearea.step_old.y, 2)) / 2;
									this.prelayer.prearea.step.x = this.prelayer.prearea.step.y;
									this.prelayer.prearea.center = new Vector2 (position.x, position.z);
									// The child starts at its top row, and returning 0 ends this
									// call with the child on top of the stack.
									this.prelayer.y = this.prelayer.prearea.area.yMax;
									return 0;
								}
							}
						}
						else if (current_layer.output == layer_output_enum.heightmap)
						{
							{
								// Heightmap layers add filter_value times strength to the clamped
								// sample, so several layers sum.
								preterrain.heights[heightmap_y, heightmap_x] = preterrain.heights[heightmap_y, heightmap_x] + filter_value * current_layer.strength;
							}
						}
						
						// Colour and splat layers accumulate per-texture weights into splat_layer.
						if (current_layer.output == layer_output_enum.color || current_layer.output == layer_output_enum.splat)
						{
							bool stitched = false;
							
							// With stitching on, the last splat row copies the alphas from row 0
							// of the terrain one texel further along z. The column is scaled by
							// the resolution ratio.
							if (current_layer.stitch)
							{
								if (map_y == (preterrain.splatmap_resolution - 1))
								{
									for (int i = 0; i < terrains.Count; i++)
									{
										if (terrains[i].rect.Contains (new Vector2 (preterrain.rect.center.x, pos_y + preterrain.splatmap_conversion.y)))
										{
											
											if (i == preterrain.index)
											{
												continue;
											}
											
											count_value = 0;
											
											for (; count_value < preterrain.splat_length; count_value++)
											{
												preterrain.splat_layer[count_value] = get_terrain_alpha (terrains[i], (int)(map_x * (terrains[i].splatmap_resolution / preterrain.splatmap_resolution)), 0, count_value);
											}
											
											stitched = true;
											
											break;
										}
									}
								}
								else
								{
									// On the first column, the alphas are copied from the last
									// column of the terrain one texel further back along x.
									if (map_x == 0)
									{
										for (int i = 0; i < terrains.Count; i++)
										{
											
											if (i == preterrain.index)
											{
												continue;
											}
											
											if (terrains[i].rect.Contains (new Vector2 (pos_x - preterrain.splatmap_conversion.x, preterrain.rect.center.y)))
											{
												count_value = 0;
												
												for (; count_value < preterrain.splat_length; count_value++)
												{
													preterrain.splat_layer[count_value] = get_terrain_alpha (terrains[i], (int)(terrains[i].splatmap_resolution - 1), (int)(map_y * (terrains[i].splatmap_resolution / preterrain.splatmap_resolution)), count_value);
												}
												
												stitched = true;
												
												break;
											}
										}
									}
								}
							}
							
							// Unstitched points add this layer's splat values to splat_layer.
							// splat is then zeroed for the next layer.
							if (!stitched)
							{
								count_value = 0;
						
								for (; count_value < preterrain.splat.Length; count_value++)
								{
									preterrain.splat_layer[count_value] = preterrain.splat_layer[count_value] + preterrain.splat[count_value];
								}
							}
							
							count_value = 0;
							
							for (; count_value < preterrain.splat.Length; count_value++)
							{
								preterrain.splat[count_value] = 0;
							}
						}
					}
					
					if (button_export)
					{
						// Export pixels take RGB from the first three splat_layer entries and
						// clear them. Alpha is left at 0.
						Color pixel = default(Color);
						
						if (color_output || splat_output)
						{
							count_value = 0;
							
							for (; count_value < 3; preterrain.splat_layer[count_value] = 0, count_value++)
							{
								pixel[count_value] = preterrain.splat_layer[count_value];
							}
						}
						
						if (heightmap_output)
						{
							// convert_16to8_bit fills byte_hi and byte_lo. They go into green and
							// blue, and into export_bytes as two bytes per sample, high byte
							// first, row-major.
							convert_16to8_bit (preterrain.heights[heightmap_y, heightmap_x]);
							pixel [0] = 0;
							pixel [1] = byte_hi * 1f / 255f;
							pixel [2] = byte_lo * 1f / 255f;
							pixel [3] = 0;
							// Byte offset is (x + y * resolution) * 2. With resolution 513, x 3
							// and y 2 this gives 2058 for the high byte and 2059 for the low byte.
							export_bytes[(heightmap_x * 2 + heightmap_y * (int)preterrain.heightmap_resolution * 2)] = (byte)(byte_hi);
							export_bytes[(heightmap_x * 2 + 1 + heightmap_y * (int)preterrain.heightmap_resolution * 2)] = (byte)(byte_lo);
						}
						
						// The pixel is written at the heightmap sample when exporting a heightmap,
						// otherwise at the splat texel.
						export_texture.SetPixel (heightmap_output ? heightmap_x : map_x, heightmap_output ? heightmap_y : map_y, pixel);
					}
					else
					{
						Color pixel = default(Color);
						
						// Every four splat_layer entries form the RGBA of one alpha texture pixel.
						// Integer division means 8 entries fill two textures. Entries are cleared
						// as they are copied.
						int splat_count = preterrain.splat_layer.Length / 4;
						
						for (int i = 0; i < splat_count; i++)
						{
							count_value = 0;
							
							for (; count_value < 4; preterrain.splat_layer[i * 4 + count_value] = 0, count_value++)
							{
								pixel[count_value] = preterrain.splat_layer[i * 4 + count_value];
							}
							
							preterrain.splat_alpha[i].SetPixel (map_x, map_y, pixel);
						}
					}
					
					// After more than break_x_step objects on one row, the next column's offset
					// and the current row are saved and the call returns. This spreads heavy
					// instantiation over several calls.
					if (row_object_count > break_x_step)
					{
						prelayer3.break_x_value = (pos_x - prelayer3.prearea.area.x + prelayer3.prearea.step.x);
						row_object_count = 0;
						
						break_x = true;
						prelayer3.y = prelayer3.counter_y;
						return 0;
					}
				} 
			}
			
			// A finished row clears the pause state and moves down one step of this.prelayer.
			break_x = false;
			prelayer3.break_x_value = 0;
			
			row_object_count = 0;
			prelayer3.counter_y = prelayer3.counter_y - this.prelayer.prearea.step.y;
		}
		
		// Saving counter_y lets the next call start at the first row not yet processed.
		prelayer3.y = prelayer3.counter_y;
		generate_time = Time.realtimeSinceStartup - generate_time_start;
		return 0;
	}
}
