/*
 * Component holding a Texture2D reference for other code to read.
 */
using JetBrains.Annotations;
using UnityEngine;

[UsedImplicitly]
public class FeatureMapTexture : MonoBehaviour
{
    public Texture2D FeatureMap;
}
