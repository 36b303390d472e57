/*
 * Resets and fills Unity terrain data, converts colors and numbers for the generator, draws a
 * top-down wireframe of meshes into an image, and sets up the state a generation run starts from.
 * Each reset method takes one terrain_class, or with all set walks the terrains list, clearing
 * heights, splat textures, trees or detail layers and setting color_terrain to the same neutral
 * value. set_references stores scene names for terrains and placed objects, and restore_references
 * looks the objects up again by those names. generate_begin checks and prunes the terrains, sizes
 * per-terrain buffers and areas, runs the prelayer pass and then calls generate_terrain_start,
 * which sets the starting row and the export buffers.
 */
using System;
using System.IO;
using UnityEngine;

public partial class terraincomposer_save : MonoBehaviour {
    public virtual void assign_heightmap(terrain_class preterrain1) {
        int raw_index = preterrain1.raw_file_index;
        // The negative check comes before raw_files is indexed, so an unset index never touches
        // the array.
        if (raw_index < 0) return;
        int raw_resolution = raw_files[raw_index].resolution;
        int byte_index = 0;
        if (!preterrain1.terrain) return;
        if (!preterrain1.terrain.terrainData) return;
        if (!raw_files[raw_index].assigned) return;
        // A raw file smaller than the terrain is allowed: SetHeights at (0,0) then writes only the
        // top-left raw_resolution square and leaves the rest as it was.
        if (raw_resolution > preterrain1.terrain.terrainData.heightmapResolution) {
            Debug.Log("The resolution of " + preterrain1.terrain.name + " is " + preterrain1.terrain.terrainData.heightmapResolution + ", the Raw File resolution is " + raw_resolution + ". The Terrain resolution needs to be the same or higher...");
            return;
        }
        preterrain1.heights = new float[raw_resolution, raw_resolution];
        // The file must hold at least 2 * raw_resolution * raw_resolution bytes, two per sample,
        // or the decode loops index past the end of the array.
        raw_files[raw_index].bytes = File.ReadAllBytes(raw_files[raw_index].file);
        // Mac mode reads each 16-bit sample high byte first, so bytes 0x01,0x02 give (1*256 + 2) /
        // 65535 = 258/65535, about 0.0039. If the mode matches neither branch, heights stays all
        // zero and SetHeights flattens that region.
        if (raw_files[raw_index].mode == raw_mode_enum.Mac) {
            for (int x = 0; x < raw_resolution; x++) {
                for (int y = 0; y < raw_resolution; y++) {
                    preterrain1.heights[x, y] = (raw_files[raw_index].bytes[byte_index++] * 256f + raw_files[raw_index].bytes[byte_index++]) / 65535f;
                }
            }
        }
        if (raw_files[raw_index].mode == raw_mode_enum.Windows) {
            for (int x = 0; x < raw_resolution; x++) {
                for (int y = 0; y < raw_resolution; y++) {
                    // Windows mode reads the low byte first, so the same bytes 0x01,0x02 give (1 +
                    // 2*256) / 65535 = 513/65535.
                    preterrain1.heights[x, y] = (raw_files[raw_index].bytes[byte_index++] + raw_files[raw_index].bytes[byte_index++] * 256f) / 65535f;
                }
            }
        }
        preterrain1.terrain.terrainData.SetHeights(0, 0, preterrain1.heights);
        // The file bytes are only needed for the decode, so the buffer is replaced by an empty
        // array once the heights are written.
        raw_files[raw_index].bytes = new byte[0];
        // Adding (0.5,0.5,1,0.5) to the neutral (0.5,0.5,1,1) gives red 1.0. A second call adds
        // again to reach red 1.5, and from then on the test fails, so the color stops changing.
        if (preterrain1.color_terrain[0] < 1.5f) {
            preterrain1.color_terrain = preterrain1.color_terrain + new Color(0.5f, 0.5f, 1, 0.5f);
        }
        return;
    }

