/*
 * A component that only stores four Terrain references, one field per side: left, top, right and
 * bottom.
 */
using UnityEngine;

public class TerrainNeighbors : MonoBehaviour
{
	public Terrain left;
	public Terrain top;
	public Terrain right;
	public Terrain bottom;
}
