/*
 * Holds two separate helpers. VersionFile reads and writes build information as XML at one fixed
 * asset path. CommandHandler keeps a static name-to-handler registry, which ProtocolClient uses to
 * run requests from the peer.
 */
using AppCore;
using UnityEngine;
using Magic.Game.Common.Profile.ContentTools;

namespace App.Ipc
{
	public class VersionFile
	{
        private const string kTextAssetPath = @"Assets/Resources/__VERSION__.txt";

		/// <summary>
		/// Logs and returns null when running in the editor or when loading fails.
		/// </summary>
		public static XmlBuildInfo ReadVersion()
		{
			if (Application.isEditor)
			{
				GameLog.LogError("VersionInfo.ReadVersion is not available in editor mode");
				return null;
			}
			XmlBuildInfo tInfo = XmlTools.LoadXml<XmlBuildInfo>(kTextAssetPath, true);
			if (tInfo == null) { GameLog.LogError("VersionInfo.ReadVersion failed"); return null; }
			return tInfo;
		}
		public static string WriteVersion(XmlBuildInfo i_kBuildInfo)
		{
			XmlTools.SaveXml(kTextAssetPath,i_kBuildInfo);
			return kTextAssetPath;
		}
	}

	public class CommandHandler
	{
		protected string Name;

		/// <summary>
		/// Registers itself on construction. A second handler with the same name makes
		/// Dictionary.Add throw.
		/// </summary>
		public CommandHandler(string i_name)
		{
			Name=i_name;
			lookup.Add(i_name,this);
		}

		static System.Collections.Generic.Dictionary<string,CommandHandler> lookup = new System.Collections.Generic.Dictionary<string,CommandHandler>();
		/// <summary>
		/// An unknown name returns false with an empty result list.
		/// </summary>
		public static bool Dispatch(string i_name,System.Collections.Generic.List<string> i_callparams,out System.Collections.Generic.List<string> o_result){
			if (lookup.ContainsKey(i_name))
			{
				return lookup[i_name].Invoke(i_callparams,out o_result);
			}else
			{
				o_result = new System.Collections.Generic.List<string>();
				return false;
			}
		}
		/// <summary>
		/// The default returns success with no outputs; subclasses override it to do the work.
		/// </summary>
		protected virtual bool Invoke(System.Collections.Generic.List<string> i_callparams,out System.Collections.Generic.List<string> o_result) {
			o_result = new System.Collections.Generic.List<string>();
			return true;
		}
		public void Unregister()
		{
			if (lookup.ContainsKey(Name))
			{
				lookup.Remove(Name);
			}
		}
	}
}
