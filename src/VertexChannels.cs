using System;

/// <summary>
/// Which per-vertex channels a baked mesh holds besides positions. Saved in cached mesh files, so
/// the values must not change.
/// </summary>
[Flags]
public enum VertexChannels
{
    None = 0,
    Colors = 1 << 0,
    Normals = 1 << 1,
    UV = 1 << 2,
    All = Colors | Normals | UV
}
