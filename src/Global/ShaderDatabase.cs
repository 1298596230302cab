/*
 * Spawns a preview cube for each distinct material used by any renderer under the root of this
 * object's hierarchy. The cubes are parented to the single enabled main camera, and DestroySpawned
 * removes them. Any failed check logs an error and spawns nothing.
 */
using System;
using System.Collections.Generic;
using AppCore;
using UnityEngine;


public class ShaderDatabase : MonoBehaviour
{
	public void DestroySpawned()
	{
		if (this.spawnedObjects != null)
		{
			foreach (GameObject obj in this.spawnedObjects)
			{
				UnityEngine.Object.Destroy(obj);
			}
		}
	}

	public void SpawnMaterialSpheres()
	{
		GameObject gameObject = base.gameObject;
		// Climbs to the hierarchy root so materials from sibling branches are included.
		while (gameObject.transform.parent != null)
		{
			gameObject = gameObject.transform.parent.gameObject;
		}
		Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>();
		if (componentsInChildren == null || componentsInChildren.Length == 0)
		{
			GameLog.LogError("There are no Renderers in/below " + base.gameObject.name, base.gameObject);
			return;
		}
		List<Material> list = new List<Material>();
		foreach (Renderer renderer in componentsInChildren)
		{
			foreach (Material item in renderer.sharedMaterials)
			{
				// Keeps each material once, even when several renderers share it.
				if (!list.Contains(item))
				{
					list.Add(item);
				}
			}
		}
		if (list.Count == 0)
		{
			return;
		}
		GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
		if (cameras == null || cameras.Length == 0)
		{
			GameLog.LogError("No MainCamera found", null);
			return;
		}
		// Exactly one MainCamera-tagged object is required, and its Camera must be enabled.
		if (cameras.Length > 1)
		{
			GameLog.LogError("More than one MainCamera found!", null);
			return;
		}
		Camera mainCamera = cameras[0].GetComponent<Camera>();
		if (mainCamera == null)
		{
			GameLog.LogError("GameObject tagged as MainCamera has no camera", cameras[0]);
			return;
		}
		if (!mainCamera.enabled)
		{
			GameLog.LogError("MainCamera is disabled", cameras[0]);
			return;
		}
		this.spawnedObjects = new GameObject[list.Count];
		for (int j = 0; j < list.Count; j++)
		{
			this.spawnedObjects[j] = GameObject.CreatePrimitive(PrimitiveType.Cube);
			this.spawnedObjects[j].transform.parent = cameras[0].transform;
			this.spawnedObjects[j].transform.localPosition = Vector3.zero;
			Vector3 localPosition = this.spawnedObjects[j].transform.localPosition;
			// Cubes line up straight ahead of the camera, half a unit apart, starting 4 units out;
			// the third material sits at 5.
			localPosition.z += 4f + (float)j * 0.5f;
			this.spawnedObjects[j].transform.localPosition = localPosition;
			this.spawnedObjects[j].renderer.material = list[j];
		}
	}

	private GameObject[] spawnedObjects;
}
