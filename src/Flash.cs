using System;
using System.Collections.Generic;
using UnityEngine;

public class Flash : MonoBehaviour
{
	float timer;
	public float timePeriod = 0.25f;
	public List<GameObject> items;

	// Start is called before the first frame update
	void Start()
	{
		// A random starting phase keeps several blinkers from toggling in step.
		timer = (float)new System.Random().NextDouble() * timePeriod;
	}

	// Update is called once per frame
	void Update()
	{
		timer += Time.deltaTime;
		if (timer >= timePeriod)
		{
			// Subtracting the period, rather than resetting to zero, keeps the blink rate steady
			// when frames run long.
			timer -= timePeriod;
			for (int i = 0; i < items.Count; i++)
			{
				GameObject g = items[i];
				g.SetActive(!g.activeSelf);
			}
		}
	}
}
