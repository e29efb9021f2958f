using UnityEngine.UI;

/// <summary>
/// An Image whose sprite is a signed distance field, so icons stay sharp at any size. It is filled
/// like a plain Image (sprite, color); the distance-field shading is the material's job.
/// </summary>
public class SdfImage : Image
{
}
