// The host's part that the Unity editor plays: a scene with the component, a terrain, layers, one generation.
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args) {
		string out_path = args.Length > 0 ? args[0] : "example_output";
		terraincomposer_save script = new GameObject("TerrainComposer").AddComponent<terraincomposer_save>();

		// terrain: resolutions picked in the popups, two splat textures, then created by the component
		terrain_class terrain1 = script.terrains[0];
		// These are popup indexes, not sizes; set_terrain_resolution_from_list turns them into
		// resolutions and is called before create_terrain.
		terrain1.heightmap_resolution_list = 2;
		terrain1.splatmap_resolution_list = 3;
		terrain1.detailmap_resolution_list = 2;
		script.set_terrain_resolution_from_list(terrain1);
		// Two prototypes are needed because the splat layer below writes to splat indexes 0 and 1.
		for (int count = 0; count < 2; count++) {
			terrain1.splatPrototypes.Add(new splatPrototype_class());
			terrain1.splatPrototypes[count].texture = new Texture2D(4, 4);
		}
		script.create_terrain(terrain1, 1, 1);

		// layer 0: heightmap, an Always filter at 0.5 with a Perlin curve over it
		script.new_layers();
		// Filters live in the script's shared filter list and a prefilter holds only indexes into
		// it; this relies on new_layers giving layer 0 at least one filter.
		filter_class height_filter = script.filter[script.prelayer.layer[0].prefilter.filter_index[0]];
		height_filter.type = condition_type_enum.Always;
		// precurve_list already starts with one curve, so the Perlin curve sits at index 1.
		height_filter.precurve_list.Add(new animation_curve_class());
		height_filter.precurve_list[1].type = curve_type_enum.Perlin;
		height_filter.precurve_list[1].curve = AnimationCurve.Linear(0, 0.3f, 1, 0.3f);

		// layer 1: splat over splat 0 and 1, driven by a left-to-right image gradient
		script.prelayer.layer.Add(new layer_class());
		layer_class splat_layer = script.prelayer.layer[1];
		splat_layer.output = layer_output_enum.splat;
		script.add_filter(0, splat_layer.prefilter);
		filter_class splat_filter = script.filter[splat_layer.prefilter.filter_index[0]];
		splat_filter.type = condition_type_enum.Image;
		Texture2D gradient = new Texture2D(64, 64);
		// Each pixel's grey value is x / 63: column 0 black, column 63 white, every row the same.
		for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++) gradient.SetPixel(x, y, new Color(x / 63f, x / 63f, x / 63f));
		// image_class starts with one empty slot, so index 0 is set without Add.
		splat_filter.preimage.image[0] = gradient;
		// Each splat entry needs a matching item in splat, splat_calc, curves and splat_value, as
		// erase_splat removes one index from all four. Two weights of 50 give calc_value a total
		// of 100, keys at 0 and 0.5, and select values 0.25 and 0.75.
		for (int count = 0; count < 2; count++) {
			splat_layer.splat_output.splat.Add(count);
			splat_layer.splat_output.splat_calc.Add(0);
			splat_layer.splat_output.curves.Add(new animation_curve_class());
			splat_layer.splat_output.splat_value.add_value(count, 50);
		}
		splat_layer.splat_output.curves[0].curve = AnimationCurve.Linear(0, 1, 1, 0);

		// the editor's generate button
		script.heightmap_output = true;
		script.splat_output = true;
		// A result below 1 is printed and ends the program with code 1 before generation runs.
		int result = script.generate_begin();
		if (result < 1) {
			Console.WriteLine("generate_begin returned " + result);
			return 1;
		}
		// The flag must be set first; the loop below runs generate_output until generate becomes
		// false.
		script.generate = true;
		while (script.generate) script.generate_output(script.prelayer);

		// what came out
		TerrainData data = terrain1.terrain.terrainData;
		int resolution = data.heightmapResolution;
		float[,] heights = data.GetHeights(0, 0, resolution, resolution);
		float min = 1, max = 0;
		foreach (float h in heights) { min = Mathf.Min(min, h); max = Mathf.Max(max, h); }
		Console.WriteLine("terrain " + terrain1.terrain.name + ": heightmap " + resolution + "x" + resolution + ", heights " + min.ToString("0.000") + " .. " + max.ToString("0.000") + " of size.y " + data.size.y);
		int alpha_resolution = data.alphamapResolution;
		float[,,] alphamaps = data.GetAlphamaps(0, 0, alpha_resolution, alpha_resolution);
		foreach (int x in new int[] { 0, alpha_resolution / 2, alpha_resolution - 1 }) {
			int y = alpha_resolution / 2;
			Console.WriteLine("splat weights at (" + x + "," + y + "): splat0 " + alphamaps[y, x, 0].ToString("0.00") + ", splat1 " + alphamaps[y, x, 1].ToString("0.00"));
		}
		script.export_texture_to_file(out_path, "splatmap", data.alphamapTextures[0]);
		Console.WriteLine("splat map written to " + System.IO.Path.Combine(out_path, "splatmap.png"));
		return 0;
	}
}
