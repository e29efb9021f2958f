/*
 * Declares FilterPreview's serialized bake config, light, and mesh array fields.
 */
using UnityEngine;

public class FilterPreview : MonoBehaviour
{
	[SerializeField]
	private VertexBakeConfig bakeConfig;

	[SerializeField]
	private UnityEngine.Light bakeLight;

	private Mesh[] uberMeshs;
}
