/*
 * Shows the renderers of the listed targets while this component is enabled and hides them when it
 * is disabled or on Awake. Null targets and targets without a renderer are skipped.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

using Audio;

[UsedImplicitly]
public class TriggerRendererScript : AssetContext
{
    public List<GameObject> Targets = new List<GameObject>();

    public override void Awake()
    {
        base.Awake();
        // Targets start hidden here, and only OnEnable turns them on.
        foreach (GameObject t in Targets)
        {
            if (t != null && t.renderer != null)
            t.renderer.enabled = false;
        }
    }

    public override void OnDisable()
    {
        foreach (GameObject t in Targets)
        {
            if (t != null)
                if (t.renderer != null) 
                    t.renderer.enabled = false;
        }
        base.OnDisable();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        foreach (GameObject t in Targets)
        {
            if (t != null)
                if (t.renderer != null) 
                    t.renderer.enabled = true;
        }
    }
}
