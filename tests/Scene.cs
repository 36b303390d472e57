// Test helper: plays the editor's part, as example/Program.cs does.
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds scenes and runs generation as the editor would. Tests share scene objects and Console, so
/// parallel runs are turned off.
/// </summary>
public static class Scene
{
	// a component with `count` terrains of 33x33 heights, 32x32 alphamaps, size x and z metres, made by create_terrain
	public static terraincomposer_save create(int count = 1, int splats = 0, float size = 1000) {
		terraincomposer_save script = new GameObject("TerrainComposer").AddComponent<terraincomposer_save>();
		terrain_class terrain1 = script.terrains[0];
		// List entries 0, 1 and 0 give heights of 33, alphamaps of 32 and details of 32.
		terrain1.heightmap_resolution_list = 0;
		terrain1.splatmap_resolution_list = 1;
		terrain1.detailmap_resolution_list = 0;
		script.set_terrain_resolution_from_list(terrain1);
		terrain1.size = new Vector3(size, 600, size);
		for (int i = 0; i < splats; i++) {
			terrain1.splatPrototypes.Add(new splatPrototype_class());
			// Each splat gets its own texture. The other terrains share these same textures.
			terrain1.splatPrototypes[i].texture = new Texture2D(4, 4);
		}
		// The other terrains are made as copies of this first entry.
		script.create_terrain(terrain1, count, 1);
		script.new_layers();
		return script;
	}

	public static filter_class first_filter(terraincomposer_save script, int layer = 0) {
		return script.filter[script.prelayer.layer[layer].prefilter.filter_index[0]];
	}

	public static int generate(terraincomposer_save script) {
		int result = script.generate_begin();
		// A result below 1 means the generation was refused, and no steps are run.
		if (result < 1) return result;
		// Each generate_output call runs one step, and the loop ends when generation clears this
		// flag.
		script.generate = true;
		while (script.generate) script.generate_output(script.prelayer);
		return result;
	}
}
