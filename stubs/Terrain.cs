// Stand-in for the Unity engine: Terrain and TerrainData with real height, alphamap, detail and tree storage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
		/// <summary>
		/// Only a Terrain component is added here; Unity's CreateTerrainGameObject also adds a
		/// TerrainCollider.
		/// </summary>
		public static GameObject CreateTerrainGameObject(TerrainData assignTerrain) {
			GameObject g = new GameObject("Terrain");
			g.AddComponent<Terrain>().terrainData = assignTerrain;
			return g;
		}
	}

	public class SplatPrototype
	{
		public Texture2D texture;
		public Vector2 tileSize = new Vector2(15, 15), tileOffset;
	}

	public class TreePrototype
	{
		public GameObject prefab;
		public float bendFactor;
	}

	public class DetailPrototype
	{
		public float bendFactor = 0.1f;
	}

	public class TerrainData : Object
	{
		public Vector3 size = new Vector3(1000, 600, 1000);
		float[,] heights = new float[33, 33];
		int alpha_res = 512, detail_res = 1024, detail_patch = 8;
		SplatPrototype[] splats = new SplatPrototype[0];
		Texture2D[] alpha_textures = new Texture2D[0];
		DetailPrototype[] details = new DetailPrototype[0];
		int[][,] detail_layers = new int[0][,];
		TreePrototype[] tree_prototypes = new TreePrototype[0];
		TreeInstance[] trees = new TreeInstance[0];

		public int heightmapResolution {
			get => heights.GetLength(0);
			set {
				int v = Mathf.Clamp(value, 33, 4097) - 1, p = 1;
				while (p * 2 <= v) p *= 2;
				if (v - p > p * 2 - v) p *= 2;
				if (p + 1 != heightmapResolution) heights = new float[p + 1, p + 1];
			}
		}
		public float[,] GetHeights(int xBase, int yBase, int width, int height) {
			var r = new float[height, width];
			for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) r[j, i] = heights[yBase + j, xBase + i];
			return r;
		}
		public void SetHeights(int xBase, int yBase, float[,] h) {
			for (int j = 0; j < h.GetLength(0); j++) for (int i = 0; i < h.GetLength(1); i++) heights[yBase + j, xBase + i] = Mathf.Clamp01(h[j, i]);
		}
		public float GetHeight(int x, int y) {
			int m = heightmapResolution - 1;
			return heights[Mathf.Clamp(y, 0, m), Mathf.Clamp(x, 0, m)] * size.y;
		}
		public float GetInterpolatedHeight(float x, float y) {
			int m = heightmapResolution - 1;
			float px = Mathf.Clamp01(x) * m, py = Mathf.Clamp01(y) * m;
			int x0 = Math.Min((int)px, m - 1), y0 = Math.Min((int)py, m - 1);
			float fx = px - x0, fy = py - y0;
			float h0 = heights[y0, x0] + (heights[y0, x0 + 1] - heights[y0, x0]) * fx;
			float h1 = heights[y0 + 1, x0] + (heights[y0 + 1, x0 + 1] - heights[y0 + 1, x0]) * fx;
			return (h0 + (h1 - h0) * fy) * size.y;
		}
		public Vector3 GetInterpolatedNormal(float x, float y) {
			float d = 1f / (heightmapResolution - 1);
			float x0 = Mathf.Clamp01(x - d), x1 = Mathf.Clamp01(x + d), y0 = Mathf.Clamp01(y - d), y1 = Mathf.Clamp01(y + d);
			float dx = x1 > x0 ? (GetInterpolatedHeight(x1, y) - GetInterpolatedHeight(x0, y)) / ((x1 - x0) * size.x) : 0;
			float dz = y1 > y0 ? (GetInterpolatedHeight(x, y1) - GetInterpolatedHeight(x, y0)) / ((y1 - y0) * size.z) : 0;
			return new Vector3(-dx, 1, -dz).normalized;
		}
		public float GetSteepness(float x, float y) => (float)Math.Acos(Mathf.Clamp(GetInterpolatedNormal(x, y).y, -1, 1)) * Mathf.Rad2Deg;

		/// <summary>
		/// Any value is stored as given here, whereas Unity clamps the base map resolution to a
		/// fixed range.
		/// </summary>
		public int baseMapResolution { get; set; } = 1024;
		public int alphamapResolution {
			get => alpha_res;
			set { int v = Mathf.Clamp(value, 16, 4096); if (v != alpha_res) { alpha_res = v; BuildAlphamaps(false); } }
		}
		public int alphamapLayers => splats.Length;
		public Texture2D[] alphamapTextures => alpha_textures;
		public SplatPrototype[] splatPrototypes {
			get => (SplatPrototype[])splats.Clone();
			set { splats = (SplatPrototype[])value.Clone(); BuildAlphamaps(true); }
		}
		void BuildAlphamaps(bool keep) {
			Texture2D[] old = alpha_textures;
			alpha_textures = new Texture2D[(splats.Length + 3) / 4];
			for (int t = 0; t < alpha_textures.Length; t++) {
				if (keep && t < old.Length && old[t].width == alpha_res) { alpha_textures[t] = old[t]; continue; }
				alpha_textures[t] = new Texture2D(alpha_res, alpha_res, TextureFormat.RGBA32, false) { name = "SplatAlpha " + t };
				if (t == 0) for (int i = 0; i < alpha_res * alpha_res; i++) alpha_textures[0].pixels[i].r = 1;
			}
		}
		public float[,,] GetAlphamaps(int x, int y, int width, int height) {
			int layers = alphamapLayers;
			var r = new float[height, width, layers];
			for (int l = 0; l < layers; l++) {
				Color[] p = alpha_textures[l / 4].pixels;
				for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) r[j, i, l] = p[(y + j) * alpha_res + x + i][l % 4];
			}
			return r;
		}
		public void SetAlphamaps(int x, int y, float[,,] map) {
			if (map.GetLength(2) != alphamapLayers) throw new ArgumentException("Float array size wrong (layers should be " + alphamapLayers + ")");
			for (int l = 0; l < map.GetLength(2); l++) {
				Color[] p = alpha_textures[l / 4].pixels;
				for (int j = 0; j < map.GetLength(0); j++) for (int i = 0; i < map.GetLength(1); i++) p[(y + j) * alpha_res + x + i][l % 4] = map[j, i, l];
			}
		}

		public TreePrototype[] treePrototypes { get => (TreePrototype[])tree_prototypes.Clone(); set => tree_prototypes = (TreePrototype[])value.Clone(); }
		public TreeInstance[] treeInstances { get => (TreeInstance[])trees.Clone(); set => trees = (TreeInstance[])value.Clone(); }
		public int treeInstanceCount => trees.Length;

		public DetailPrototype[] detailPrototypes {
			get => (DetailPrototype[])details.Clone();
			set { details = (DetailPrototype[])value.Clone(); Array.Resize(ref detail_layers, details.Length); }
		}
		public int detailResolution => detail_res;
		public int detailResolutionPerPatch => detail_patch;
		public void SetDetailResolution(int detailResolution, int resolutionPerPatch) {
			detail_res = Mathf.Clamp(detailResolution, 0, 4048);
			detail_patch = Mathf.Clamp(resolutionPerPatch, 8, 128);
			detail_layers = new int[details.Length][,];
		}
		public void SetDetailLayer(int xBase, int yBase, int layer, int[,] map) {
			if (layer < 0 || layer >= details.Length) throw new ArgumentException("Invalid detail layer index " + layer);
			int[,] d = detail_layers[layer] ??= new int[detail_res, detail_res];
			for (int j = 0; j < map.GetLength(0); j++) for (int i = 0; i < map.GetLength(1); i++) d[yBase + j, xBase + i] = map[j, i];
		}
		public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer) {
			if (layer < 0 || layer >= details.Length) throw new ArgumentException("Invalid detail layer index " + layer);
			var r = new int[height, width];
			int[,] d = detail_layers[layer];
			if (d != null) for (int j = 0; j < height; j++) for (int i = 0; i < width; i++) r[j, i] = d[yBase + j, xBase + i];
			return r;
		}
	}
}
