/*
 * Sets the debug console update hook to LogResult while the Platform debug flag is on and clears
 * it otherwise. LogResult, like HasResult, hides the base member and returns a memory string from
 * the native plugin.
 */
using UnityEngine;

using AppCore;
using Audio;

public class NativeToolsPluginManager : PluginManager
{
    protected override string PluginName { get { return "NativeToolsPlugin"; } }

    public NativeToolsPluginManager()
    {
    }

    public override void Tick()
    {
        base.Tick();

        if (GameLog.IsFlagSet(DebugFlags.Platform))
        {
            GameLog.DebugConsoleUpdateFunction = LogResult;
        }
        else
        {
            GameLog.DebugConsoleUpdateFunction = null;
        }
    }

    public new string HasResult()
    {
        return CallForResult("GetMemoryInfo");
    }

    public new string LogResult()
    {
        return CallForResult("GetTotalMemoryConsumption");
    }
}
