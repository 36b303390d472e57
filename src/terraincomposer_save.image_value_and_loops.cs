/*
 * Samples filter images into a colour and output value, and walks the prelayer → layer → prefilter
 * → filter → subfilter tree to apply housekeeping commands. loop_prelayer turns a command string
 * into flags and walks every prelayer and layer. It calls loop_prefilter for each tree's prefilter
 * and for the layer's prefilter; loop_prefilter then walks the filters and subfilters that the
 * prefilter indexes in the shared filter and subfilter lists. The walk shares state through
 * instance fields rather than parameters: count_prelayer, count_layer, count_tree and call_from
 * are set by the outer loop and read by the inner one. calc_image_value likewise reads preterrain,
 * prelayer and current_layer, which must already be set when it is called. For the fix and info
 * commands, the link flags and counters are cleared first, set while walking, and the unlinked
 * entries are erased at the end, so that order matters.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System;

public partial class terraincomposer_save : MonoBehaviour
{
	#region calc
	/// <summary>
	/// Maps local coordinates to a pixel of the selected image, samples it and tints it by
	/// image_color. It returns the tinted colour, and as a side effect leaves the filter's result
	/// in preimage.output and preimage.output_pos, which colour ranges or edge blur may overwrite.
	/// </summary>
	public virtual Color calc_image_value(image_class preimage, float local_x, float local_y)
	{
		// In Terrain list mode the image follows the terrain: image_number becomes
		// preterrain.index_old, unless preterrain.index is past the last image, in which case it
		// falls back to image 0.
		if (preimage.image_list_mode == list_condition_enum.Terrain)
			if (preterrain.index > preimage.image.Count - 1)
				preimage.image_number = 0;
			else
				preimage.image_number = preterrain.index_old;
		
		// Keeps image_number in range in every mode, e.g. with 3 images a stored number of 5
		// becomes 0.
		if (preimage.image_number > preimage.image.Count - 1)
			preimage.image_number = 0;
		
		// An empty image slot returns black at once, without touching output or output_pos.
		if (preimage.image[preimage.image_number] == null)
			return new Color(0, 0, 0);
		
		float offset_x = 0;
		float offset_y = 0;
		
		// A flip multiplies the coordinate by -1 and adds the image width or height, so the
		// mirrored coordinate stays positive, e.g. width 256 and x 10 give -10 + 256 = 246.
		float flip_x = 1;
		float flip_y = 1;
		
		Color preimage1 = new Color();
		float output = new float();
		// The area's image offset is removed before any mode-specific mapping, so it shifts the
		// image in all three modes.
		local_x -= prelayer.prearea.image_offset.x;
		local_y -= prelayer.prearea.image_offset.y;
		Vector2 calc_pixel = new Vector2();
		
		if (preimage.flip_x)
		{
			flip_x = -1;
			offset_x = preimage.image[preimage.image_number].width;
		}
		if (preimage.flip_y)
		{
			flip_y = -1;
			offset_y = preimage.image[preimage.image_number].height;
		}
		
		// Terrain mode converts local units to pixels with conversion_step, then applies the tile
		// offset and divides by the tile count, rounded. E.g. local_x 100, conversion_step.x 2, no
		// tiling or flip gives pixel 50.
		if (preimage.image_mode == image_mode_enum.Terrain)
		{
			calc_pixel.x = Mathf.Round(((local_x / preimage.conversion_step.x) * flip_x - preimage.tile_offset_x + offset_x) / preimage.tile_x);
			calc_pixel.y = Mathf.Round(((local_y / preimage.conversion_step.y) * flip_y - preimage.tile_offset_y + offset_y) / preimage.tile_y);
		}
		else if (preimage.image_mode == image_mode_enum.MultiTerrain)
		{
			// MultiTerrain mode adds this terrain's block of the image: the image span divided by
			// the number of tiles, times the terrain's tile position. E.g. width 513 over 2 tiles
			// gives 256 pixels per tile, so tile_x 1 starts at pixel 256.
			float multi_block_x = (preimage.image[preimage.image_number].width - 1) / preterrain.tiles.x * preterrain.tile_x;
			float multi_block_y = (preimage.image[preimage.image_number].height - 1) / preterrain.tiles.y * preterrain.tile_z;
			
			calc_pixel.x = Mathf.Round((((local_x / preimage.conversion_step.x) + multi_block_x) * flip_x - preimage.tile_offset_x + offset_x) / preimage.tile_x);
			calc_pixel.y = Mathf.Round((((local_y / preimage.conversion_step.y) + multi_block_y) * flip_y - preimage.tile_offset_y + offset_y) / preimage.tile_y);
		}
		else
		{
			// Any other mode measures from the area's stored origin area_old and does not round,
			// so the fraction is dropped later by the int cast before GetPixel.
			calc_pixel.x = (((local_x - prelayer.prearea.area_old.x) / preimage.conversion_step.x) * flip_x - preimage.tile_offset_x + offset_x) / preimage.tile_x;
			calc_pixel.y = (((local_y - prelayer.prearea.area_old.y) / preimage.conversion_step.y) * flip_y - preimage.tile_offset_y + offset_y) / preimage.tile_y;
		}
		
		// Rotation turns the pixel around the image centre, given in local units (half the size
		// divided by conversion_step).
		if (preimage.rotation)
			calc_pixel = calc_rotation_pixel(calc_pixel.x, calc_pixel.y, preimage.image[preimage.image_number].width / 2 / preimage.conversion_step.x, preimage.image[preimage.image_number].height / 2 / preimage.conversion_step.y, preimage.rotation_value);
		
		// With clamp on, a pixel outside 0..width or 0..height gives black. The !(x >= 0) form
		// also rejects NaN. Without clamp, out-of-range coordinates go to GetPixel, which follows
		// the texture's wrap mode.
		bool clamp_value = true;
		if (preimage.clamp)
		{
			// clamp
			if (calc_pixel.x > preimage.image[preimage.image_number].width || !(calc_pixel.x >= 0))
				clamp_value = false;
			if (calc_pixel.y > preimage.image[preimage.image_number].height || !(calc_pixel.y >= 0))
				clamp_value = false;
		}
		
		// calc pixel
		if (clamp_value)
			preimage1 = preimage.image[preimage.image_number].GetPixel((int) calc_pixel.x, (int) calc_pixel.y);
		else
			preimage1 = Color.black;
		
		// The tint multiplies each channel, alpha included.
		preimage1 *= preimage.image_color;
		
		// output
		preimage.output = true;
		// Unless a colour range or edge blur replaces it, the filter value is the red channel of
		// the tinted pixel.
		preimage.output_pos = preimage1[0];
		
		// color len
		if (!preimage.edge_blur || current_layer.output != layer_output_enum.splat)
		{
			// color output
			if (preimage.precolor_range.color_range.Count > 0)
			{
				// Once ranges exist, output stays false unless some range matches. The loop never
				// breaks, so when several ranges match, the last match wins.
				preimage.output = false;
				// count_color_range is an instance field, not a local, so any other use of it
				// during this loop shares the value.
				count_color_range = 0;
				while (count_color_range < preimage.precolor_range.color_range.Count)
				{
					Color color_start = preimage.precolor_range.color_range[count_color_range].color_start;
					Color color_end = preimage.precolor_range.color_range[count_color_range].color_end;
					
					// Free mode takes the range's own output. Select mode looks up a select_value
					// of the current layer's output kind at the range's select_output. For a splat
					// layer with no splats, or an output kind not listed, output keeps its
					// previous value.
					if (preimage.select_mode == select_mode_enum.free)
						output = preimage.precolor_range.color_range[count_color_range].output;
					else
					{
						if (current_layer.output == layer_output_enum.color)
							output = current_layer.color_output.precolor_range[0].color_range_value.select_value[preimage.precolor_range.color_range[count_color_range].select_output];
						else if (current_layer.output == layer_output_enum.splat)
						{
							if (current_layer.splat_output.splat.Count > 0)
								output = current_layer.splat_output.splat_value.select_value[preimage.precolor_range.color_range[count_color_range].select_output];
						}
						else if (current_layer.output == layer_output_enum.tree)
							output = current_layer.tree_output.tree_value.select_value[preimage.precolor_range.color_range[count_color_range].select_output];
						else if (current_layer.output == layer_output_enum.grass)
							output = current_layer.grass_output.grass_value.select_value[preimage.precolor_range.color_range[count_color_range].select_output];
						else if (current_layer.output == layer_output_enum.@object)
							output = current_layer.object_output.object_value.select_value[preimage.precolor_range.color_range[count_color_range].select_output];
					}
					
					// A one-colour range tests equality with color_start and, on a match, outputs
					// the plain output value. When inverted, it instead matches every pixel that
					// differs from color_start.
					if (preimage.precolor_range.color_range[count_color_range].one_color)
					{
						if (preimage.precolor_range.color_range[count_color_range].color_start == preimage1 && !preimage.precolor_range.color_range[count_color_range].invert)
						{
							preimage.output_pos = output;
							preimage.output = true;
						}
						else if (preimage.precolor_range.color_range[count_color_range].invert && preimage.precolor_range.color_range[count_color_range].color_start != preimage1)
						{
							preimage.output_pos = output;
							preimage.output = true;
						}
					}
					else
					if (color_in_range(preimage1, color_start, color_end))
					{
						if (!preimage.precolor_range.color_range[count_color_range].invert)
						{
							preimage.output_pos = (preimage.precolor_range.color_range[count_color_range].precurve.curve.Evaluate(calc_color_pos(preimage1, color_start, color_end)));
							preimage.output = true;
						}
					}
					else if (preimage.precolor_range.color_range[count_color_range].invert)
					{
						preimage.output_pos = preimage.precolor_range.color_range[count_color_range].precurve.curve.Evaluate(calc_color_pos(preimage1, color_start, color_end));
						preimage.output = true;
					}
					// Advance to the next colour range.
					count_color_range++;
				}
			}
		}
		else
		{
			// color edge blur output
			float edge_blur_output = 0;
			
			// Edge blur runs only for splat layers: it examines a square block of radius*2+1
			// pixels around the sample, e.g. radius 2 gives a 5×5 block of 25 pixels.
			float calc_pixel_off = preimage.edge_blur_radius;
			
			// block calc
			float pixel_size_len = calc_pixel_off * 2 + 1;
			
			// Moves from the sample to the block's lower-left corner.
			calc_pixel.x = calc_pixel.x - calc_pixel_off;
			calc_pixel.y = calc_pixel.y - calc_pixel_off;
			
			// Near an edge the corner is pulled inside and the side length loses one radius, e.g.
			// radius 2 at x 1: corner -1 becomes 0 and the side goes from 5 to 3. One length
			// serves both axes, so the block stays square.
			if (!(calc_pixel.x >= 0))
			{
				calc_pixel.x = 0;
				pixel_size_len = pixel_size_len - calc_pixel_off;
			}
			if (!(calc_pixel.y >= 0))
			{
				calc_pixel.y = 0;
				pixel_size_len = pixel_size_len - calc_pixel_off;
			}
			
			// These checks use the side length already shrunk above, so the block fits inside the
			// image before GetPixels reads it.
			if (!(calc_pixel.x <= preimage.image[preimage.image_number].width - pixel_size_len - 1))
			{
				calc_pixel.x = preimage.image[preimage.image_number].width - pixel_size_len - 1;
				pixel_size_len = pixel_size_len - calc_pixel_off;
			}
			
			if (!(calc_pixel.y <= preimage.image[preimage.image_number].height - pixel_size_len - 1))
			{
				calc_pixel.y = preimage.image[preimage.image_number].height - pixel_size_len - 1;
				pixel_size_len = pixel_size_len - calc_pixel_off;
			}
			
			// GetPixels returns side × side colours, one per block pixel; the float corner is
			// truncated to whole pixels.
			Color[] block_pixel = preimage.image[preimage.image_number].GetPixels((int) calc_pixel.x, (int) calc_pixel.y, (int) pixel_size_len, (int) pixel_size_len);
			
			// clear splat output
			for (int calc_count = 0; calc_count < current_layer.splat_output.splat_calc.Count; calc_count++)
				current_layer.splat_output.splat_calc[calc_count] = 0;
			
			// Each block pixel equal to a range's start colour adds 1/(block size) of weight. In
			// free mode it adds the range output to output_pos, which starts from the red channel
			// set earlier. In select mode it adds to the matching splat_calc slot, which was
			// zeroed just above.
			for (int len_count = 0; len_count < block_pixel.Length; len_count++)
				if (current_layer.splat_output.splat.Count > 0)
				{
					for (count_color_range = 0; count_color_range < preimage.precolor_range.color_range.Count; count_color_range++)
						if (block_pixel[len_count] == preimage.precolor_range.color_range[count_color_range].color_start)
							if (preimage.select_mode == select_mode_enum.free)
								preimage.output_pos = (preimage.output_pos + (preimage.precolor_range.color_range[count_color_range].output / (block_pixel.Length * 1f)));
							else
							{
								if (current_layer.output == layer_output_enum.splat)
								{
									// The range's select value for its splat, times the splat
									// count and truncated, picks a splat entry whose value indexes
									// splat_calc, e.g. value 0.5 with 4 splats uses splat[2].
									float output_splat_select = current_layer.splat_output.splat_value.select_value[current_layer.splat_output.splat[preimage.precolor_range.color_range[count_color_range].select_output]];
									current_layer.splat_output.splat_calc[current_layer.splat_output.splat[(int) (output_splat_select * current_layer.splat_output.splat.Count)]] = (current_layer.splat_output.splat_calc[current_layer.splat_output.splat[(int) (output_splat_select * current_layer.splat_output.splat.Count)]] + (1f / (block_pixel.Length * 1f)));
								}
							}
				}
		}
		
		// Always returns the tinted sampled colour; range and blur results are reported only
		// through the preimage fields.
		return preimage1;
	}
	#endregion
	
	#region loops
	/// <summary>
	/// Walks every prelayer and layer and applies each command whose token appears in the command
	/// string. index names the filter or subfilter to reveal, and loop_inactive extends the work to
	/// inactive layers, filters and subfilters.
	/// </summary>
	public virtual void loop_prelayer(string command, int index, bool loop_inactive)
	{
		bool pre_image_size = false;
		bool pre_clear_parents = false;
		bool pre_reset_swap_copy = false;
		bool pre_texture_resize_null = false;
		bool pre_foldout = false;
		bool pre_error = false;
		bool pre_store_last_values = false;
		bool pre_area = false;
		bool pre_unload_texture = false;
		bool pre_object_child_list = false;
		bool pre_check_measure_normal = false;
		bool pre_st = false;
		bool pre_fix = false;
		bool pre_inf = false;
		bool pre_evo = false;
		bool pre_close_all_foldout = false;
		bool pre_foldout_filter = false;
		bool pre_foldout_subfilter = false;
		bool pre_load_raw_files = false;
		bool pre_set_as_default = false;
		
		// Tokens are found by substring search, so any number can be combined in any order, e.g.
		// "(ed)(slv)" turns on both erasing inactive items and storing last values.
		if (command.IndexOf("(cmn)") != -1)
			pre_check_measure_normal = true;
		
		if (command.IndexOf("(st)") != -1)
			pre_st = true;
		
		if (command.IndexOf("(rsc") != -1)
			pre_reset_swap_copy = true;
		
		if (command.IndexOf("(ias)") != -1)
			pre_image_size = true;
		
		if (command.IndexOf("(trn)") != -1)
			pre_texture_resize_null = true;
		
		if (command.IndexOf("(ed)") != -1)
			pre_error = true;
		
		if (command.IndexOf("(slv)") != -1)
			pre_store_last_values = true;
		
		if (command.IndexOf("(ut)") != -1)
			pre_unload_texture = true;
		
		if (command.IndexOf("(ocr)") != -1)
			pre_object_child_list = true;
		
		if (command.IndexOf("(asr)") != -1)
			pre_area = true;
		
		if (command.IndexOf("(cpo)") != -1)
			pre_clear_parents = true;
		
		if (command.IndexOf("(inf)") != -1)
			pre_inf = true;
		
		if (command.IndexOf("(eho)") != -1)
			pre_evo = true;
		
		if (command.IndexOf("(caf)") != -1)
			pre_close_all_foldout = true;
		
		if (command.IndexOf("(ff)") != -1)
			pre_foldout_filter = true;
		
		if (command.IndexOf("(fs)") != -1)
			pre_foldout_subfilter = true;
		
		if (command.IndexOf("(lrf)") != -1)
			pre_load_raw_files = true;
		
		if (command.IndexOf("(sad)") != -1)
			pre_set_as_default = true;
		
		if (command.IndexOf("(fix)") != -1)
			pre_fix = true;
		
		// Fix and info modes rebuild the link bookkeeping from scratch. The walk marks each
		// referenced entry as linked and counts it, and the erase_unlinked calls at the end depend
		// on these being cleared first.
		if (pre_fix || pre_inf)
		{
			reset_link_filter();
			reset_link_subfilter();
			settings.prelayers_linked = 0;
			settings.filters_linked = 0;
			settings.subfilters_linked = 0;
		}
		
		// For (fl), the first output-kind token found, in this order, picks the layer kind. Layers
		// of that kind get foldout set to the opposite of the (true)/(false) token, and all other
		// layers are collapsed.
		layer_output_enum fol_out = new layer_output_enum();
		bool fol_true = new bool();
		if (command.IndexOf("(fl)") != -1)
		{
			if (command.IndexOf("(heightmap)") != -1)
				fol_out = layer_output_enum.heightmap;
			else if (command.IndexOf("(color)") != -1)
				fol_out = layer_output_enum.color;
			else if (command.IndexOf("(splat)") != -1)
				fol_out = layer_output_enum.splat;
			else if (command.IndexOf("(tree)") != -1)
				fol_out = layer_output_enum.tree;
			else if (command.IndexOf("(grass)") != -1)
				fol_out = layer_output_enum.grass;
			else if (command.IndexOf("(object)") != -1)
				fol_out = layer_output_enum.@object;
			
			if (command.IndexOf("(true)") != -1)
				fol_true = true;
			else if (command.IndexOf("(false)") != -1)
				fol_true = false;
			
			pre_foldout = true;
		}
		
		// count_prelayer is an instance field that loop_prefilter reads to find the current
		// prelayer, so it must be set by this loop.
		for (count_prelayer = 0; count_prelayer < prelayers.Count; count_prelayer++)
		{
			prelayer_class pl1 =  prelayers[count_prelayer];
			
			// (asr) recomputes the area resolution against the first terrain, choosing the step
			// automatically when the first prelayer's area is in Automatic mode. It then stores
			// the area and step in area_old and step_old, which image sampling and auto-scaling
			// read later.
			if (pre_area)
			{
				if (prelayers[0].prearea.resolution_mode == resolution_mode_enum.Automatic)
					select_automatic_step_resolution(terrains[0], prelayers[count_prelayer].prearea);
				
				set_area_resolution(terrains[0], prelayers[count_prelayer].prearea);
				
				prelayers[count_prelayer].prearea.area_old = prelayers[count_prelayer].prearea.area;
				prelayers[count_prelayer].prearea.step_old = prelayers[count_prelayer].prearea.step;
			}
			
			// Description groups get the same swap/copy reset and collapse as layers.
			if (pre_reset_swap_copy || pre_close_all_foldout)
			{
				for (int d_count = 0; d_count < prelayers[count_prelayer].predescription.description.Count; d_count++)
				{
					if (pre_reset_swap_copy)
					{
						prelayers[count_prelayer].predescription.description[d_count].swap_text = "S";
						prelayers[count_prelayer].predescription.description[d_count].swap_select = false;
						prelayers[count_prelayer].predescription.description[d_count].copy_select = false;
					}
					
					if (pre_close_all_foldout)
						prelayers[count_prelayer].predescription.description[d_count].foldout = false;
				}
			}
			
			if (pre_close_all_foldout)
				prelayers[count_prelayer].prearea.foldout = false;
			
			// count_layer is an instance field that loop_prefilter reads for the foldout path, so
			// it tracks this loop.
			for (count_layer = 0; count_layer < pl1.layer.Count; count_layer++)
			{
				layer_class lay1 = pl1.layer[count_layer];
				
				// Erase mode removes a layer that is inactive or whose output kind is switched off
				// globally. count_layer-- plus continue makes the loop revisit the index the next
				// layer shifts into.
				if (pre_error)
				{
					bool err = false;
					if (!lay1.active)
						err = true;
					
					if (lay1.output == layer_output_enum.color && !color_output)
						err = true;
					
					if (lay1.output == layer_output_enum.splat && !splat_output)
						err = true;
					
					if (lay1.output == layer_output_enum.tree && !tree_output)
						err = true;
					
					if (lay1.output == layer_output_enum.grass && !grass_output)
						err = true;
					
					if (lay1.output == layer_output_enum.@object && !object_output)
						err = true;
					
					if (lay1.output == layer_output_enum.heightmap && !heightmap_output)
						err = true;
					
					if (err)
					{
						erase_layer(pl1, count_layer, 0, 0, false, true, false);
						count_layer--;
						continue;
					}
					
					// Inactive colour ranges are erased, and loop_prefilter_index renumbers the
					// select_output of the layer's image filters so they keep pointing at the same
					// entries.
					if (lay1.output == layer_output_enum.color)
					{
						for (int color_count = 0; color_count < lay1.color_output.precolor_range.Count; color_count++)
						{
							for (int color_range_count = 0; color_range_count < lay1.color_output.precolor_range[color_count].color_range.Count; color_range_count++)
							{
								if (!lay1.color_output.precolor_range[color_count].color_range_value.active[color_range_count])
								{
									lay1.color_output.precolor_range[color_count].erase_color_range(color_range_count);
									loop_prefilter_index(lay1.prefilter, color_range_count);
									color_range_count--;
								}
							}
						}
					}
					else if (lay1.output == layer_output_enum.splat)
					{
						// Inactive splats are erased with the same renumbering. Splat indices that
						// remain are capped at the first terrain's last splat prototype.
						for (int color_range_count = 0; color_range_count < lay1.splat_output.splat.Count; color_range_count++)
						{
							if (!lay1.splat_output.splat_value.active[color_range_count])
							{
								lay1.splat_output.erase_splat(color_range_count);
								loop_prefilter_index(lay1.prefilter, color_range_count);
								color_range_count--;
							}
							else if (lay1.splat_output.splat[color_range_count] > terrains[0].terrain.terrainData.splatPrototypes.Length - 1)
								lay1.splat_output.splat[color_range_count] = terrains[0].terrain.terrainData.splatPrototypes.Length - 1;
						}
					}
					else if (lay1.output == layer_output_enum.grass)
					{
						// A grass entry is erased when it is inactive or its prototype index is
						// past the first terrain's detail prototypes.
						for (int grass_count = 0; grass_count < lay1.grass_output.grass_value.active.Count; grass_count++)
						{
							if (!lay1.grass_output.grass_value.active[grass_count] || lay1.grass_output.grass[grass_count].prototypeindex > terrains[0].terrain.terrainData.detailPrototypes.Length - 1)
							{
								lay1.grass_output.erase_grass(grass_count);
								loop_prefilter_index(lay1.prefilter, grass_count);
								grass_count--;
							}
						}
					}
				}
				
				// Clears swap/copy selection and the placement counters of the layer and each of
				// its trees and objects.
				if (pre_reset_swap_copy)
				{
					lay1.swap_text = "S";
					lay1.swap_select = false;
					lay1.copy_select = false;
					
					lay1.tree_output.placed = 0;
					lay1.object_output.placed = 0;
					lay1.text_placed = string.Empty;
					
					for (int tree_count = 0; tree_count < lay1.tree_output.tree.Count; tree_count++)
						lay1.tree_output.tree[tree_count].placed = 0;
					
					for (int object_count = 0; object_count < lay1.object_output.@object.Count; object_count++)
						lay1.object_output.@object[object_count].placed = 0;
				}
				
				// Collapses the layer and every tree and object panel within it.
				if (pre_close_all_foldout)
				{
					lay1.foldout = false;
					lay1.tree_output.foldout = false;
					
					for (int tree_count = 0; tree_count < lay1.tree_output.tree.Count; tree_count++)
					{
						lay1.tree_output.tree[tree_count].foldout = false;
						lay1.tree_output.tree[tree_count].scale_foldout = false;
						lay1.tree_output.tree[tree_count].distance_foldout = false;
						lay1.tree_output.tree[tree_count].data_foldout = false;
						lay1.tree_output.tree[tree_count].precolor_range.foldout = false;
					}
					
					lay1.object_output.foldout = false;
					
					for (int object_count = 0; object_count < lay1.object_output.@object.Count; object_count++)
					{
						lay1.object_output.@object[object_count].foldout = false;
						lay1.object_output.@object[object_count].data_foldout = false;
						lay1.object_output.@object[object_count].transform_foldout = false;
						lay1.object_output.@object[object_count].settings_foldout = false;
						lay1.object_output.@object[object_count].distance_foldout = false;
						lay1.object_output.@object[object_count].rotation_foldout = false;
						lay1.object_output.@object[object_count].rotation_map_foldout = false;
					}
				}
				
				// Everything below runs only for active layers, unless loop_inactive is set.
				if (lay1.active || loop_inactive)
				{
					// stitch - smooth command
					if (pre_st && lay1.active && lay1.output == layer_output_enum.heightmap)
					{
						if (lay1.stitch)
							stitch_command = true;
						if (lay1.smooth)
							smooth_command = true;
					}
					
					// (eho) records that at least one active heightmap layer exists.
					if (pre_evo && lay1.active && lay1.output == layer_output_enum.heightmap)
						heightmap_output_layer = true;
					
					if (pre_foldout)
						if (lay1.output == fol_out)
							if (fol_true)
								lay1.foldout = false;
							else
								lay1.foldout = true;
						else
							lay1.foldout = false;
					
					// In erase mode an inactive tree is removed and the prefilter indices are
					// renumbered. Otherwise the tree's inactive colour ranges are stripped.
					// call_from 1 and count_tree let loop_prefilter expand the path through this
					// tree.
					for (int tree_count = 0; tree_count < lay1.tree_output.tree.Count; tree_count++)
					{
						if (pre_error)
						{
							if (!lay1.tree_output.tree_value.active[tree_count])
							{
								lay1.tree_output.erase_tree(tree_count, this);
								loop_prefilter_index(lay1.prefilter, tree_count);
								tree_count--;
								continue;
							}
							else
								erase_deactive_color_range(lay1.tree_output.tree[tree_count].precolor_range);
						}
						
						// tree prefilter
						call_from = 1; count_tree = tree_count;
						loop_prefilter(lay1.tree_output.tree[tree_count].prefilter, index, pre_fix, pre_inf, loop_inactive, pre_image_size, pre_texture_resize_null, pre_unload_texture, pre_error, pre_store_last_values, pre_reset_swap_copy, pre_check_measure_normal, pre_close_all_foldout, pre_foldout_filter, pre_foldout_subfilter, pre_load_raw_files, pre_set_as_default);
					}
					
					// Object layers get per-object erase, link checks and parent clearing.
					if (lay1.output == layer_output_enum.@object)
					{
						for (int object_count = 0; object_count < lay1.object_output.@object.Count; object_count++)
						{
							if (pre_error && !lay1.object_output.object_value.active[object_count])
							{
								erase_object(prelayers[count_prelayer].layer[count_layer].object_output, object_count);
								loop_prefilter_index(lay1.prefilter, object_count);
								object_count--;
							}
							else
							{
								object_class preobject1 = lay1.object_output.@object[object_count];
								
								// For an object that created a prelayer, fix mode clears a
								// reference past the end of prelayers, or marks the referenced
								// prelayer linked; info mode only counts valid references. The
								// prelayer_created check guards the index.
								if (pre_fix || pre_inf)
									if (preobject1.prelayer_created)
										if (preobject1.prelayer_index > prelayers.Count - 1)
										{
											if (!pre_inf)
											{
												Debug.Log("Prelayer reference -> " + preobject1.prelayer_index + " not found, erasing reference entry...");
												preobject1.prelayer_created = false;
												preobject1.prelayer_index = -1;
											}
										}
										else
											if (!pre_inf)
												prelayers[preobject1.prelayer_index].linked = true;
											else
												settings.prelayers_linked = settings.prelayers_linked + 1;
								
								// (cpo) applies only to an active object when object output is on
								// or loop_inactive is set. (ocr) first rebuilds the child list.
								if (lay1.object_output.object_value.active[object_count])
									if (object_output || loop_inactive)
										if (pre_clear_parents)
										{
											if (pre_object_child_list)
												create_object_child_list(preobject1);
											
											// The parent comes back from GetComponentsInChildren
											// too, so its instance ID is skipped. This destroys
											// every descendant, inactive ones included, and keeps
											// the parent.
											Transform preobject = preobject1.parent;
											if (preobject && preobject1.parent_clear)
											{
												int main_id = preobject.gameObject.GetInstanceID();
												Transform[] transform_array = preobject.GetComponentsInChildren<Transform>(true);
												if (transform_array != null)
													foreach (Transform c_transform in transform_array)
														if (c_transform && c_transform.gameObject.GetInstanceID() != main_id)
															DestroyImmediate(c_transform.gameObject);
											}
										}
							}
						}
					}
					
					// layer prefilter
					call_from = 0;
					// call_from must return to 0 here, because the tree loop above left it at 1.
					loop_prefilter(lay1.prefilter, index, pre_fix, pre_inf, loop_inactive, pre_image_size, pre_texture_resize_null, pre_unload_texture, pre_error, pre_store_last_values, pre_reset_swap_copy, pre_check_measure_normal, pre_close_all_foldout, pre_foldout_filter, pre_foldout_subfilter, pre_load_raw_files, pre_set_as_default);
				}
			}
		}
		
		// After the full walk, entries that no reference marked as linked are passed to the
		// erase_unlinked methods, with pre_fix as their argument.
		if (pre_inf || pre_fix)
		{
			erase_unlinked_prelayer(pre_fix);
			erase_unlinked_filter(pre_fix);
			erase_unlinked_subfilter(pre_fix);
		}
	}
	
	/// <summary>
	/// Walks a prefilter's filter indices in the shared filter list, and then each filter's
	/// subfilter indices. Its flags mirror loop_prelayer's. It relies on count_prelayer,
	/// count_layer, count_tree and call_from already pointing at the owner, because the foldout and
	/// auto-scale steps read them.
	/// </summary>
	public virtual void loop_prefilter(prefilter_class prefilter1, int index, bool fix_database, bool info_database, bool loop_inactive, bool image_auto_scale, bool texture_resize_null, bool unload_texture, bool erase_deactive, bool store_last_values, bool reset_swap_copy, bool check_measure_normal, bool close_all_foldout, bool foldout_filter, bool foldout_subfilter, bool load_raw_files, bool set_as_default)
	{
		if (close_all_foldout)
			prefilter1.foldout = false;
		
		// count_filter is an instance field. Erasing code below decrements it so that the entry
		// shifted into the current slot is visited.
		for (count_filter = 0; count_filter < prefilter1.filter_index.Count; count_filter++)
		{
			// An index past the end of the filter list resolves to null here.
			filter_class filter_class1 = prefilter1.filter_index[count_filter] < filter.Count ? filter[prefilter1.filter_index[count_filter]] : null;
			
			// Inactive filters are erased outright. Active ones lose their inactive colour ranges
			// and curves.
			if (erase_deactive)
			{
				if (!filter_class1.active)
				{
					erase_filter(count_filter, prefilter1);
					count_filter--;
					continue;
				}
				
				erase_deactive_color_range(filter_class1.preimage.precolor_range);
				erase_deactive_animation_curve(filter_class1.precurve_list);
			}
			
			// load index
			if (fix_database || info_database)
				if (prefilter1.filter_index[count_filter] > filter.Count - 1)
				{
					Debug.Log("Filter reference -> " + prefilter1.filter_index[count_filter] + " not found, erasing reference entry...");
					
					if (!info_database)
					{
						erase_filter_reference(prefilter1, count_filter);
						count_filter--;
					}
					continue;
				}
				else
					if (filter[prefilter1.filter_index[count_filter]].linked)
					{
						Debug.Log("Filter double linked -> " + prefilter1.filter_index[count_filter]);
						
						if (fix_database)
						{
							filter.Add(new filter_class());
							filter[filter.Count - 1] = copy_filter(filter[prefilter1.filter_index[count_filter]], true);
							prefilter1.filter_index[count_filter] = filter.Count - 1;
							continue;
						}
					}
					else
					{
						filter[prefilter1.filter_index[count_filter]].linked = true;
						
						if (filter[prefilter1.filter_index[count_filter]].linked)
							settings.filters_linked = settings.filters_linked + 1;
					}
			
			// When this filter is the one asked for, every level above it is expanded so it shows:
			// description, prelayer, layer, the tree if reached through one, prefilter and filter.
			if (foldout_filter)
				if (prefilter1.filter_index[count_filter] == index)
				{
					int layer_description = get_layer_description(prelayers[count_prelayer], count_layer);
					if (layer_description != -1)
						prelayers[count_prelayer].predescription.description[layer_description].foldout = true;
					
					prelayers[count_prelayer].foldout = true;
					prelayers[count_prelayer].layer[count_layer].foldout = true;
					
					if (call_from == 1)
					{
						prelayers[count_prelayer].layer[count_layer].tree_output.foldout = true;
						prelayers[count_prelayer].layer[count_layer].tree_output.tree[count_tree].foldout = true;
					}
					
					prefilter1.foldout = true;
					filter_class1.foldout = true;
				}
			
			// Resets each of the filter's curves to its default.
			if (set_as_default)
			{
				for (int curve_count = 0; curve_count < filter_class1.precurve_list.Count; curve_count++)
					filter_class1.precurve_list[curve_count].set_as_default();
			}
			
			if (close_all_foldout)
			{
				filter_class1.foldout = false;
				filter_class1.presubfilter.foldout = false;
			}
			
			if (reset_swap_copy)
			{
				filter[prefilter1.filter_index[count_filter]].swap_text = "S";
				filter[prefilter1.filter_index[count_filter]].swap_select = false;
				filter[prefilter1.filter_index[count_filter]].copy_select = false;
			}
			
			// Any active Direction filter turns measure_normal on. Nothing here turns it off.
			if (check_measure_normal)
				if (filter_class1.active)
					if (!measure_normal && filter_class1.type == condition_type_enum.Direction)
						measure_normal = true;
			
			if (filter_class1.active || loop_inactive)
			{
				// Loading raw files drops -1 entries. It removes missing files from the raw file
				// list and from this filter, and reads existing, unloaded files into bytes before
				// auto-scaling them. A filter left with no files is erased; RemoveAt with
				// raw_load_count-- keeps the scan from skipping the next entry.
				if (filter_class1.type == condition_type_enum.RawHeightmap)
				{
					if (load_raw_files)
					{
						for (int raw_load_count = 0; raw_load_count < filter_class1.raw.file_index.Count; raw_load_count++)
						{
							if (filter_class1.raw.file_index[raw_load_count] > -1)
							{
								if (!raw_files[filter_class1.raw.file_index[raw_load_count]].loaded)
									if (!raw_files[filter_class1.raw.file_index[raw_load_count]].exists())
									{
										script_base?.erase_raw_file(filter_class1.raw.file_index[raw_load_count]);
										erase_raw_file(filter_class1.raw.file_index[raw_load_count]);
										filter_class1.raw.file_index.RemoveAt(raw_load_count);
										raw_load_count--;
										
										if (filter_class1.raw.file_index.Count == 0)
										{
											erase_filter(count_filter, prefilter1);
											count_filter--;
										}
									}
									else
									{
										raw_files[filter_class1.raw.file_index[raw_load_count]].bytes = File.ReadAllBytes(raw_files[filter_class1.raw.file_index[raw_load_count]].file);
										raw_files[filter_class1.raw.file_index[raw_load_count]].loaded = true;
										
										// auto scale
										if (count_prelayer == 0 && !prelayers[0].prearea.active)
											filter_class1.raw.set_raw_auto_scale(terrains[0], terrains[0].prearea.area_old, raw_files, raw_load_count);
										else
											filter_class1.raw.set_raw_auto_scale(terrains[0], prelayers[count_prelayer].prearea.area_old, raw_files, raw_load_count);
									}
							}
							else
							{
								filter_class1.raw.file_index.RemoveAt(raw_load_count);
								raw_load_count--;
								
								if (filter_class1.raw.file_index.Count == 0)
								{
									erase_filter(count_filter, prefilter1);
									count_filter--;
								}
							}
						}
					}
				}
				
				// image auto scale
				if (image_auto_scale && filter_class1.preimage.image_auto_scale)
					if (!prelayers[count_prelayer].prearea.active)
						filter_class1.preimage.set_image_auto_scale(terrains[0], terrains[0].prearea.area_old, 0);
					else
						filter_class1.preimage.set_image_auto_scale(terrains[0], prelayers[count_prelayer].prearea.area_old, 0);
				
				// unload textures
				if (unload_texture && filter_class1.preimage.image.Count > 0)
				{
					for (int preimage_on_count = 0; preimage_on_count < filter_class1.preimage.image.Count; preimage_on_count++)
					{
						if (filter_class1.preimage.image[preimage_on_count] != null)
							Resources.UnloadAsset(filter_class1.preimage.image[preimage_on_count]);
					}
				}
				
				// sub_strength_set is cleared here and set again if any subfilter that is walked
				// uses strength mode.
				filter_class1.sub_strength_set = false;
				// count_subfilter is an instance field and follows the same decrement-on-erase
				// rule as count_filter.
				for (count_subfilter = 0; count_subfilter < filter_class1.presubfilter.subfilter_index.Count; count_subfilter++)
				{
					// An index past the end of the subfilter list resolves to null here.
					subfilter_class subfilter_class1 = filter_class1.presubfilter.subfilter_index[count_subfilter] < subfilter.Count ? subfilter[filter_class1.presubfilter.subfilter_index[count_subfilter]] : null;
					
					// erase deactive
					if (erase_deactive)
					{
						if (!subfilter_class1.active)
						{
							erase_subfilter(count_subfilter, filter_class1.presubfilter);
							count_subfilter--;
							continue;
						}
						
						erase_deactive_animation_curve(subfilter_class1.precurve_list);
						erase_deactive_color_range(subfilter_class1.preimage.precolor_range);
					}
					
					// load index
					if (fix_database || info_database)
					{
						if (filter_class1.presubfilter.subfilter_index[count_subfilter] > subfilter.Count - 1)
						{
							Debug.Log("Subfilter reference -> " + filter_class1.presubfilter.subfilter_index[count_subfilter] + " not found, erasing reference entry...");
							
							if (!info_database)
							{
								erase_subfilter_reference(filter_class1.presubfilter, count_subfilter);
								count_subfilter--;
							}
							continue;
						}
						
						if (subfilter[filter_class1.presubfilter.subfilter_index[count_subfilter]].linked)
						{
							Debug.Log("Subfilter double linked -> " + filter_class1.presubfilter.subfilter_index[count_subfilter]);
							
							if (fix_database)
							{
								subfilter.Add(new subfilter_class());
								subfilter[subfilter.Count - 1] = copy_subfilter(subfilter[filter_class1.presubfilter.subfilter_index[count_subfilter]]);
								filter_class1.presubfilter.subfilter_index[count_subfilter] = subfilter.Count - 1;
								continue;
							}
						}
						else
						{
							subfilter[filter_class1.presubfilter.subfilter_index[count_subfilter]].linked = true;
							
							if (filter[prefilter1.filter_index[count_filter]].linked)
								settings.subfilters_linked = settings.subfilters_linked + 1;
						}
					}
					
					// foldout
					if (foldout_subfilter)
						if (filter_class1.presubfilter.subfilter_index[count_subfilter] == index)
						{
							int layer_description = get_layer_description(prelayers[count_prelayer], count_layer);
							
							if (layer_description != -1)
								prelayers[count_prelayer].predescription.description[layer_description].foldout = true;
							
							prelayers[count_prelayer].foldout = true;
							prelayers[count_prelayer].layer[count_layer].foldout = true;
							
							if (call_from == 1)
							{
								prelayers[count_prelayer].layer[count_layer].tree_output.foldout = true;
								prelayers[count_prelayer].layer[count_layer].tree_output.tree[count_tree].foldout = true;
							}
							
							prefilter1.foldout = true;
							subfilter_class1.foldout = true;
							filter_class1.foldout = true;
							filter_class1.presubfilter.foldout = true;
						}
					
					// set as default
					if (set_as_default)
					{
						// Resets the subfilter's curve and random curve to their defaults.
						subfilter_class1.precurve.set_as_default();
						subfilter_class1.prerandom_curve.set_as_default();
					}
					
					if (close_all_foldout)
						subfilter_class1.foldout = false;
					
					if (check_measure_normal)
						if (subfilter_class1.active)
							if (!measure_normal && subfilter_class1.type == condition_type_enum.Direction)
								measure_normal = true;
					
					if (reset_swap_copy)
					{
						subfilter_class1.swap_text = "S";
						subfilter_class1.swap_select = false;
						subfilter_class1.copy_select = false;
					}
					
					if (subfilter_class1.active || loop_inactive)
					{
						// image auto scale
						if (image_auto_scale)
							if (subfilter_class1.preimage.image_auto_scale)
								if (!prelayers[count_prelayer].prearea.active)
									subfilter_class1.preimage.set_image_auto_scale(terrains[0], terrains[0].prearea.area_old, 0);
								else
									subfilter_class1.preimage.set_image_auto_scale(terrains[0], prelayers[count_prelayer].prearea.area_old, 0);
						
						// set strength
						if (subfilter_class1.mode == subfilter_mode_enum.strength)
							filter_class1.sub_strength_set = true;
						
						// store last values
						if (store_last_values && subfilter_class1.mode != subfilter_mode_enum.strength)
							if (!current_filter.last_value_declared)
							{
								filter_class1.last_value_x = new float[1];
								if (generate_world_mode)
									filter_class1.last_value_y = new float[(int) (prelayers[count_prelayer].prearea.area.width / prelayers[count_prelayer].prearea.step.x + 1)];
								else
									filter_class1.last_value_y = new float[(int) (terrains[0].size.x / terrains[0].prearea.step.x + 2)];
								
								filter_class1.last_pos_x = 4097;
								filter_class1.last_value_declared = true;
							}
						
						// unload textures
						if (unload_texture)
						{
							// Unloads every non-null subfilter image through
							// Resources.UnloadAsset.
							for (int subimage_count = 0; subimage_count < subfilter_class1.preimage.image.Count; subimage_count++)
							{
								if (subfilter_class1.preimage.image[subimage_count] != null)
									Resources.UnloadAsset(subfilter_class1.preimage.image[subimage_count]);
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// After output entry index is erased, this fixes the colour ranges of every select-mode Image
	/// filter in the prefilter. Ranges that pointed at index are removed, and higher ones shift
	/// down by one. E.g. erasing 2 removes ranges selecting 2, turns 3 into 2, and leaves 1 alone.
	/// </summary>
	public virtual void loop_prefilter_index(prefilter_class prefilter1, int index)
	{
		for (int preimage_o_count = 0; preimage_o_count < prefilter1.filter_index.Count; preimage_o_count++)
		{
			if (filter[prefilter1.filter_index[preimage_o_count]].type == condition_type_enum.Image)
				if (filter[prefilter1.filter_index[preimage_o_count]].preimage.select_mode == select_mode_enum.select)
				{
					for (int color_count = 0; color_count < filter[prefilter1.filter_index[preimage_o_count]].preimage.precolor_range.color_range.Count; color_count++)
					{
						if (filter[prefilter1.filter_index[preimage_o_count]].preimage.precolor_range.color_range[color_count].select_output == index)
						{
							filter[prefilter1.filter_index[preimage_o_count]].preimage.precolor_range.erase_color_range(color_count);
							color_count--;
						}
						else if (filter[prefilter1.filter_index[preimage_o_count]].preimage.precolor_range.color_range[color_count].select_output > index)
							filter[prefilter1.filter_index[preimage_o_count]].preimage.precolor_range.color_range[color_count].select_output--;
					}
				}
		}
	}
	
	// disable prefilter select mode
	public virtual void disable_prefilter_select_mode(prefilter_class prefilter1)
	{
		// Switches the image of every filter the prefilter references to free mode, whatever the
		// filter's type.
		for (int mode_count = 0; mode_count < prefilter1.filter_index.Count; mode_count++)
			filter[prefilter1.filter_index[mode_count]].preimage.select_mode = select_mode_enum.free;
	}
	#endregion
}