    public virtual void terrain_reset_heightmap(terrain_class preterrain1, bool all) {
        // Starts empty so the all branch below always allocates for the first terrain it reaches.
        float[,] array = new float[0, 0];
        if (!all) {
            if (!preterrain1.terrain) return;
            // Only the terrain is checked here, not terrainData. A new zero array sized to the
            // heightmap flattens the whole terrain to height 0.
            array = new float[preterrain1.terrain.terrainData.heightmapResolution, preterrain1.terrain.terrainData.heightmapResolution];
            preterrain1.terrain.terrainData.SetHeights(0, 0, array);
            preterrain1.color_terrain = new Color(0.5f, 0.5f, 1, 1);
        } else {
            for (int i = 0; i < terrains.Count; i++) {
                if (!terrains[i].terrain) {
                    continue;
                }
                // Sqrt of the element count gives the side of the square buffer, so the buffer is
                // reused while terrains share a resolution: 513x513 has 263169 elements and Sqrt
                // gives 513 again.
                if (terrains[i].terrain.terrainData.heightmapResolution != Mathf.Sqrt(array.Length)) array = new float[terrains[i].terrain.terrainData.heightmapResolution, terrains[i].terrain.terrainData.heightmapResolution];
                terrains[i].terrain.terrainData.SetHeights(0, 0, array);
                terrains[i].color_terrain = new Color(0.5f, 0.5f, 1, 1);
            }
        }
    }

    public virtual void terrain_reset_splat(terrain_class preterrain1) {
        if (!preterrain1.terrain) return;
        // The first splat texture is filled with pure red, which gives the first splat layer full
        // weight; every later texture is filled with zeros in all four channels.
        if (preterrain1.splat_alpha.Length > 0) texture_fill(preterrain1.splat_alpha[0], new Color(1, 0, 0, 0), true);
        if (preterrain1.splat_alpha.Length > 1) {
            for (int i = 1; i < preterrain1.splat_alpha.Length; i++) texture_fill(preterrain1.splat_alpha[i], new Color(0, 0, 0, 0), true);
        }
        // Reads the 1x1 alphamap sample at the corner and writes it back unchanged at the same
        // place.
        preterrain1.terrain.terrainData.SetAlphamaps(0, 0, preterrain1.terrain.terrainData.GetAlphamaps(0, 0, 1, 1));
        preterrain1.color_terrain = new Color(0.5f, 0.5f, 1, 1);
    }

    public virtual void terrain_all_reset_splat() {
        for (int i = 0; i < terrains.Count; i++) terrain_reset_splat(terrains[i]);
    }

    /// <summary>
    /// Sets pixels one by one; apply can be false so a caller can do several fills and call Apply
    /// once.
    /// </summary>
    public virtual void texture_fill(Texture2D texture, Color color, bool apply) {
        int width = texture.width;
        int height = texture.height;
        for (int i = 0; i < height; i++) {
            for (int j = 0; j < width; j++) texture.SetPixel(j, i, color);
        }
        if (apply) texture.Apply();
    }

    public virtual void terrain_reset_trees(terrain_class preterrain1, bool all) {
        if (!all) {
            if (!preterrain1.terrain) return;
            // Assigning an empty array removes every tree instance from the terrain.
            preterrain1.terrain.terrainData.treeInstances = new TreeInstance[0];
            preterrain1.color_terrain = new Color(0.5f, 0.5f, 1, 1);
        } else {
            for (int i = 0; i < terrains.Count; i++) {
                if (!terrains[i].terrain) {
                    continue;
                }
                terrains[i].terrain.terrainData.treeInstances = new TreeInstance[0];
                terrains[i].color_terrain = new Color(0.5f, 0.5f, 1, 1);
            }
        }
    }

    public virtual void terrain_reset_grass(terrain_class preterrain1, bool all) {
        int[,] array = new int[0, 0];
        int detail_index;
        if (!all) {
            if (!preterrain1.terrain) return;
            // The buffer is zero, and one SetDetailLayer call per detail prototype clears every
            // grass layer.
            array = new int[preterrain1.terrain.terrainData.detailResolution, preterrain1.terrain.terrainData.detailResolution];
            detail_index = 0;
            while (detail_index < preterrain1.terrain.terrainData.detailPrototypes.Length) {
                preterrain1.terrain.terrainData.SetDetailLayer(0, 0, detail_index, array);
                detail_index++;
            }
            preterrain1.color_terrain = new Color(0.5f, 0.5f, 1, 1);
        } else {
            for (int i = 0; i < terrains.Count; i++) {
                if (!terrains[i].terrain) {
                    continue;
                }
                // Same reuse rule as the heightmap reset: the zero buffer is made again only when
                // the detail resolution changes from one terrain to the next.
                if (terrains[i].terrain.terrainData.detailResolution != Mathf.Sqrt(array.Length)) array = new int[terrains[i].terrain.terrainData.detailResolution, terrains[i].terrain.terrainData.detailResolution];
                detail_index = 0;
                while (detail_index < terrains[i].terrain.terrainData.detailPrototypes.Length) {
                    terrains[i].terrain.terrainData.SetDetailLayer(0, 0, detail_index, array);
                    detail_index++;
                }
                terrains[i].color_terrain = new Color(0.5f, 0.5f, 1, 1);
            }
        }
    }

