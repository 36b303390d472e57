// Raw heightmap files: add, assign, auto search, erase/clean, and the RawHeightmap filter in a generation.
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test, so every test gets its own temp directory, and
/// Dispose deletes it with everything in it.
/// </summary>
public class RawFileTests : IDisposable
{
	readonly string dir = Directory.CreateTempSubdirectory("tc_raw_").FullName;

	public void Dispose() => Directory.Delete(dir, true);

	/// <summary>
	/// Gives every cell a distinct value. For example, row 4, column 5 gives 4000 + 75 + 5 = 4080,
	/// and the largest cell of a 65-wide file, at 64/64, gives 64965, which still fits in 16 bits.
	/// </summary>
	static int sample(int row, int col) => row * 1000 + col * 15 + 5;

	// a square 16-bit raw file of res x res samples, row after row, in Windows (little-endian) or Mac byte order
	string write_raw(string name, int res, bool mac = false, int add = 0) {
		byte[] bytes = new byte[res * res * 2];
		for (int r = 0; r < res; r++) for (int c = 0; c < res; c++) {
			// `add` shifts every sample, so files written with different offsets can be told apart
			// after loading.
			int v = sample(r, c) + add, i = (r * res + c) * 2;
			// Windows order puts the low byte first and Mac order swaps the two; 4080 is written
			// as 240 then 15, or as 15 then 240.
			bytes[i + (mac ? 1 : 0)] = (byte)(v & 255);
			bytes[i + (mac ? 0 : 1)] = (byte)(v >> 8);
		}
		string path = Path.Combine(dir, name);
		File.WriteAllBytes(path, bytes);
		return path;
	}

	/// <summary>
	/// The 33 by 33 window matches Scene.create's heightmap resolution, and Unity returns it
	/// indexed [row, column].
	/// </summary>
	static float[,] heights(terrain_class t) => t.terrain.terrainData.GetHeights(0, 0, 33, 33);

	/// <summary>
	/// Console output is redirected so a test can search what was logged. The finally restores the
	/// old writer even when the action throws.
	/// </summary>
	static string log_of(Action action) {
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { action(); } finally { Console.SetOut(old); }
		return log.ToString();
	}

	[Fact]
	public void add_raw_file_gives_index_and_resolution() {
		terraincomposer_save script = Scene.create();
		string file = write_raw("add.raw", 33);
		// The returned value is the file's index in raw_files. 33 * 33 * 2 = 2178 bytes gives
		// resolution 33.
		Assert.Equal(0, script.add_raw_file(file));
		Assert.Equal(33, script.raw_files[0].resolution);
		write_raw("add.raw", 65);
		// Adding the same path again after the file has grown keeps index 0 and one entry, but
		// updates the resolution to 65.
		Assert.Equal(0, script.add_raw_file(file));
		Assert.Equal(65, Assert.Single(script.raw_files).resolution);
	}

