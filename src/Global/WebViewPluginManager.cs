/*
 * Off Android, "Open" hands the URL to Application.OpenURL and queues "close" as the callback, so
 * the state closes on the next Tick. Other commands are logged and passed to the base with no
 * arguments.
 */
using UnityEngine;

using AppCore;

/// <summary>
/// Web view plugin manager class.
/// </summary>
public class WebViewPluginManager : PluginManager
{
    protected override string PluginName { get { return "WebViewPlugin"; } }

    /// <summary>
    /// Constructor.
    /// </summary>
    public WebViewPluginManager()
    {
    }

    protected override string ForgeCall(string command, out string correspondingCallback, params string[] args)
    {
        switch (command)
        {
            case "Open":
                Application.OpenURL(args[0]);
                correspondingCallback = "close";
                return null;
        }

        GameLog.Log(LogCat.PLUGINS, "WebViewPluginManager.ForgeCall(" + command + ")");
        return base.ForgeCall(command, out correspondingCallback, new string[0]);
    }
}