    /// <summary>
    /// Returns true when another entry (a different terrain_class object) points at the same
    /// Terrain, and then clears preterrain.terrain. After that clear the null test fails, so the
    /// clear happens at most once per call.
    /// </summary>
    public virtual bool terrains_check_double(terrain_class preterrain) {
        bool result = false;
        for (int i = 0; i < terrains.Count; i++) if (terrains[i].terrain == preterrain.terrain && preterrain.terrain != null && terrains[i] != preterrain) {
            preterrain.terrain = null;
            result = true;
        }
        return result;
    }

    public virtual void erase_terrain(int number) {
        // The list is never left empty: with one entry left it is replaced by a fresh
        // terrain_class instead of being removed.
        if (terrains.Count > 1) terrains.RemoveAt(number); else terrains[number] = new terrain_class();
        // A single remaining terrain goes back to tile (0,0) in a 1x1 grid.
        if (terrains.Count == 1) {
            terrains[0].tile_x = 0;
            terrains[0].tile_z = 0;
            terrains[0].tiles = new Vector2(1, 1);
        }
        set_smooth_tool_terrain_popup();
        set_terrain_text();
    }

    /// <summary>
    /// Inverse of set_references: finds scene objects by the names stored there. GameObject.Find
    /// returns only active objects, so inactive ones stay unresolved.
    /// </summary>
    public virtual void restore_references() {
        GameObject parent_object = null;
        for (int i = 0; i < terrains.Count; i++) {
            GameObject terrain_object = null;
            if (terrains[i].name != string.Empty) {
                terrain_object = GameObject.Find(terrains[i].name);
                // The terrain reference is overwritten whenever an object with the stored name
                // exists, and becomes null if that object has no Terrain component.
                if (terrain_object) terrains[i].terrain = (Terrain)terrain_object.GetComponent(typeof(Terrain));
            }
        }
        for (int j = 0; j < prelayers.Count; j++) {
            for (int k = 0; k < prelayers[j].layer.Count; k++) {
                for (int l = 0; l < prelayers[j].layer[k].object_output.@object.Count; l++) {
                    object_class object_entry = prelayers[j].layer[k].object_output.@object[l];
                    // Placed objects and parents are looked up only when the reference is missing
                    // and a name is stored, so links that are already set are kept.
                    if (object_entry.name != string.Empty && !object_entry.object1) object_entry.object1 = GameObject.Find(object_entry.name);
                    if (object_entry.parent_name == string.Empty || object_entry.parent) continue;
                    parent_object = GameObject.Find(object_entry.parent_name);
                    if (parent_object) object_entry.parent = parent_object.transform;
                }
            }
        }
    }

