// Stand-in for the renderer-side tri-planar shader script (it only pushes these values to the terrain shader).
using UnityEngine;

public class TriPlanarTerrainScript : MonoBehaviour
{
	public bool TriPlanar;
	public Texture2D[] bumpTextures, specTextures;
	public float[] tilesPerMeter, tilesPerMeterNormal, Strength, StrengthSplat;
	public void setTerrainValues() {}
}
