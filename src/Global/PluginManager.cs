/*
 * Base for State wrappers around a static Java plugin object. On Android, Call and CallForResult
 * go to the object found lazily through JNI. In the editor or on other platforms they go to
 * ForgeCall, whose callback text is held in receivedMessage and delivered on the next Tick.
 * Callback splits that text on ';' into callbackParts and, if the state is set, closes it through
 * HandleCallback. Both calls clear callbackParts first, so HasResult only reports the answer to
 * the newest call.
 */
using UnityEngine;
using System;

using AppCore;

/// <summary>
/// Java plugin manager class for calling native functions and returning strings.
/// </summary>
public abstract class PluginManager : State
{
    private const string kAndroidPluginName = "AndroidPlugin";

    /// <summary>
    /// Result of the last callback split on ';'; each new call sets it to null until an answer
    /// arrives.
    /// </summary>
    public string[] callbackParts;
    /// <summary>
    /// Only filled by ForgeCall, and consumed once by Tick.
    /// </summary>
    private string receivedMessage;

    protected AndroidJavaObject javaObject;

    protected abstract string PluginName { get; }

    /// <summary>
    /// Base constructor.
    /// </summary>
    protected PluginManager()
    {
    }

    public override void Tick()
    {
        // Check if message was received.
        if (!string.IsNullOrEmpty(this.receivedMessage))
        {
            // Cleared before Callback runs, so a message is handled once even if Callback triggers
            // a new call that stores another.
            string message = this.receivedMessage;
            this.receivedMessage = null;
            this.Callback(message);
        }

        base.Tick();
    }

    public void Call(string functionName, params string[] args)
    {
        this.callbackParts = null;
        if (Application.isEditor || Application.platform != RuntimePlatform.Android)
        {
            GameLog.Info(LogCat.PLUGINS, this.PluginName + "." + functionName + "(" + string.Join(", ", args) + ")");
            this.ForgeCall(functionName, out this.receivedMessage, args);
        }
        else
        {
            this.DoCall(functionName, args);
        }
    }

    public string CallForResult(string functionName, params string[] args)
    {
        this.callbackParts = null;
        if (Application.isEditor || Application.platform != RuntimePlatform.Android)
        {
            return this.ForgeCall(functionName, out this.receivedMessage, args);    
        }

        return this.CallReturnString(functionName, args);
    }

    protected void Callback(string message)
    {
        // Check if message is also sent as parameter.
        if (!string.IsNullOrEmpty(message))
        {
            this.callbackParts = message.Split(new char[] { ';' });
        }

        if (this.IsSet)
        {
            this.HandleCallback();
        }
    }

    // the answer has come: the call is over, and the state that made it sees the answer in OnChildClosed
    public override void HandleCallback()
    {
        this.Close();
    }

    /// <summary>
    /// The base gives no result and no callback, so nothing is delivered; subclasses override it to
    /// answer off Android.
    /// </summary>
    protected virtual string ForgeCall(string command, out string correspondingCallback, params string[] args)
    {
        string strCommand = null;
        correspondingCallback = null;
        return strCommand;
    }

    public bool HasResult()
    {
        return this.callbackParts != null && this.callbackParts.Length > 0;
    }

    /// <summary>
    /// Needs callbackParts to be non-null; HasResult tells whether it is.
    /// </summary>
    public void LogResult()
    {
        string result = string.Empty;
        foreach (string current in this.callbackParts)
        {
            result += current + " ";
        }

        GameLog.Info(LogCat.PLUGINS, "return params: " + result);
    }

    private void DoCall(string functionName, string[] args)
    {
        AndroidJavaObject @static = this.GetJavaInstance();
        if (@static != null)
        {
            @static.Call(functionName, args);
        }
    }

    private string CallReturnString(string functionName, string[] args)
    {
        AndroidJavaObject @static = this.GetJavaInstance();
        // An unavailable Java object yields an empty string.
        return (!(@static != null)) ? string.Empty : @static.Call<string>(functionName, args);
    }

    /// <summary>
    /// Looks up the class "&lt;ProductIdentifier&gt;.AndroidPlugin" from the selected package
    /// template and reads its static field named PluginName. A found object is cached, while any
    /// failure leaves javaObject null so the next call tries again.
    /// </summary>
    private AndroidJavaObject GetJavaInstance()
    {
        if (this.javaObject == null)
        {
            XmlProjectSectionApplication current = ConfigProject.Get<XmlProjectSectionApplication>();
            XmlAppSectionPackages xmlSectionPackages = ConfigApp.Get<XmlAppSectionPackages>();

            XmlAppPackage packageTemplate = xmlSectionPackages.GetPackageTemplate(GameLog.GetAppTargetForPlataform(), current.BsSelectedPackage);
            if (packageTemplate != null)
            {
                // JNI returns 0 when the thread is attached.
                int retval = AndroidJNI.AttachCurrentThread();
                if (retval == 0)
                {
                    string javaClassPath = packageTemplate.ProductIdentifier + "." + kAndroidPluginName;
                    IntPtr clazz = AndroidJNI.FindClass(javaClassPath);
                    if (clazz.ToInt64() != 0L)
                    {
                        using (var javaClass = new AndroidJavaClass(javaClassPath))
                        {
                            if (javaClass != null)
                            {
                                this.javaObject = javaClass.GetStatic<AndroidJavaObject>(this.PluginName);
                                if (this.javaObject == null)
                                {
                                    GameLog.LogError("PluginManager: failed to get java object for class '" + this.PluginName + "'");
                                }
                            }
                            else
                            {
                                GameLog.LogError("PluginManager: failed to get java class '" + packageTemplate.ProductIdentifier + ".AndroidPlugin'");
                            }
                        }
                    }
                    else
                    {
                        // A failed FindClass leaves a pending Java exception that has to be
                        // cleared before more JNI calls.
                        AndroidJNI.ExceptionClear();
                        GameLog.LogError("PluginManager: failed to find java class '" + packageTemplate.ProductIdentifier + ".AndroidPlugin'");
                    }
                }
                else
                {
                    GameLog.LogError("PluginManager: failed to attach to current thread.");
                }
            }
        }

        return this.javaObject;
    }
}
