/*
 * Holds ambient gradient colours and up to two directional lights, then colours a surface normal
 * as hemispheric ambient plus two clamped Lambert terms.
 */
using System;
using UnityEngine;

[Serializable]
public class LightBakeParams
{
	public Color ambientTop;
	public Color ambientMid;
	public Color ambientBot;
	public Color lightColor;
	public Color lightColor1;
	public Vector3 lightDir;
	public Vector3 lightDir1;

	public void UseCurrentAmbient()
	{
		ambientTop = RenderSettings.ambientSkyColor.linear;
		ambientMid = RenderSettings.ambientEquatorColor.linear;
		ambientBot = RenderSettings.ambientGroundColor.linear;
	}

	public void Set(Light light)
	{
		// Negated so the vector points from the surface toward the light, matching the dot product
		// in CalcLighting.
		lightDir = -light.transform.forward;
		lightColor = light.color * light.intensity;
	}

	public void Set(Vector3 direction, Color color)
	{
		lightDir = direction;
		lightColor = color;
	}

	public void Set(Light[] lights)
	{
		if(lights.Length < 1) return;
		Set(lights[0]);
		
		if(lights.Length < 2) return;
		lightDir1 = -lights[1].transform.forward;
		lightColor1 = lights[1].color * lights[1].intensity;
	}

	public Color CalcLighting(Vector3 normal)
	{
		float yVal = normal.y;
		// A normal with y = 0.5 takes half mid and half top, and y = -1 takes pure bottom; ambient
		// is blended in linear space and converted back with gamma.
		var ambient = (
			(yVal > 0)
			? ((ambientMid) * (1f-yVal) + (ambientTop) * (    yVal   ))
			: ((ambientMid) * (1f+yVal) + (ambientBot) * (   -yVal   ))
		);

		var light = lightColor * Mathf.Max(0f, Vector3.Dot(normal, lightDir));
		var light1 = lightColor1 * Mathf.Max(0f, Vector3.Dot(normal, lightDir1));

		return (ambient.gamma + light + light1);
	}
}
