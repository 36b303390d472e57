/*
 * Runs whole terrain generations on small scenes built by Scene and checks the heights, alphamaps
 * and exported PNG bytes they leave. Most tests put layer 0's first filter on an Always value or
 * on a 64 x 64 image made by first, add splats or colours with add_splats and add_colors, and then
 * call generate, which turns heightmap output on and expects Scene.generate to return 1. Results
 * are read back through height, which divides GetHeight by 600, and alpha, which reads the first
 * alphamap texture. read_png decodes exported files so they can be compared pixel by pixel.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;
using static condition_output_enum;
using static layer_output_enum;
using static condition_type_enum;
using static subfilter_mode_enum;
using sub = subfilter_output_enum;

public class GenerationTests
{
	[Fact]
	public void heightmap_layer_sets_heights_as_its_filter_says() {
		terraincomposer_save script = Scene.create();
		filter_class filter1 = Scene.first_filter(script);
		filter1.type = condition_type_enum.Always;
		filter1.curve_position = 0.3f;
		script.heightmap_output = true;
		Assert.Equal(1, Scene.generate(script));
		TerrainData data = script.terrains[0].terrain.terrainData;
		// GetHeight gives world units, so the 0.3 filter value is scaled by the terrain height;
		// the 33 by 33 loop visits every heightmap sample.
		for (int y = 0; y < 33; y++) for (int x = 0; x < 33; x++) Assert.Equal(0.3f * data.size.y, data.GetHeight(x, y), 3);
	}

	[Fact]
	public void heightmap_layer_covers_a_2000_m_terrain() {
		// The third argument makes a 2000 m terrain; the check is that an Always filter at 0.5
		// still reaches all 33 x 33 samples.
		var script = Scene.create(1, 0, 2000);
		var filter1 = Scene.first_filter(script);
		filter1.type = Always;
		filter1.curve_position = 0.5f;
		generate(script);
		for (int y = 0; y < 33; y++) for (int x = 0; x < 33; x++) Assert.Equal(0.5f, height(script, x, y), 3);
	}

	static readonly Color red = new(1, 0, 0), blue = new(0, 0, 1);

	static TerrainData data(terraincomposer_save script, int terrain = 0) => script.terrains[terrain].terrain.terrainData;

	/// <summary>
	/// Dividing by 600 turns the world height back into the 0..1 filter value for a terrain 600
	/// units high, which every test using this helper takes as given.
	/// </summary>
	static float height(terraincomposer_save script, int x, int y, int terrain = 0) => data(script, terrain).GetHeight(x, y) / 600;

	/// <summary>
	/// The first alphamap texture carries the first four splat weights in r, g, b and a; this
	/// returns one pixel of it.
	/// </summary>
	static Color alpha(terraincomposer_save script, int x, int y, int terrain = 0) => data(script, terrain).alphamapTextures[0].GetPixel(x, y);

	// layer 0's filter on an image: grey x / 63, or black left of x 32, white right
	static filter_class first(terraincomposer_save script, condition_type_enum type, bool step = false) {
		var image = new Texture2D(64, 64);
		// With step, pixels left of x 32 are black and the rest white; otherwise the grey rises as
		// x / 63, so x 0 is black and x 63 is white.
		for (int y = 0; y < 64; y++) for (int x = 0; x < 64; x++) image.SetPixel(x, y, Color.white * (step ? (x < 32 ? 0 : 1) : x / 63f));
		var filter1 = Scene.first_filter(script);
		filter1.type = type;
		filter1.preimage.image[0] = image;
		return filter1;
	}

	/// <summary>
	/// A new GUID name gives every call its own folder under the temp path.
	/// </summary>
	static string temp_folder() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	static void generate(terraincomposer_save script, bool heights = true) {
		// The or keeps heightmap output on when a test set it earlier, so passing false never
		// turns it off.
		script.heightmap_output |= heights;
		// Scene.generate returns 1 for a finished generation; the negative codes are checked in
		// generate_begin_returns_the_mistake.
		Assert.Equal(1, Scene.generate(script));
	}

	static filter_class add_filter(terraincomposer_save script, float position, condition_output_enum output, int layer = 0) {
		// Inserting at filter_index.Count puts the new filter last in the layer's list, and
		// add_filter appends it to script.filter, which is why [^1] reaches it.
		script.add_filter(script.prelayer.layer[layer].prefilter.filter_index.Count, script.prelayer.layer[layer].prefilter);
		var filter1 = script.filter[^1];
		filter1.type = Always;
		filter1.curve_position = position;
		filter1.output = output;
		return filter1;
	}

	// 0.25 below filter value 0.5, 0.75 above (curve 0 turns it round); colours: 1 below, 2 above
	static void add_splats(layer_class layer, params int[] splats) {
		layer.output = splat;
		for (int i = 0; i < splats.Length; i++) {
			layer.splat_output.splat.Add(splats[i]);
			layer.splat_output.splat_calc.Add(0);
			// Entry i's curve runs from 1 - i at 0 to i at 1: with two splats, splat 0 falls from
			// 1 to 0 and splat 1 rises from 0 to 1; a single splat gets a flat curve at 1.
			layer.splat_output.curves.Add(new animation_curve_class { curve = AnimationCurve.Linear(0, 1 - i, 1, splats.Length == 1 ? 1 : i) });
			// Every entry gets the same value 50, so no splat outweighs another.
			layer.splat_output.splat_value.add_value(i, 50);
		}
	}

	static void add_colors(terraincomposer_save script, bool apply_textures, params Color[] colors) {
		var range = script.prelayer.layer[0].color_output.precolor_range[0];
		script.prelayer.layer[0].output = color;
		foreach (Color color1 in colors) {
			range.color_range.Add(new color_range_class { color_start = color1, one_color = true });
			range.color_range_value.add_value(range.color_range.Count - 1, 50);
		}
		range.set_precolor_range_curve();
		// apply_textures false leaves the terrain's splat list as it is;
		// color_output_applies_the_splat_list_first depends on that.
		if (apply_textures) script.set_all_terrain_color_textures(false);
		script.color_output = true;
	}

	static void assert_color(Color expected, Color color1) {
		// Only r, g and b are compared, each to two decimals; alpha is ignored.
		for (int i = 0; i < 3; i++) Assert.Equal(expected[i], color1[i], 2);
	}

	// EncodeToPNG's RGBA (one IDAT), [x, y] from the bottom
	static Color[,] read_png(string file) {
		// A PNG starts with an 8-byte signature and a 25-byte IHDR chunk, so width and height are
		// the big-endian words at 16 and 20, the single IDAT's length is at 33 and its zlib data
		// starts at 41.
		var b = File.ReadAllBytes(file);
		int word(int p) => b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3];
		// Each scanline holds four bytes per pixel plus one leading filter-type byte, so a 32
		// pixel row is 129 bytes.
		int w = word(16), h = word(20), s = w * 4 + 1;
		var d = new MemoryStream();
		new ZLibStream(new MemoryStream(b, 41, word(33)), CompressionMode.Decompress).CopyTo(d);
		var r = d.ToArray();
		var pixels = new Color[w, h];
		for (int y = 0; y < h; y++) for (int i = 1; i < s; i++) {
			// a, u and c are the restored bytes left of, above and above-left of the current one,
			// taken as 0 in the first pixel or the top row, as the PNG filters require.
			int q = y * s + i, a = i < 5 ? 0 : r[q - 4], u = y == 0 ? 0 : r[q - s], c = i < 5 || y == 0 ? 0 : r[q - s - 4];
			int pa = Math.Abs(u - c), pb = Math.Abs(a - c), pc = Math.Abs(a + u - 2 * c);
			// The row's filter byte picks None, Sub, Up, Average or Paeth; adding the predictor
			// wraps within a byte and restores the raw value. Rows are undone top down because
			// each one reads the row above.
			r[q] += (byte)new[] { 0, a, u, (a + u) / 2, pa <= pb && pa <= pc ? a : pb <= pc ? u : c }[r[y * s]];
			// Once a pixel's alpha byte is restored, all four of its bytes are final; y is flipped
			// so that [x, 0] is the bottom row, as in Texture2D.
			if (i % 4 == 0) pixels[i / 4 - 1, h - 1 - y] = new Color(r[q - 3] / 255f, r[q - 2] / 255f, r[q - 1] / 255f, r[q] / 255f);
		}
		return pixels;
	}

	// on the gradient: splat 0 left, 1 right, red and blue, heights x / 32; export: PNGs, export_bytes
	[Theory]
	[InlineData(splat, 1, false)]
	[InlineData(color, 1, false)]
	[InlineData(splat, 1, true)]
	[InlineData(color, 1, true)]
	[InlineData(splat, 4, true)]
	[InlineData(heightmap, 1, true)]
	public void gradient_layer_paints_left_and_right(layer_output_enum output, int terrains, bool export) {
		// The second argument gives two splat textures; terrains is 1 or 4.
		var script = Scene.create(terrains, 2);
		// fit_terrain_tiles arranges the four terrains into a 2 x 2 grid, so the gradient image
		// spreads over all of them.
		if (terrains > 1) script.fit_terrain_tiles(script.terrains[0], true);
		first(script, Image);
		if (output == color) add_colors(script, true, red, blue);
		if (output == splat) add_splats(script.prelayer.layer[0], 0, 1);
		script.splat_output = output == splat;
		script.button_export = export;
		script.export_path = temp_folder();
		script.export_file = "map";
		// Heightmap output is switched on only for the heightmap case; the other cases write
		// splats or colours alone.
		generate(script, output == heightmap);
		// The grey is below 0.5 on the left, so add_splats' curves give splat 0 0.75 and splat 1
		// 0.25 there, and the reverse on the right; the colour case expects pure red and blue.
		Color left = output == splat ? new(0.75f, 0.25f, 0) : red, right = output == splat ? new(0.25f, 0.75f, 0) : blue;
		for (int i = 0; i < terrains; i++) {
			// A single terrain exports map.png; several terrains export map_0.png onwards, one
			// file per terrain.
			var pixels = export ? read_png(Path.Combine(script.export_path, terrains == 1 ? "map.png" : "map_" + i + ".png")) : null;
			// heights: export_bytes, green and blue
			for (int y = 0, v; y < 33 && output == heightmap; y += 4) for (int x = 0; x < 33; x++) {
				// The expected 16-bit height is the image sample under heightmap x, rounded to one
				// of 64 pixels and scaled to 65535, then split into high byte and low byte; at x
				// 32 that is round(63) / 63 * 65535 = 65535, bytes 255 and 255.
				int[] bytes = { (v = (int)(Mathf.Round(x * 63 / 32f) / 63f * 65535f)) >> 8, v & 255 };
				Assert.Equal(bytes, new int[] { script.export_bytes[(y * 33 + x) * 2], script.export_bytes[(y * 33 + x) * 2 + 1] });
				// The PNG carries the same two bytes in green and blue.
				Assert.Equal(bytes, new[] { pixels[x, y].g * 255, pixels[x, y].b * 255 }.Select(Mathf.RoundToInt));
				// Exporting leaves the terrain's own heights at 0.
				Assert.Equal(0, height(script, x, y));
			}
			if (output == heightmap) break;
			// Row 16 is the middle of the 32 x 32 alphamap; when exporting, the PNG is read
			// instead of the terrain.
			Color pixel(int x) => export ? pixels[x, 16] : alpha(script, x, 16, i);
			// On the 2 x 2 grid tiles 0 and 1 form the left column, so both of their sample pixels
			// show the left value and tiles 2 and 3 show the right one; a single terrain shows
			// both sides.
			assert_color(terrains == 1 || i < 2 ? left : right, pixel(2));
			assert_color(terrains == 1 || i > 1 ? right : left, pixel(29));
			// Export writes 32 x 32 images and leaves the terrain's first alphamap channel at full
			// weight.
			if (export) Assert.Equal(new[] { 32, 32, 1 }, new[] { pixels.GetLength(0), pixels.GetLength(1), (int)alpha(script, 29, 16, i).r });
		}
		if (!export) return;
		// The folder must hold one file per terrain and nothing else.
		Assert.Equal(terrains, Directory.GetFiles(script.export_path).Length);
		Directory.Delete(script.export_path, true);
	}

	// 2 splat textures on the terrain, a third added in the component but not applied
	[Fact]
	public void color_output_applies_the_splat_list_first() {
		var script = Scene.create(1, 2);
		// The third prototype goes only into the component's list, not into the TerrainData.
		script.terrains[0].splatPrototypes.Add(new splatPrototype_class { texture = new Texture2D(4, 4) });
		first(script, Image);
		add_colors(script, false, red, blue);
		generate(script, false);
		// The colour pass applies the component's splat list before painting, so both lists end up
		// at three.
		Assert.Equal(new[] { 3, 3 }, new[] { script.terrains[0].splatPrototypes.Count, data(script).splatPrototypes.Length });
		assert_color(red, alpha(script, 2, 16));
		assert_color(blue, alpha(script, 29, 16));
	}

	[Fact]
	public void meshcapture_draws_edges_and_scale() {
		var script = Scene.create();
		script.export_path = temp_folder();
		// Without meshcapture_tool_object the export returns -1 and creates no folder.
		Assert.Equal(-1, script.export_meshcapture());
		Assert.False(Directory.Exists(script.export_path));
		script.meshcapture_tool_object = new GameObject("capture");
		// The triangle spans x and z from -10 to 10; drawn into 40 x 32 it lands at the corners
		// (5, 1), (35, 1) and (5, 31).
		script.meshcapture_tool_object.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[] { new(-10, 0, -10), new(10, 0, -10), new(-10, 0, 10) }, triangles = new[] { 0, 1, 2 }, normals = new Vector3[3] };
		script.meshcapture_tool_image_width = 40;
		script.meshcapture_tool_image_height = 32;
		script.meshcapture_tool_color = red;
		script.meshcapture_tool_save_scale = true;
		script.meshcapture_tool_scale = 1.5f;
		Assert.Equal(1, script.export_meshcapture());
		var pixels = read_png(Path.Combine(script.export_path, "export.png"));
		Assert.Equal(new[] { 40, 32 }, new[] { pixels.GetLength(0), pixels.GetLength(1) });
		// corners (5, 1), (35, 1), (5, 31)
		foreach (int p in new[] { 20_01, 05_20, 20_16 }) assert_color(red, pixels[p / 100, p % 100]);
		foreach (int p in new[] { 12_08, 30_25, 02_20 }) assert_color(Color.black, pixels[p / 100, p % 100]);
		// With save_scale, the scale's four float bytes are stored in the alpha of the bottom
		// row's first four pixels.
		for (int x = 0; x < 4; x++) Assert.Equal(BitConverter.GetBytes(1.5f)[x], (int)Mathf.Round(pixels[x, 0].a * 255));
		Directory.Delete(script.export_path, true);
	}

	[Theory, InlineData(false), InlineData(true)]
	public void generation_covers_2x2_tiles(bool world_mode) {
		var script = Scene.create(4);
		script.fit_terrain_tiles(script.terrains[0], true);
		first(script, world_mode ? Always : Image);
		// World mode uses the prearea, which is set here to the whole 2 x 2 grid from -1000 to
		// 1000.
		script.prelayer.prearea.active = world_mode;
		script.prelayer.prearea.area = new Rect(-1000, -1000, 2000, 2000);
		generate(script);
		// tiles 0, 1: left column; world mode leaves a tile's last row and column to the next one
		for (int i = 0; i < 4; i++) for (int y = 0; y < 32; y += 3) for (int x = 0; x < 32; x++)
			Assert.Equal(world_mode ? 0.5f : Mathf.Round((x + (i < 2 ? 0 : 32)) * 63 / 64f) / 63f, height(script, x, y, i), 2);
	}

	// filter 1 at 0.6 adds, filter 2 at 0.2 (max: 0.2, 0.6); heightmap a, splats 2, 3 a, b (0.6: 0.25, 0.75), color a, b, c
	[Theory]
	[InlineData(heightmap, add, 0.8f)]
	[InlineData(heightmap, subtract, 0.4f)]
	[InlineData(heightmap, change, 0.2f)]
	[InlineData(heightmap, multiply, 0.12f)]
	[InlineData(heightmap, devide, 3f)]
	[InlineData(heightmap, devide, 3f, 0, 0, true)]
	[InlineData(heightmap, average, 0.7f)]
	[InlineData(heightmap, difference, 0.4f)]
	[InlineData(heightmap, max, 0.6f)]
	[InlineData(heightmap, min, 0.2f)]
	[InlineData(splat, add, 1f, 1f)]
	[InlineData(splat, subtract, -0.5f, 0.5f)]
	[InlineData(splat, change, 0.75f, 0.25f)]
	[InlineData(splat, multiply, 0.1875f, 0.1875f)]
	[InlineData(splat, devide, 1 / 3f, 3f)]
	[InlineData(splat, average, 0.625f, 0.875f)]
	[InlineData(splat, difference, 0.5f, 0.5f)]
	[InlineData(splat, max, 0.25f, 0.75f)]
	[InlineData(splat, min, 0.75f, 0.25f)]
	[InlineData(color, add, 1f, 0.8f, 1f)]
	[InlineData(color, subtract, -0.6f, 0f, 0.6f)]
	[InlineData(color, change, 1f, 0.8f, 1f)]
	[InlineData(color, multiply, 0.16f, 0.16f, 0.16f)]
	[InlineData(color, devide, 0.25f, 1f, 4f)]
	[InlineData(color, average, 0.6f, 0.6f, 0.9f)]
	[InlineData(color, difference, 0.6f, 0f, 0.6f)]
	[InlineData(color, max, 0.2f, 0.4f, 0.8f)]
	[InlineData(color, min, 0.8f, 0.4f, 0.2f)]
	public void filters_combine_as_their_output_says(layer_output_enum layer_output, condition_output_enum output, float a, float b = 0, float c = 0, bool muted = false) {
		var script = Scene.create(1, 4);
		var layer = script.prelayer.layer[0];
		// Heightmap results are scaled by the layer strength 0.25, which is why the assertion
		// multiplies a by 0.25.
		layer.strength = layer_output == heightmap ? 0.25f : 1;
		// The default filter is dropped, leaving only the two filters added below.
		layer.prefilter.filter_index.Clear();
		if (layer_output == splat) add_splats(layer, 2, 3);
		if (layer_output == color) add_colors(script, true, new(0.8f, 0.4f, 0.2f), new(0.2f, 0.4f, 0.8f));
		// The first filter always adds; for max the positions swap, so 0.2 comes first and 0.6
		// second.
		add_filter(script, output == max ? 0.2f : 0.6f, add);
		// The muted filter has strength 0; with it in between, the devide result must still be 3 =
		// 0.6 / 0.2.
		if (muted) add_filter(script, 0.5f, add).strength = 0;
		add_filter(script, output == max ? 0.6f : 0.2f, output);
		script.splat_output = layer_output == splat;
		generate(script, layer_output == heightmap);
		// For add, 0.6 + 0.2 = 0.8, and 0.8 times 0.25 is 0.2 of the terrain height.
		if (layer_output == heightmap) Assert.Equal(a * 0.25f, height(script, 9, 20), 4);
		else assert_color(layer_output == color ? new(a, b, c) : new(0, 0, a), alpha(script, 9, 20));
		// Splats 2 and 3 are channels b and a of the first alphamap, so r and g stay 0 and the
		// alpha channel is checked here against b.
		if (layer_output == splat) Assert.Equal(b, alpha(script, 9, 20).a, 3);
	}

	// layer 0: splat 0 at 1, layer 1 (strength 0.5): change to splat 1
	[Theory]
	[InlineData(change_mode_enum.filter, 1f)]
	[InlineData(change_mode_enum.layer, 0.5f)]
	public void splat_change_in_filter_or_layer_mode(change_mode_enum mode, float splat0) {
		var script = Scene.create(1, 2);
		// Layer 1 gets strength 0.5, and its filter uses change with output to splat 1.
		script.prelayer.layer.Add(new layer_class { strength = 0.5f });
		script.prelayer.layer[0].prefilter.filter_index.Clear();
		for (int i = 0; i < 2; i++) {
			add_splats(script.prelayer.layer[i], i);
			add_filter(script, 0.5f, i == 0 ? add : change, i).change_mode = mode;
		}
		script.splat_output = true;
		generate(script, false);
		// In filter mode splat 0 keeps 1; in layer mode it drops to 0.5. Splat 1 gets 0.5 in both
		// modes.
		assert_color(new(splat0, 0.5f, 0), alpha(script, 9, 20));
	}

	static void ramp(terraincomposer_save script) {
		var heights = new float[33, 33];
		// Heights rise by 1/64 per sample along x, so x 16 gives 0.25 and x 17 gives 0.2656.
		for (int y = 0; y < 33; y++) for (int x = 0; x < 33; x++) heights[y, x] = x / 64f;
		data(script).SetHeights(0, 0, heights);
	}

	// heights x / 64 (0.3 m per m); at x 16 (world x 0) and 17
	[Theory]
	[InlineData("Height", 0.25f, 0.2656f)]
	[InlineData("Steepness", 0.1856f, 0.1856f)]
	[InlineData("Direction", 0.9578f, 0.9578f)]
	[InlineData("Image", 0.5079f, 0.5238f)]
	[InlineData("Sin", 0f, 1f)]
	[InlineData("Cos", 1f, 0.0083f)]
	public void filter_inputs_read_what_they_name(string input, float x16, float x17) {
		var script = Scene.create(1, 2);
		ramp(script);
		// Names that parse as condition types are used as they stand; Sin and Cos do not parse, so
		// they fall back to 0 and get the Math device below with that name as type2.
		var filter1 = first(script, Enum.TryParse(input, out condition_type_enum type) ? type : 0);
		if (input.Length == 3) {
			filter1.device = filter_devices_enum.Math;
			filter1.type2 = Enum.Parse<device2_type_enum>(input);
		}
		// a second output makes the generation measure heights
		script.splat_output = true;
		generate(script);
		// For Image, x 16 reads pixel round(16 * 63 / 32) = round(31.5) = 32, giving 32 / 63 =
		// 0.5079; x 17 reads round(33.47) = 33, giving 0.5238.
		Assert.Equal(x16, height(script, 16, 10), 3);
		Assert.Equal(x17, height(script, 17, 10), 3);
	}

	[Theory]
	[InlineData(condition_type_enum.Random, 0, 1000, 0.99f, 1f)]
	[InlineData(RandomRange, 0, 500, 0.35f, 0.65f)]
	public void random_inputs_fill_their_share(condition_type_enum type, float start, float end, float low, float high) {
		var script = Scene.create();
		first(script, type).range_start = start;
		Scene.first_filter(script).range_end = end;
		generate(script);
		// GetHeights returns 33 x 33 = 1089 samples; the share above 0 must fall between low and
		// high.
		Assert.InRange(data(script).GetHeights(0, 0, 33, 33).Cast<float>().Count(h => h > 0) / 1089f, low, high);
	}

	// Always 0.3, curve 2 gives 0.15 there
	[Theory]
	[InlineData(curve_type_enum.Normal, 0.15f, 0.15f, 0f)]
	[InlineData(curve_type_enum.Random, 0.15f, 0.45f, 0.2f)]
	[InlineData(curve_type_enum.Perlin, 0.15f, 0.45f, 0.1f)]
	public void curve_types_map_or_distort(curve_type_enum type, float low, float high, float spread) {
		var script = Scene.create();
		first(script, Always).curve_position = 0.3f;
		// The added curve halves the value, so 0.3 becomes 0.15; the Random and Perlin curves
		// spread results up to 0.45 with at least the given gap between lowest and highest.
		Scene.first_filter(script).precurve_list.Add(new animation_curve_class { type = type, curve = AnimationCurve.Linear(0, 0, 1, 0.5f) });
		generate(script);
		var heights = data(script).GetHeights(0, 0, 33, 33).Cast<float>();
		Assert.InRange(heights.Min(), low - 0.001f, high);
		Assert.InRange(heights.Max(), low, high + 0.001f);
		Assert.InRange(heights.Max() - heights.Min(), spread, 1);
	}

	// step image; subfilter 1 adds 0.5, subfilter 2 at 0.8, strength 0.5
	[Theory]
	[InlineData(strength, sub.add, 0.9f, 0.9f)]
	[InlineData(strength, sub.subtract, 0.1f, 0.1f)]
	[InlineData(strength, sub.min, 0.65f, 0.65f)]
	[InlineData(strength, sub.max, 0.5f, 0.5f)]
	[InlineData(strength, sub.average, 0.7f, 0.7f)]
	[InlineData(smooth, sub.add, 0.0335f, 0.0471f)]
	[InlineData(lerp, sub.add, 0.0625f, 0.0833f)]
	public void subfilter_modes_and_outputs(subfilter_mode_enum mode, subfilter_output_enum output, float step, float right) {
		var script = Scene.create();
		var filter1 = first(script, Image, true);
		// Two Always subfilters go on filter 1: subfilter 0 at 0.5 and subfilter 1 at 0.8, and
		// subfilter 1 gets strength 0.5 plus the mode and output under test.
		for (int i = 0; i < 2; i++) {
			script.add_subfilter(i, filter1.presubfilter);
			script.subfilter[i].type = Always;
			script.subfilter[i].curve_position = 0.5f + i * 0.3f;
		}
		script.subfilter[1].strength = 0.5f;
		script.subfilter[1].mode = mode;
		script.subfilter[1].output = output;
		generate(script);
		// Heightmap x 16 is the first sample on the image's white half, since round(31.5) = 32; x
		// 30 lies well inside that half.
		Assert.Equal(step, height(script, 16, 10), 0.001f);
		Assert.Equal(right, height(script, 30, 10), 0.001f);
	}

	[Fact]
	public void smooth_layer_smooths_the_heights() {
		var script = Scene.create();
		first(script, Image, true);
		script.prelayer.layer[0].smooth = true;
		generate(script);
		// Samples 14 to 17 rise 0, 1/3, 2/3, 1 rather than stepping at x 16.
		for (int x = 14; x < 18; x++) Assert.Equal((x - 14) / 3f, height(script, x, 10), 3);
	}

	[Fact]
	public void slice_tool_height_reads_the_slice_terrain() {
		var script = Scene.create();
		var slice = Scene.create();
		ramp(slice);
		script.slice_tool_active = true;
		script.slice_tool_terrain = slice.terrains[0].terrain;
		script.slice_tool_rect = new Rect(-500, -500, 750, 2000);
		script.slice_tool_min_height = 0.1f;
		generate(script);
		// The rect spans world x -500 to 250: samples below 24 take the slice terrain's ramp
		// heights, and the rest fall to slice_tool_min_height 0.1.
		for (int x = 0; x < 33; x += 4) Assert.Equal(x < 24 ? x / 64f : 0.1f, height(script, x, 10), 3);
	}

	[Theory, InlineData(-1), InlineData(-2), InlineData(-3), InlineData(-5), InlineData(-6)]
	public void generate_begin_returns_the_mistake(int mistake) {
		// Each case sets up one mistake: -1 an inactive terrain, -2 no layers, -3 splat output
		// with no splat textures, -5 splat output with a single splat texture, -6 the slice tool
		// switched on.
		var script = Scene.create(1, mistake == -5 ? 1 : 0);
		script.terrains[0].active = mistake != -1;
		if (mistake == -2) script.prelayer.layer.Clear();
		script.heightmap_output = true;
		script.splat_output = mistake == -3 || mistake == -5;
		script.slice_tool_active = mistake == -6;
		Assert.Equal(mistake, Scene.generate(script));
	}

	[Fact]
	public void inverted_one_color_range_leaves_out_its_color() {
		var script = Scene.create();
		var filter1 = first(script, Image, true);
		// The range matches fully transparent black, is inverted and has output 0.7, so the black
		// half stays 0 and the white half gets 0.7.
		filter1.preimage.precolor_range.color_range.Add(new color_range_class { color_start = new Color(0, 0, 0, 0), one_color = true, invert = true, output = 0.7f });
		filter1.preimage.precolor_range.color_range_value.add_value(0, 50);
		generate(script);
		for (int x = 0; x < 33; x++) Assert.Equal(x < 16 ? 0 : 0.7f, height(script, x, 10), 3);
	}
}