	[Theory]
	[InlineData(2000, -2)]
	[InlineData(-1, -1)]
	public void add_raw_file_refuses_non_square_and_missing_files(int length, int expected) {
		terraincomposer_save script = Scene.create();
		string path = Path.Combine(dir, "bad" + length + ".raw");
		if (length >= 0) File.WriteAllBytes(path, new byte[length]);
		Assert.Equal(expected, script.add_raw_file(path));
		Assert.Empty(script.raw_files);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void assign_heightmap_reads_both_byte_orders(bool mac) {
		terraincomposer_save script = Scene.create();
		terrain_class t = script.terrains[0];
		t.raw_file_index = script.add_raw_file(write_raw("assign" + mac + ".raw", 33, mac));
		script.raw_files[t.raw_file_index].mode = mac ? raw_mode_enum.Mac : raw_mode_enum.Windows;
		script.assign_heightmap(t);
		float[,] h = heights(t);
		// Heights come back as the 16-bit sample divided by 65535.
		for (int r = 0; r < 33; r++) for (int c = 0; c < 33; c++) Assert.Equal(sample(r, c) / 65535f, h[r, c], 5);
	}

	[Fact]
	public void assign_heightmap_refuses_a_larger_file() {
		terraincomposer_save script = Scene.create();
		terrain_class t = script.terrains[0];
		t.raw_file_index = script.add_raw_file(write_raw("large.raw", 65));
		string log = log_of(() => script.assign_heightmap(t));
		Assert.Contains("The resolution of Terrain1 is 33, the Raw File resolution is 65.", log);
		// After the refusal the terrain keeps its flat heights.
		foreach (float h in heights(t)) Assert.Equal(0, h);
	}

	[Fact]
	public void auto_search_heightmap_assigns_files_named_after_the_terrains() {
		terraincomposer_save script = Scene.create(3);
		Directory.CreateDirectory(Path.Combine(dir, "search"));
		string first = write_raw("search/start.raw", 33, true);
		// Only Terrain3 has a matching file. Its +7 offset shows the value really came from that
		// file.
		write_raw("search/Terrain3.raw", 33, true, 7);
		script.terrains[0].raw_file_index = script.add_raw_file(first);
		script.raw_files[0].mode = raw_mode_enum.Mac;
		script.auto_search_heightmap(script.terrains[0]);
		// No Terrain2.raw exists, so the second terrain stays unlinked at -1 and keeps height 0
		// after assignment.
		Assert.Equal(-1, script.terrains[1].raw_file_index);
		Assert.Equal(Path.Combine(dir, "search", "Terrain3.raw"), script.raw_files[script.terrains[2].raw_file_index].file);
		script.assign_heightmap_all_terrain();
		Assert.Equal(sample(4, 5) / 65535f, heights(script.terrains[0])[4, 5], 5);
		Assert.Equal(0, heights(script.terrains[1])[4, 5]);
		Assert.Equal((sample(4, 5) + 7) / 65535f, heights(script.terrains[2])[4, 5], 5);
	}

	[Fact]
	public void auto_search_raw_finds_the_tiles_and_drops_unlinked_files() {
		terraincomposer_save script = Scene.create();
		filter_class f = Scene.first_filter(script);
		f.type = condition_type_enum.RawHeightmap;
		Directory.CreateDirectory(Path.Combine(dir, "tiles"));
		// This writes tile00_00, tile00_01, tile01_00 and tile01_01 to match the "%x_%y" format
		// with 2 digits.
		for (int x = 0; x < 2; x++) for (int y = 0; y < 2; y++) write_raw("tiles/tile0" + x + "_0" + y + ".raw", 33);
		// unlinked.raw takes index 0, so tile00_00 lands at index 1; unlinked.raw should be gone
		// after the search.
		script.add_raw_file(write_raw("tiles/unlinked.raw", 33));
		raw_class raw = f.raw;
		raw.file_index.AddRange(new int[] { script.add_raw_file(Path.Combine(dir, "tiles", "tile00_00.raw")), -1, -1, -1 });
		raw.auto_search.path_full = script.raw_files[raw.file_index[0]].file;
		raw.auto_search.format = "%x_%y";
		raw.auto_search.digits = 2;
		script.strip_auto_search_file(raw.auto_search);
		script.auto_search_raw(raw);
		Assert.Equal(4, script.raw_files.Count);
		string[] names = { "tile00_00.raw", "tile00_01.raw", "tile01_00.raw", "tile01_01.raw" };
		// Slot i follows y first, then x: slot 1 is x 0, y 1, and slot 2 is x 1, y 0.
		for (int i = 0; i < 4; i++) Assert.Equal(names[i], script.raw_files[raw.file_index[i]].filename);
	}

	/// <summary>
	/// Each file's raw_files index is appended to the first filter's file_index in argument order.
	/// Negative results from add_raw_file are appended as they are.
	/// </summary>
	terraincomposer_save raw_scene(int count, params string[] files) {
		terraincomposer_save script = Scene.create(count);
		filter_class f = Scene.first_filter(script);
		f.type = condition_type_enum.RawHeightmap;
		foreach (string file in files) f.raw.file_index.Add(script.add_raw_file(file));
		script.heightmap_output = true;
		return script;
	}

	[Fact]
	public void generation_with_a_raw_heightmap_filter_gives_the_file_heights() {
		terraincomposer_save script = raw_scene(1, write_raw("gen.raw", 33));
		Assert.Equal(1, Scene.generate(script));
		float[,] h = heights(script.terrains[0]);
		for (int r = 0; r < 33; r++) for (int c = 0; c < 33; c++) Assert.Equal(sample(r, c) / 65535f, h[r, c], 4);
	}

	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void generation_flips_the_raw_file_as_set(bool flip_x, bool flip_y) {
		terraincomposer_save script = raw_scene(1, write_raw("flip.raw", 33));
		Scene.first_filter(script).raw.flip_x = flip_x;
		Scene.first_filter(script).raw.flip_y = flip_y;
		Assert.Equal(1, Scene.generate(script));
		float[,] h = heights(script.terrains[0]);
		// flip_y mirrors rows and flip_x mirrors columns, so row r reads file row 32 - r.
		for (int r = 0; r < 33; r++) for (int c = 0; c < 33; c++) Assert.Equal(sample(flip_y ? 32 - r : r, flip_x ? 32 - c : c) / 65535f, h[r, c], 4);
	}

	[Fact]
	public void generation_tiles_a_multi_terrain_raw_file_over_the_terrains() {
		terraincomposer_save script = raw_scene(4, write_raw("multi.raw", 65));
		// Four terrains are laid out as a 2 by 2 square before the 65-wide file is spread over
		// them.
		Assert.Equal(1, script.fit_terrain_tiles(script.terrains[0], true));
		Scene.first_filter(script).raw.raw_mode = image_mode_enum.MultiTerrain;
		Assert.Equal(1, Scene.generate(script));
		foreach (terrain_class t in script.terrains) {
			float[,] h = heights(t);
			// Neighbouring tiles share an edge, so each tile starts 32 samples further on; tile 1
			// covers file rows or columns 32 to 64.
			int row0 = (int)t.tile_z * 32, col0 = (int)t.tile_x * 32;
			for (int r = 0; r < 33; r++) for (int c = 0; c < 33; c++) Assert.Equal(sample(row0 + r, col0 + c) / 65535f, h[r, c], 4);
		}
	}

	[Fact]
	public void generation_drops_a_raw_file_that_no_longer_exists() {
		terraincomposer_save script = Scene.create();
		filter_class f = Scene.first_filter(script);
		f.type = condition_type_enum.RawHeightmap;
		script.terrains[0].raw_file_index = script.add_raw_file(write_raw("kept.raw", 33, false, 3));
		string gone = write_raw("gone.raw", 33);
		// kept.raw is index 0 and gone.raw is index 1, so the filter links [1, 0] before the file
		// is deleted.
		f.raw.file_index.AddRange(new int[] { script.add_raw_file(gone), 0 });
		File.Delete(gone);
		script.heightmap_output = true;
		Assert.Equal(1, Scene.generate(script));
		Assert.Equal("kept.raw", Assert.Single(script.raw_files).filename);
		// The missing file is removed, and the links are renumbered to the one file left.
		Assert.Equal(new int[] { 0 }, f.raw.file_index);
		Assert.Equal(0, script.terrains[0].raw_file_index);
		Assert.Equal((sample(6, 7) + 3) / 65535f, heights(script.terrains[0])[6, 7], 4);
	}

	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	[InlineData(2)]
	public void erase_raw_file_relinks_what_pointed_at_the_moved_last_file(int holder) {
		terraincomposer_save script = Scene.create();
		// a, b and c get indexes 0, 1 and 2.
		foreach (string name in new string[] { "a.raw", "b.raw", "c.raw" }) script.add_raw_file(write_raw(name, 33));
		filter_class f = Scene.first_filter(script);
		script.add_subfilter(0, f.presubfilter);
		raw_class sub_raw = script.subfilter[f.presubfilter.subfilter_index[0]].raw;
		if (holder == 0) script.terrains[0].raw_file_index = 2;
		if (holder == 1) f.raw.file_index.AddRange(new int[] { 1, 2 });
		if (holder == 2) sub_raw.file_index.AddRange(new int[] { 1, 2 });
		Assert.True(script.erase_raw_file(0));
		// The last file moves into the erased slot, so every link to 2 becomes 0 and links to 1
		// stay as they are. Holders that never linked keep -1 or stay empty.
		Assert.Equal(new string[] { "c.raw", "b.raw" }, script.raw_files.ConvertAll(r => r.filename));
		Assert.Equal(holder == 0 ? 0 : -1, script.terrains[0].raw_file_index);
		Assert.Equal(holder == 1 ? new int[] { 1, 0 } : new int[0], f.raw.file_index);
		Assert.Equal(holder == 2 ? new int[] { 1, 0 } : new int[0], sub_raw.file_index);
	}

	[Fact]
	public void clean_raw_file_list_drops_a_file_whose_last_link_is_gone() {
		terraincomposer_save script = Scene.create();
		script.terrains[0].raw_file_index = script.add_raw_file(write_raw("a.raw", 33));
		script.clean_raw_file_list();
		// While a terrain still links to it, the file survives cleaning.
		Assert.Single(script.raw_files);
		script.terrains[0].raw_file_index = -1;
		script.clean_raw_file_list();
		Assert.Empty(script.raw_files);
	}
}
