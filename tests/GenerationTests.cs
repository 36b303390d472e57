using UnityEngine;
using Xunit;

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
		for (int y = 0; y < 33; y++) for (int x = 0; x < 33; x++) Assert.Equal(0.3f * data.size.y, data.GetHeight(x, y), 3);
	}
}
