using System.Collections.Generic;
using UnityEngine;

// Shows one of a model's renderers (Lods, finest first) by its distance to the camera: Lods[i] up to Distances[i];
// none beyond the last. Switched off for all models (Enabled) while a scene is set up; CameraTransform, when set,
// stands for the main camera.
public class LevelOfDetail : MonoBehaviour
{
	public static bool Enabled = true;
	public static Transform CameraTransform;
	public List<Renderer> Lods = new List<Renderer>();
	public List<float> Distances = new List<float>();
	private int current = -2;

	public void Start()
	{
		current = -2;
	}

	public void Update()
	{
		Transform view = CameraTransform;
		if (view == null && Camera.main != null) {
			view = Camera.main.transform;
		}
		if (!Enabled || view == null) {
			return;
		}
		float distance = Vector3.Distance(view.position, transform.position);
		int level = Distances.FindIndex(d => distance <= d);
		if (level == current) {
			return;
		}
		current = level;
		for (int i = 0; i < Lods.Count; i++) {
			if (Lods[i] != null) {
				Lods[i].enabled = i == level;
			}
		}
	}
}