    /// <summary>
    /// Copies the current names of referenced terrains, objects and parents into the name fields
    /// that restore_references searches by. Entries with no reference keep their old names.
    /// </summary>
    public virtual void set_references() {
        for (int i = 0; i < terrains.Count; i++) if (terrains[i].terrain) terrains[i].name = terrains[i].terrain.name;
        for (int j = 0; j < prelayers.Count; j++) {
            for (int k = 0; k < prelayers[j].layer.Count; k++) {
                for (int l = 0; l < prelayers[j].layer[k].object_output.@object.Count; l++) {
                    object_class object_entry = prelayers[j].layer[k].object_output.@object[l];
                    if (object_entry.object1) object_entry.name = object_entry.object1.name;
                    if (object_entry.parent) object_entry.parent_name = object_entry.parent.name;
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 when color lies outside the box spanned by start and end. Inside it returns the
    /// summed offset from start over the summed range, so start (0,0,0), end (1,1,1) and color
    /// (0.5,0.2,0.3) give 1.0/3, about 0.33.
    /// </summary>
    public virtual float calc_color_pos(Color color, Color color_start, Color color_end) {
        // color_swap keeps the original start, so each channel can swap on its own: start (1,0,0)
        // and end (0,1,1) become red 0..1 while green and blue stay as given.
        Color color_swap = color_start;
        Color color_range;
        if (!(color_start.r <= color_end.r)) {
            color_start.r = color_end.r;
            color_end.r = color_swap.r;
        }
        if (!(color_start.g <= color_end.g)) {
            color_start.g = color_end.g;
            color_end.g = color_swap.g;
        }
        if (!(color_start.b <= color_end.b)) {
            color_start.b = color_end.b;
            color_end.b = color_swap.b;
        }
        color_range = color_end - color_start;
        color -= color_start;
        float result;
        // Written as !(b >= 0) and !(b <= range), a NaN blue channel also yields 0. Alpha is
        // ignored in every test.
        if (color.r < 0 || color.g < 0 || !(color.b >= 0)) result = 0; else if (color.r > color_range.r || color.g > color_range.g || !(color.b <= color_range.b)) result = 0; else {
            float range_sum = color_range.r + color_range.g + color_range.b;
            float color_sum = color.r + color.g + color.b;
            // A zero total range, where start equals end on every channel, returns 1 for the only
            // color that passes the bounds tests.
            result = range_sum != 0 ? color_sum / range_sum : 1;
        }
        return result;
    }

    /// <summary>
    /// Uses the same per-channel ordering as calc_color_pos and returns true when red, green and
    /// blue each lie within their bounds, both ends inclusive.
    /// </summary>
    public virtual bool color_in_range(Color color, Color color_start, Color color_end) {
        Color color_swap = color_start;
        if (!(color_start.r <= color_end.r)) {
            color_start.r = color_end.r;
            color_end.r = color_swap.r;
        }
        if (!(color_start.g <= color_end.g)) {
            color_start.g = color_end.g;
            color_end.g = color_swap.g;
        }
        if (!(color_start.b <= color_end.b)) {
            color_start.b = color_end.b;
            color_end.b = color_swap.b;
        }
        return !(color.r < color_start.r) && !(color.r > color_end.r) && !(color.g < color_start.g) && !(color.g > color_end.g) && !(color.b < color_start.b) && !(color.b > color_end.b);
    }

    public virtual Color random_color_from_range(Color color_start, Color color_end) {
        Color result = default(Color);
        AnimationCurve curve_red = AnimationCurve.Linear(0, color_start.r, 1, color_end.r);
        AnimationCurve curve_green = AnimationCurve.Linear(0, color_start.g, 1, color_end.g);
        AnimationCurve curve_blue = AnimationCurve.Linear(0, color_start.b, 1, color_end.b);
        // One random time is used for all three curves, so the result lies on the straight line
        // from start to end, not anywhere in the box. Alpha stays 0 from default(Color).
        float time = UnityEngine.Random.Range(0f, 1f);
        result.r = curve_red.Evaluate(time);
        result.g = curve_green.Evaluate(time);
        result.b = curve_blue.Evaluate(time);
        return result;
    }

    /// <summary>
    /// Splits a 0..1 value into two bytes stored in byte_hi and byte_lo: 0.5 becomes 32767.5,
    /// truncated to 32767, which gives byte_hi 127 and byte_lo 255.
    /// </summary>
    public virtual void convert_16to8_bit(float value) {
        value *= 65535f;
        ushort value16 = (ushort)value;
        byte_hi = value16 >> 8;
        byte_lo = value16 - (byte_hi << 8);
    }

    public virtual void convert_24to8_bit(float value) {
        // The scale is 2^23: 0.5 becomes 4194304 (0x400000), giving byte_hi2 64, byte_hi 0 and
        // byte_lo 0, and 1.0 gives byte_hi2 128.
        value *= 8388608f;
        uint value24 = (uint)value;
        byte_hi2 = (int)(value24 >> 16);
        byte_hi = ((int)value24 - (byte_hi2 << 16)) >> 8;
        byte_lo = (int)value24 - (byte_hi2 << 16) - (byte_hi << 8);
    }

    /// <summary>
    /// Returns -1 when no capture object is set and 1 otherwise. Each triangle of every child mesh
    /// is projected onto the X/Z plane around the pivot and drawn as three lines into a new
    /// texture, which is exported and then destroyed.
    /// </summary>
    public virtual int export_meshcapture() {
        MeshFilter[] mesh_filters;
        Vector3[] vertices;
        Texture2D texture;
        Vector3[] points;
        int[] triangles;
        Mesh mesh;
        Vector3 pivot_position;
        Transform mesh_transform;
        Color[] background_pixels;
        Color[] clear_pixels;
        if (!meshcapture_tool_object) return -1;
        mesh_filters = meshcapture_tool_object.GetComponentsInChildren<MeshFilter>();
        texture = new Texture2D(meshcapture_tool_image_width, meshcapture_tool_image_height);
        points = new Vector3[3];
        // With Clamp, SetPixel calls that Line makes outside the image land on the nearest edge
        // pixel instead of wrapping around.
        texture.wrapMode = TextureWrapMode.Clamp;
        // Without a pivot the capture object's own position becomes the image center.
        if (meshcapture_tool_pivot) pivot_position = meshcapture_tool_pivot.position; else pivot_position = meshcapture_tool_object.transform.position;
        if (mesh_filters != null) {
            background_pixels = new Color[meshcapture_tool_image_width * meshcapture_tool_image_height];
            for (int j = 0; j < background_pixels.Length; j++) {
                background_pixels[j] = meshcapture_background_color;
            }
            texture.SetPixels(background_pixels);
            for (int k = 0; k < mesh_filters.Length; k++) {
                // Gets the MeshFilter on the same GameObject as the filter found and uses its
                // shared mesh; filters without a mesh are skipped.
                mesh = ((MeshFilter)mesh_filters[k].GetComponent(typeof(MeshFilter))).sharedMesh;
                if (!mesh) {
                    continue;
                }
                vertices = mesh.vertices;
                triangles = mesh.triangles;
                mesh_transform = mesh_filters[k].gameObject.transform;
                // The mesh must have normals whenever it has triangles, since each triangle reads
                // the normal of its first vertex.
                Vector3[] normals = mesh.normals;
                for (int i = 0; i < triangles.Length / 3; i++) {
                    int index0 = triangles[i * 3];
                    int index1 = triangles[i * 3 + 1];
                    int index2 = triangles[i * 3 + 2];
                    points[0] = mesh_transform.TransformPoint(vertices[index0]) - pivot_position;
                    points[1] = mesh_transform.TransformPoint(vertices[index1]) - pivot_position;
                    points[2] = mesh_transform.TransformPoint(vertices[index2]) - pivot_position;
                    Vector3 normal = normals[index0];
                    normal.Normalize();
                    color1 = meshcapture_tool_color;
                    if (meshcapture_tool_shadows) {
                        // Shading uses the absolute mean of the first vertex's normal components,
                        // scaled by the tool color: a normal of (0,1,0) gives 1/3 of each tool
                        // channel.
                        color1.r = Mathf.Abs((normal.x + normal.y + normal.z) / 3);
                        color1.g = Mathf.Abs((normal.x + normal.y + normal.z) / 3);
                        color1.b = Mathf.Abs((normal.x + normal.y + normal.z) / 3);
                        color1.r = color1.r * meshcapture_tool_color.r;
                        color1.g = color1.g * meshcapture_tool_color.g;
                        color1.b = color1.b * meshcapture_tool_color.b;
                    }
                    // Scales the offsets from the pivot and moves them to the image center: with
                    // scale 2 and width 512, an x offset of 10 becomes 20 + 256 = 276. The width
                    // and height halves use integer division, so 513 gives 256.
                    points[0].x *= meshcapture_tool_scale;
                    points[0].z *= meshcapture_tool_scale;
                    points[0].y *= meshcapture_tool_scale;
                    points[0].x += meshcapture_tool_image_width / 2;
                    points[0].z += meshcapture_tool_image_height / 2;
                    points[0].y += meshcapture_tool_image_height / 2;
                    points[1].x *= meshcapture_tool_scale;
                    points[1].z *= meshcapture_tool_scale;
                    points[1].y *= meshcapture_tool_scale;
                    points[1].x += meshcapture_tool_image_width / 2;
                    points[1].z += meshcapture_tool_image_height / 2;
                    points[1].y += meshcapture_tool_image_height / 2;
                    points[2].x *= meshcapture_tool_scale;
                    points[2].z *= meshcapture_tool_scale;
                    points[2].y *= meshcapture_tool_scale;
                    points[2].x += meshcapture_tool_image_width / 2;
                    points[2].z += meshcapture_tool_image_height / 2;
                    points[2].y += meshcapture_tool_image_height / 2;
                    float offset_x = 0;
                    // Only x and z are drawn, so y is scaled but not used and the image is a view
                    // from above.
                    Line(texture, (int)(points[0].x - offset_x), (int)points[0].z, (int)(points[1].x - offset_x), (int)points[1].z, color1);
                    Line(texture, (int)(points[0].x - offset_x), (int)points[0].z, (int)(points[2].x - offset_x), (int)points[2].z, color1);
                    Line(texture, (int)(points[1].x - offset_x), (int)points[1].z, (int)(points[2].x - offset_x), (int)points[2].z, color1);
                }
            }
            // Stores the four components from convert_float_to_color in the alpha channel of
            // pixels (0,0) to (3,0), so the scale can be read back from the image.
            if (meshcapture_tool_save_scale) {
                Color scale_color = convert_float_to_color(meshcapture_tool_scale);
                Color pixel = texture.GetPixel(0, 0);
                pixel[3] = scale_color[0];
                texture.SetPixel(0, 0, pixel);
                pixel = texture.GetPixel(1, 0);
                pixel[3] = scale_color[1];
                texture.SetPixel(1, 0, pixel);
                pixel = texture.GetPixel(2, 0);
                pixel[3] = scale_color[2];
                texture.SetPixel(2, 0, pixel);
                pixel = texture.GetPixel(3, 0);
                pixel[3] = scale_color[3];
                texture.SetPixel(3, 0, pixel);
            }
            texture.Apply();
            export_texture_to_file(export_path, export_file, texture);
        }
        clear_pixels = new Color[2];
        // The texture is shrunk to 1x1 and applied before DestroyImmediate releases it.
        texture.Resize(1, 1);
        texture.SetPixels(clear_pixels);
        texture.Apply();
        DestroyImmediate(texture);
        return 1;
    }

    /// <summary>
    /// Integer line drawing that steps along the longer axis one pixel at a time and plots both end
    /// points. From (0,0) to (4,2) it plots (0,0),(1,1),(2,1),(3,2),(4,2).
    /// </summary>
    public virtual void Line(Texture2D tex, int x0, int y0, int x1, int y1, Color col) {
        int dy = y1 - y0;
        int dx = x1 - x0;
        int step_y;
        if (dy < 0) {
            dy = -dy;
            step_y = -1;
        } else step_y = 1;
        int step_x;
        if (dx < 0) {
            dx = -dx;
            step_x = -1;
        } else step_x = 1;
        // Doubling dx and dy keeps the half-step start value of fraction an integer.
        dy <<= 1;
        dx <<= 1;
        tex.SetPixel(x0, y0, col);
        int fraction;
        // When dx equals dy the y branch runs. A zero-length line enters neither loop and plots
        // only the start pixel.
        if (dx > dy) {
            fraction = dy - (dx >> 1);
            while (x0 != x1) {
                if (fraction >= 0) {
                    y0 += step_y;
                    fraction -= dx;
                }
                x0 += step_x;
                fraction += dy;
                tex.SetPixel(x0, y0, col);
            }
        } else {
            fraction = dx - (dy >> 1);
            while (y0 != y1) {
                if (fraction >= 0) {
                    x0 += step_x;
                    fraction -= dy;
                }
                y0 += step_y;
                fraction += dx;
                tex.SetPixel(x0, y0, col);
            }
        }
    }

    /// <summary>
    /// Fills with one SetPixels call and does not call Apply, so the caller must apply the texture,
    /// as generate_terrain_start does.
    /// </summary>
    public virtual void texture_fill_color(Texture2D texture1, Color color) {
        int pixel_count = texture1.width * texture1.height;
        Color[] pixels = new Color[pixel_count];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
        texture1.SetPixels(0, 0, texture1.width, texture1.height, pixels);
    }

    /// <summary>
    /// Sets the placed counter to zero on every tree of every tree-output layer, for the current
    /// prelayer only.
    /// </summary>
    public virtual void tree_placed_reset() {
        for (int i = 0; i < prelayer.layer.Count; i++) if (prelayer.layer[i].output == layer_output_enum.tree) {
            for (int j = 0; j < prelayer.layer[i].tree_output.tree.Count; j++) prelayer.layer[i].tree_output.tree[j].placed = 0;
        }
    }

    /// <summary>
    /// Returns 1 on success or a negative code for the failed check: -6 slice tool without terrain,
    /// -1 find_terrain failed, -3 no splats, -5 a single splat, -7 or -8 fewer splats or detail
    /// prototypes than the first terrain, -2 no terrains or no layers. A return partway through the
    /// loop leaves earlier terrains with their areas already moved.
    /// </summary>
    public virtual int generate_begin() {
        // only_heightmap is only ever set to true here, and only when heightmap output is the sole
        // output enabled.
        if (heightmap_output && !color_output && !splat_output && !tree_output && !grass_output && !object_output) only_heightmap = true;
        prelayer = prelayers[0];
        // A fixed seed makes each run draw the same random sequence.
        UnityEngine.Random.seed = 10;
        // Stores the reciprocal of the minimum density: a minimum of 0.25 gives 4.
        if (settings.resolution_density) settings.resolution_density_conversion = 1 / settings.resolution_density_min;
        if (slice_tool_active && !slice_tool_terrain) return -6;
        prelayer.count_terrain = 0;
        generate_world_mode = prelayers[0].prearea.active;
        int old_index = 0;
        // index becomes the position after earlier removals and index_old the position in the
        // original list. For [A, B without terrain, C], C gets index 1 and index_old 2.
        for (int i = 0; i < terrains.Count; i++) {
            terrains[i].index = i;
            terrains[i].index_old = old_index;
            old_index++;
            if (!terrains[i].terrain) {
                terrains.RemoveAt(i);
                i--;
            } else if (!terrains[i].terrain.terrainData) {
                terrains.RemoveAt(i);
                i--;
            }
        }
        if (!find_terrain()) return -1;
        get_terrains_position();
        preterrain = terrains[prelayer.count_terrain];
        for (int j = 0; j < terrains.Count; j++) {
            if (terrains[j].prearea.resolution_mode == resolution_mode_enum.Automatic) select_automatic_step_resolution(terrains[j], terrains[j].prearea);
            set_area_resolution(terrains[j], terrains[j].prearea);
            // area_old keeps the rounded local area before it is moved into world X/Z by the
            // terrain position.
            terrains[j].prearea.round_area_to_step(terrains[j].prearea.area);
            terrains[j].prearea.area_old = terrains[j].prearea.area;
            terrains[j].prearea.area.x += terrains[j].terrain.transform.position.x;
            terrains[j].prearea.area.y += terrains[j].terrain.transform.position.z;
            // Widens the area by half a step on its xMax side and its yMin side; a step of (2,2)
            // adds 1 to each.
            terrains[j].prearea.area.xMax += terrains[j].prearea.step.x / 2;
            terrains[j].prearea.area.yMin -= terrains[j].prearea.step.y / 2;
            if (terrains[j].tree_instances.Count > 0) terrains[j].tree_instances.Clear();
            if (heightmap_output) terrains[j].heights = new float[terrains[j].terrain.terrainData.heightmapResolution, terrains[j].terrain.terrainData.heightmapResolution];
            if (color_output) {
                terrains[j].splat_length = terrains[j].terrain.terrainData.splatPrototypes.Length;
                // With fewer than three splat prototypes, color output first assigns splat
                // textures to the terrain. splat_length is not read again afterwards.
                if (terrains[j].splat_length < 3) {
                    set_terrain_splat_textures(terrains[j], terrains[j]);
                    check_synchronous_terrain_splat_textures(terrains[j]);
                }
                get_terrain_settings(terrains[j], "(spl)");
                terrains[j].splat = new float[terrains[j].splat_length];
                // Rounds the layer buffer up to a multiple of 4: 5 splats give Ceil(1.25) * 4 = 8.
                terrains[j].splat_layer = new float[(int)(Mathf.Ceil(terrains[j].splat_length / 4f) * 4)];
            } else if (splat_output) {
                terrains[j].splat_length = terrains[j].terrain.terrainData.splatPrototypes.Length;
                if (terrains[j].splat_length == 0 && (color_output || splat_output)) {
                    preterrain = terrains[j];
                    return -3;
                }
                if (terrains[j].splat_length == 1 && splat_output) {
                    preterrain = terrains[j];
                    return -5;
                }
                // Every terrain must have at least as many splat prototypes as the first terrain;
                // preterrain is set to the one that fails so the caller can report it.
                if (terrains[j].splat_length < terrains[0].splat_length) {
                    preterrain = terrains[j];
                    return -7;
                }
                terrains[j].splat = new float[terrains[j].splat_length];
                terrains[j].splat_layer = new float[(int)(Mathf.Ceil(terrains[j].splat_length / 4f) * 4)];
            }
            if (!grass_output) continue;
            terrains[j].grass_detail = new detail_class[terrains[j].terrain.terrainData.detailPrototypes.Length];
            if (terrains[j].terrain.terrainData.detailPrototypes.Length < terrains[0].terrain.terrainData.detailPrototypes.Length) {
                preterrain = terrains[j];
                return -8;
            }
            for (int k = 0; k < terrains[j].grass_detail.Length; k++) {
                terrains[j].grass_detail[k] = new detail_class();
                // The detail maps are sized from the terrain_class detail_resolution field, not
                // from terrainData.
                terrains[j].grass_detail[k].detail = new int[(int)terrains[j].detail_resolution, (int)terrains[j].detail_resolution];
            }
            terrains[j].grass = new float[terrains[j].terrain.terrainData.detailPrototypes.Length];
        }
        if (terrains.Count == 0) return -2;
        generate_pause = false;
        prelayer_stack.Add(0);
        link_placed_reference();
        // heightmap_output_layer is read only after this pass, so whatever the pass records there
        // is seen; when it is false, heightmap output is switched off for this run.
        loop_prelayer("(gfc)(slv)(ocr)(asr)(cpo)(ias)(eho)(st)(cmn)(lrf)(ed)", 0, false);
        if (!heightmap_output_layer) heightmap_output = false;
        if (prelayer.layer.Count == 0) return -2;
        if (prelayers.Count > 1) area_stack_enabled = true;
        generate_time_start = Time.realtimeSinceStartup;
        generate_time = 0;
        tree_number = 0;
        generate_terrain_start();
        return 1;
    }

    /// <summary>
    /// Picks as resolution mode the largest resolution among the enabled outputs, tried in the
    /// order heightmap, splatmap, detail, tree, object. The comparison is strict, so the earlier
    /// output wins a tie. Heightmap 513, alphamap 512 and detail 1024 with grass on choose
    /// Detailmap, and Detailmap is also the choice when nothing qualifies.
    /// </summary>
    public virtual void select_automatic_step_resolution(terrain_class preterrain1, area_class prearea) {
        int max_resolution = 0;
        if (preterrain1.terrain.terrainData.heightmapResolution > max_resolution && heightmap_output) {
            max_resolution = preterrain1.terrain.terrainData.heightmapResolution;
            prearea.resolution_mode = resolution_mode_enum.Heightmap;
        }
        if (preterrain1.terrain.terrainData.alphamapResolution > max_resolution && (color_output || splat_output)) {
            max_resolution = preterrain1.terrain.terrainData.alphamapResolution;
            prearea.resolution_mode = resolution_mode_enum.Splatmap;
        }
        if (preterrain1.terrain.terrainData.detailResolution > max_resolution && grass_output) {
            max_resolution = preterrain1.terrain.terrainData.detailResolution;
            prearea.resolution_mode = resolution_mode_enum.Detailmap;
        }
        if (prearea.tree_resolution > max_resolution && tree_output && prearea.tree_resolution_active) {
            max_resolution = prearea.tree_resolution;
            prearea.resolution_mode = resolution_mode_enum.Tree;
        }
        if (prearea.object_resolution > max_resolution && object_output && prearea.object_resolution_active) {
            max_resolution = prearea.object_resolution;
            prearea.resolution_mode = resolution_mode_enum.Object;
        }
        if (max_resolution == 0) {
            prearea.resolution_mode = resolution_mode_enum.Detailmap;
        }
    }

    public virtual void generate_terrain_start() {
        // Outside world mode the prelayer takes the current terrain's area, and only that terrain
        // is marked on_row.
        if (!generate_world_mode) {
            prelayer.prearea = preterrain.prearea;
            for (int i = 0; i < terrains.Count; i++) terrains[i].on_row = false;
            preterrain.on_row = true;
        }
        // Generation starts from the top edge of the area.
        prelayer.y = prelayer.prearea.area.yMax;
        select_image_prelayer();
        if (button_export) {
            // Two bytes per height sample: a 513 heightmap needs 513 * 513 * 2 = 526338 bytes.
            if (heightmap_output) export_bytes = new byte[(int)(Mathf.Pow(preterrain.terrain.terrainData.heightmapResolution, 2) * 2)];
            if (!export_texture) export_texture = new Texture2D(1, 1);
            // The export texture is created once if missing, then resized to the area resolution
            // as RGB24 without mipmaps, filled with black and applied.
            export_texture.Resize((int)preterrain.prearea.resolution, (int)preterrain.prearea.resolution, TextureFormat.RGB24, false);
            texture_fill_color(export_texture, Color.black);
            export_texture.Apply();
        }
    }
}
