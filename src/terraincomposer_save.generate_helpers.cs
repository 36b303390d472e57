/*
 * Helper routines that generation calls per pass or per sample. They pack float bits into colours,
 * write PNGs, link and place line objects, rotate sample coordinates, sample terrain steepness,
 * check object spacing and build fractal Perlin noise. link_placed_reference has to run before
 * line_generate. line_generate skips every output whose placed_reference is null, and only
 * link_placed_reference sets that field for LinePlacement outputs. check_object_distance works
 * against object_info and grows the position list it is given.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;

public partial class terraincomposer_save : MonoBehaviour
{
	/// <summary>
	/// Spreads the float's four raw bytes, in machine byte order, over RGBA, each divided by 255,
	/// so a texture can hold the exact bit pattern. Example: 1.0f on a little-endian machine has
	/// bytes 00 00 80 3F, giving r 0, g 0, b ≈ 0.502, a ≈ 0.247.
	/// </summary>
	public virtual Color convert_float_to_color(float value)
	{
		byte[] bytes = BitConverter.GetBytes(value);
		return new Color(bytes[0] / 255f, bytes[1] / 255f, bytes[2] / 255f, bytes[3] / 255f);
	}

	public virtual void export_texture_to_file(string path, string file, Texture2D export_texture)
	{
		// An empty path skips directory creation, so Path.Combine yields a bare file name relative
		// to the working directory.
		if (path != string.Empty && !Directory.Exists(path)) Directory.CreateDirectory(path);
		File.WriteAllBytes(Path.Combine(path, file + ".png"), export_texture.EncodeToPNG());
	}

	public virtual void link_placed_reference()
	{
		for (int i = 0; i < prelayers.Count; i++) {
			for (int j = 0; j < prelayers[i].layer.Count; j++) {
				object_output_class object_output1 = prelayers[i].layer[j].object_output;
				// An output becomes its own reference only in LinePlacement mode. Every other mode
				// is cleared to null, which is what line_generate tests to skip it.
				object_output1.placed_reference = (object_output1.object_mode == object_mode_enum.LinePlacement) ? object_output1 : null;
			}
		}
	}

	public virtual void select_image_prelayer()
	{
		for (int i = 0; i < filter.Count; i++) {
			if (filter[i].preimage.image_list_mode == list_condition_enum.Terrain) filter[i].preimage.image_number = (preterrain.index_old < filter[i].preimage.image.Count) ? preterrain.index_old : 0;
		}
		for (int i = 0; i < subfilter.Count; i++) {
			if (subfilter[i].preimage.image_list_mode == list_condition_enum.Terrain) subfilter[i].preimage.image_number = (preterrain.index_old < subfilter[i].preimage.image.Count) ? preterrain.index_old : 0;
		}
	}

	/// <summary>
	/// For each object layer of the prelayer in LinePlacement mode with a reference set, takes the
	/// points of the reference's first line and instantiates objects along them. It cycles through
	/// the reference's object list as it goes.
	/// </summary>
	public virtual void line_generate(int prelayer_index)
	{
		prelayer_class prelayer1 = prelayers[prelayer_index];
		for (int i = 0; i < prelayer1.layer.Count; i++) {
			object_output_class object_output1 = prelayer1.layer[i].object_output;
			if (prelayer1.layer[i].output != layer_output_enum.@object || object_output1.object_mode != object_mode_enum.LinePlacement || object_output1.placed_reference == null) continue;
			object_output_class reference = object_output1.placed_reference;
			// Only line_list[0] is read, so the reference needs at least one line.
			List<Vector3> points = reference.line_placement.line_list[0].points;
			List<Vector3> line = new List<Vector3>();
			for (int j = 0; j < points.Count; j++) {
				// Vector3.zero marks an empty slot. Non-zero points are copied out in order and
				// zeroed in place, so calling again on the same line finds nothing left to place.
				if (points[j] == Vector3.zero) continue;
				line.Add(points[j]);
				points[j] = Vector3.zero;
			}
			// The Count test ends the loop at once when there are no objects, which keeps the
			// modulo below from dividing by zero. With 3 objects, point j = 3 uses object 0 again.
			for (int j = 0; j < line.Count && reference.@object.Count > 0; j++) {
				object_class object_class1 = reference.@object[j % reference.@object.Count];
				if (!object_class1.object1) continue;
				Vector3 direction = new Vector3(0, 0, 1);
				// Each object faces the next point; the last one keeps the direction from its
				// predecessor, and a single point keeps the default +Z.
				if (j < line.Count - 1) direction = line[j + 1] - line[j];
				else if (j > 0) direction = line[j] - line[j - 1];
				// Dropping the height component keeps placed objects upright on slopes.
				direction.y = 0;
				GameObject placed_object = (GameObject)Instantiate(object_class1.object1, line[j], Quaternion.LookRotation(direction));
				placed_object.transform.parent = object_class1.parent;
				// The per-object counter suffixes the name and then advances together with the
				// output-wide total.
				placed_object.name = object_class1.object1.name + "_" + object_class1.placed;
				object_class1.placed = object_class1.placed + 1;
				reference.placed = reference.placed + 1;
			}
		}
	}

	/// <summary>
	/// Rotates (x, y) about pivot (xx, yy) by rotation degrees. Example: (1, 0) about (0, 0) by 90
	/// gives (0 + cos90, 0 - sin90) = (0, -1), a clockwise turn in a y-up frame.
	/// </summary>
	public virtual Vector2 calc_rotation_pixel(float x, float y, float xx, float yy, float rotation)
	{
		float radians = rotation * Mathf.Deg2Rad;
		float dx = x - xx;
		float dy = y - yy;
		return new Vector2(xx + dx * Mathf.Cos(radians) + dy * Mathf.Sin(radians), yy - dx * Mathf.Sin(radians) + dy * Mathf.Cos(radians));
	}

	/// <summary>
	/// x and y are world offsets along the terrain's x and z axes. They are divided by the terrain
	/// size and clamped to 0..1 for GetSteepness, so samples past an edge read the edge. A positive
	/// smooth averages the centre with four neighbours smooth units away; otherwise the centre
	/// alone is used.
	/// </summary>
	public virtual float calc_terrain_angle(terrain_class preterrain1, float x, float y, float smooth)
	{
		float[] offset_x = new float[] { 0, smooth, -smooth, 0, 0 };
		float[] offset_y = new float[] { 0, 0, 0, smooth, -smooth };
		int samples = (smooth > 0) ? 5 : 1;
		float angle = 0;
		for (int i = 0; i < samples; i++) {
			angle += preterrain1.terrain.terrainData.GetSteepness(Mathf.Clamp01((x + offset_x[i]) / preterrain1.size.x), Mathf.Clamp01((y + offset_y[i]) / preterrain1.size.z));
		}
		return angle / samples;
	}

	/// <summary>
	/// Rejects object_info.position when any stored position is closer than min_distance on every
	/// axis whose minimum is positive; axes at zero or below are ignored. Accepted positions are
	/// appended, so later checks include them. Example: min (2, 0, 2), stored (0, 5, 0), candidate
	/// (1, 0, 1): x and z differ by 1 &lt; 2 and y is ignored, so it is rejected.
	/// </summary>
	public virtual bool check_object_distance(List<Vector3> object_pos)
	{
		Vector3 min = object_info.min_distance;
		Vector3 position = object_info.position;
		if (min.x > 0 || min.y > 0 || min.z > 0) {
			for (int i = 0; i < object_pos.Count; i++) {
				if ((min.x <= 0 || Mathf.Abs(object_pos[i].x - position.x) < min.x) && (min.y <= 0 || Mathf.Abs(object_pos[i].y - position.y) < min.y) && (min.z <= 0 || Mathf.Abs(object_pos[i].z - position.z) < min.z)) return false;
			}
		}
		object_pos.Add(position);
		return true;
	}

	/// <summary>
	/// Returns the index of the first stored position within the given x and z distances, limits
	/// included, ignoring height; -1 if there is none.
	/// </summary>
	public virtual int check_object_rotate(List<Vector3> object_pos, List<Vector3> object_rot, Vector3 position, int min_distance_x, int min_distance_z)
	{
		for (int i = 0; i < object_pos.Count; i++) {
			if (Mathf.Abs(object_pos[i].x - position.x) <= min_distance_x && Mathf.Abs(object_pos[i].z - position.z) <= min_distance_z) return i;
		}
		return -1;
	}

	/// <summary>
	/// Weighted average of octaves. Each octave doubles frequency and multiplies the weight by
	/// detail_strength. Example: 2 octaves at strength 0.5 give (n1 * 1 + n2 * 0.5) / 1.5. At least
	/// one octave runs, and fractional counts are truncated.
	/// </summary>
	public virtual float perlin_noise(float x, float y, float offset_x, float offset_y, float frequency, float octaves, float detail_strength)
	{
		float value = 0;
		float total = 0;
		float weight = 1;
		for (int i = 0; i < Mathf.Max(1, (int)octaves); i++) {
			value += Mathf.PerlinNoise((x + offset_x) * frequency, (y + offset_y) * frequency) * weight;
			total += weight;
			weight *= detail_strength;
			frequency *= 2;
		}
		// The total is zero only with a negative strength, e.g. -1 over 2 octaves gives 1 + (-1);
		// then 0 is returned instead of dividing.
		return (total > 0) ? value / total : 0;
	}
}
