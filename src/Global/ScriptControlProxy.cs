/*
 * Component holding a ControlNode reference for other code to read.
 */
using JetBrains.Annotations;
using UnityEngine;

[UsedImplicitly]
public class ScriptControlProxy : MonoBehaviour
{
    public ControlNode ControlNode;
}
