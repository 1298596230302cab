/*
 * Keeps one XML-serializable config section of type T. OnEnable2 loads a saved copy from a file
 * or, on the web player, from PlayerPrefs, and GetConfig supplies it on demand. When nothing was
 * saved, GetConfig clones the defaults from ConfigApp. When a saved copy exists, the first
 * GetConfig fills its null fields from those defaults and writes the result back. Save writes to
 * the same store Load reads, and OnDisable2 saves only when AppLaunchState reports ReadyToExit.
 */
namespace App.Services
{
	using System.Reflection;
	using System;
	using UnityEngine;
	using AppCore;
	using App.Ipc;
	using Magic.Game.Common.Profile.ContentTools;
	public class ConfigStore<T> : State where T : XmlSection, new()
	{
	   protected T Config;
	   /// <summary>
	   /// Starts true so that the first GetConfig after a successful Load merges defaults once.
	   /// Both branches clear it, so later calls return Config untouched.
	   /// </summary>
	   private bool mergePending = true;
	   [System.Runtime.CompilerServices.SpecialName()]
	   public T GetConfig()
	   {
	      if (null == Config)
	      {
	         LoadDefaults();
	         // Reached when ConfigApp yields no default; an empty T keeps the result non-null.
	         // This path does not save.
	         if (null == Config)
	         {
	            GameLog.Log(typeof(T).Name + ": fallback to empty config");
	            Config = Activator.CreateInstance<T>();
	         }
	
	         mergePending = false;
	      }
	      else if (mergePending)
	      {
	         // Cleared before Save because Save calls GetConfig again; left set, that call would
	         // merge and save again and again.
	         mergePending = false;
	         if (null != Config)
	         {
	            MergeMissingFields(Config, XmlTools.Clone<T>(ConfigApp.Get<T>()));
	         }
	
	         Save();
	      }
	
	      return Config;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public void SetConfig(T config)
	   {
	      Config = config;
	   }
	
	   public override void OnDisable2()
	   {
	      // Config is written only on the exiting path; a disable for any other reason keeps
	      // changes in memory only.
	      if (State.GetState<AppLaunchState>().ReadyToExit)
	      {
	         State.GetState<PersistenceState>().Save(true);
	         Save();
	      }
	
	      base.OnDisable2();
	   }
	
	   public override void OnEnable2()
	   {
	      base.OnEnable2();
	      Load();
	   }
	
	   public void Save()
	   {
	      if (UsePlayerPrefs())
	      {
	         SaveToPlayerPrefs();
	      }
	      else
	      {
	         XmlTools.SaveXml(GetFilePath() + ".xml", GetConfig());
	      }
	   }
	
	   /// <summary>
	   /// Recursively fills gaps in target from source. A null field takes the source value, a
	   /// non-null reference field is descended into, and value-type fields are left alone, so a
	   /// saved 0 stays 0. NonSerialized fields and null source values are skipped, and differing
	   /// runtime types stop the walk. Example: saved {Name=null, Volume=3} merged with defaults
	   /// {Name="x", Volume=5} gives {Name="x", Volume=3}.
	   /// </summary>
	   private static void MergeMissingFields(object target, object source)
	   {
	      if (null == target || null == source || target.GetType() != source.GetType())
	      {
	         return ;
	      }
	
	      BindingFlags flags = (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	      FieldInfo[] fields = target.GetType().GetFields(flags);
	      foreach (FieldInfo field in fields)
	      {
	         if (field.IsNotSerialized)
	         {
	            continue;
	         }
	
	         object targetValue = field.GetValue(target);
	         object sourceValue = field.GetValue(source);
	         if (null == sourceValue)
	         {
	            continue;
	         }
	
	         if (null == targetValue)
	         {
	            field.SetValue(target, sourceValue);
	         }
	         else if (!field.FieldType.IsValueType)
	         {
	            MergeMissingFields(targetValue, sourceValue);
	         }
	      }
	   }
	
	   private string GetFilePath()
	   {
	      // In the editor the path is relative and is just the XML type name; elsewhere it sits
	      // under the persistent data path. Callers append ".xml".
	      return (!Application.isEditor ? GameLog.GetPersistentDataPath() + "/" : string.Empty) + XmlTools.GetXmlTypeName(typeof(T));
	   }
	
	   private void Load()
	   {
	      if (UsePlayerPrefs())
	      {
	         LoadFromPlayerPrefs();
	      }
	      else
	      {
	         LoadFromFile();
	      }
	   }
	
	   private void LoadDefaults()
	   {
	      Config = XmlTools.Clone<T>(ConfigApp.Get<T>());
	      if (null == Config)
	      {
	         GameLog.LogWarning("Failed to load default config");
	      }
	   }
	
	   private void LoadFromFile()
	   {
	      string path = GetFilePath() + ".xml";
	      if (System.IO.File.Exists(path))
	      {
	         // The as cast leaves Config null if the file holds another type, and GetConfig then
	         // falls back to defaults.
	         Config = XmlTools.LoadXml(path) as T;
	      }
	   }
	
	   private void LoadFromPlayerPrefs()
	   {
	      // The PlayerPrefs key is the plain type name, not the XML type name used for the file.
	      string xml = PlayerPrefs.GetString(typeof(T).Name, string.Empty);
	      if (!string.IsNullOrEmpty(xml))
	      {
	         Config = XmlTools.LoadXmlFromString(xml) as T;
	      }
	   }
	
	   private void SaveToPlayerPrefs()
	   {
	      try
	      {
	         PlayerPrefs.SetString(typeof(T).Name, XmlTools.SaveXml(GetConfig()));
	         PlayerPrefs.Save();
	      }
	      catch (Exception exception)
	      {
	         GameLog.LogException("Failed to save " + typeof(T).Name + " to PlayerPrefs", exception);
	      }
	   }
	
	   private bool UsePlayerPrefs()
	   {
	      return Application.isWebPlayer;
	   }
	}
}
