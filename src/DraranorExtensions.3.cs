/*
 * Reads the shared mesh's vertex colours, shifts each by hue, saturation, value and alpha factors
 * through HSVShift, then writes them to the filter's own mesh instance.
 */
using UnityEngine;

public static partial class DraranorExtensions
{
    public static void UpdateVertexColor(this MeshFilter mesh, float hueOffset, float hue, float saturation, float value, float reflection) {
        var colours = mesh.sharedMesh.colors32;

        for (int i = 0; i < colours.Length; i++) {
            ref var colour = ref colours[i];
            colour = colours[i].HSVShift(hueOffset, hue, saturation, value, reflection);
        }

        mesh.mesh.colors32 = colours;
    }
}
