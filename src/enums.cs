/// <summary>
/// Declares the option sets that the filter, layer, output and settings classes store as fields: a
/// layer's output kind, image and raw modes, a filter's condition type and how its value is
/// combined, subfilter modes and curve types. Two of them, distance_rotation_mode_enum and
/// distance_mode_enum, declare no members, so their fields keep the default 0 unless a cast value
/// is assigned.
/// </summary>
public enum layer_output_enum { heightmap, color, splat, tree, grass, @object }
public enum image_mode_enum { Terrain, MultiTerrain, Area }
public enum raw_mode_enum { Windows, Mac }
public enum resolution_mode_enum { Automatic, Heightmap, Splatmap, Detailmap, Tree, Object }
public enum distance_level_enum { This, Layer, LayerLevel, Global }
public enum object_mode_enum { Normal, LinePlacement }
public enum filter_devices_enum { Standard, Math }
public enum condition_type_enum { Height, Current, Always, Steepness, Direction, Image, RawHeightmap, Random, RandomRange, MaxCount }
public enum change_mode_enum { filter, layer }
public enum device2_type_enum { Sin, Cos }
public enum curve_type_enum { Normal, Random, Perlin }
public enum condition_output_enum { add, subtract, change, multiply, devide, average, difference, max, min }
public enum subfilter_mode_enum { strength, smooth, lerp }
public enum subfilter_output_enum { add, subtract, min, max, average }
public enum list_condition_enum { Terrain }
public enum select_mode_enum { free, select }
public enum distance_rotation_mode_enum { }
public enum distance_mode_enum { }
