/*
 * Serializes game objects to and from XML text or files. Loading with no given type peeks at the
 * root element to choose the class, then deserializes the whole string again. Serializers are
 * built lazily and kept per type, except when attribute overrides are passed. Saving writes UTF-8
 * without a byte order mark, and the XML declaration names utf-8 to match. A failed read gives
 * null and, when logErrors is set, a warning, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using AppCore;
using UnityEngine;

namespace Magic.Game.Common.Profile.ContentTools
{
	// Reads and writes the game's xml data with the XmlSerializer. A document's type is found by its root element (the
	// XmlType name of a class of the game, sections first); classes marked [XmlDynamicType] may stand where their base
	// class is declared (xsi:type). Paths under "Assets/Resources/" that are not files are read through Resources.
	public static class XmlTools
	{
		/// <summary>
		/// Built once, on the first lookup. When two classes share a name, the first one added
		/// keeps it.
		/// </summary>
		private static Dictionary<string, Type> rootTypes;
		private static Type[] dynamicTypes;
		private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

		public static string GetXmlTypeName(Type type)
		{
			XmlTypeAttribute attribute = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute), false);
			return attribute != null && !string.IsNullOrEmpty(attribute.TypeName) ? attribute.TypeName : type.Name;
		}

		/// <summary>
		/// The cache is keyed by type alone, so a serializer with overrides is built anew on each
		/// call and never stored.
		/// </summary>
		private static XmlSerializer GetSerializer(Type type, XmlAttributeOverrides overrides = null)
		{
			if (dynamicTypes == null) {
				dynamicTypes = typeof(XmlTools).Assembly.GetTypes().Where(t => Attribute.IsDefined(t, typeof(XmlDynamicTypeAttribute))).ToArray();
			}
			if (overrides != null) {
				return new XmlSerializer(type, overrides, dynamicTypes, null, null);
			}
			XmlSerializer serializer;
			if (!serializers.TryGetValue(type, out serializer)) {
				// The requested type is left out of the extra types because it is already the root
				// type.
				serializer = new XmlSerializer(type, dynamicTypes.Where(t => t != type).ToArray());
				serializers[type] = serializer;
			}
			return serializer;
		}

		private static Type FindRootType(string name)
		{
			if (rootTypes == null) {
				rootTypes = new Dictionary<string, Type>();
				// Only non-abstract classes with a public parameterless constructor qualify.
				// OrderBy is stable, so sections come first and each group keeps the assembly's
				// order.
				foreach (Type type in typeof(XmlTools).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetConstructor(Type.EmptyTypes) != null).OrderBy(t => typeof(XmlSection).IsAssignableFrom(t) ? 0 : 1)) {
					string typeName = GetXmlTypeName(type);
					if (!rootTypes.ContainsKey(typeName)) {
						rootTypes[typeName] = type;
					}
				}
			}
			Type found;
			return rootTypes.TryGetValue(name, out found) ? found : null;
		}

		public static string SaveXml(object data)
		{
			using (StringWriter writer = new Utf8StringWriter()) {
				GetSerializer(data.GetType()).Serialize(writer, data);
				return writer.ToString();
			}
		}

		public static void SaveXml(string path, object data)
		{
			string directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory)) {
				Directory.CreateDirectory(directory);
			}
			File.WriteAllText(path, SaveXml(data), new UTF8Encoding(false));
		}

		public static object LoadXmlFromString(string xml, Type type = null, bool logErrors = true, XmlAttributeOverrides overrides = null)
		{
			try {
				if (type == null) {
					XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true };
					using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings)) {
						// This skips the declaration and comments, so LocalName is the root
						// element's name.
						reader.MoveToContent();
						type = FindRootType(reader.LocalName);
						if (type == null) {
							throw new InvalidOperationException("no type for the root element " + reader.LocalName);
						}
					}
				}
				// A fresh reader starts again at the beginning, because the first one was used
				// only to learn the root name.
				using (StringReader reader = new StringReader(xml)) {
					return GetSerializer(type, overrides).Deserialize(reader);
				}
			} catch (Exception ex) {
				if (logErrors) {
					// XmlSerializer wraps the real parse error in an InvalidOperationException, so
					// the inner message is the telling one.
					GameLog.LogWarning("XmlTools: could not read xml: " + (ex.InnerException ?? ex).Message);
				}
				return null;
			}
		}

		public static object LoadXml(string path, bool logErrors = true)
		{
			string xml = ReadText(path);
			if (xml == null) {
				if (logErrors) {
					GameLog.LogWarning("XmlTools: no file " + path);
				}
				return null;
			}
			object data = LoadXmlFromString(xml, null, logErrors, null);
			if (data == null && logErrors) {
				GameLog.LogWarning("XmlTools: could not read " + path);
			}
			return data;
		}

		public static T LoadXml<T>(string path, bool logErrors = true) where T : class
		{
			string xml = ReadText(path);
			if (xml == null) {
				if (logErrors) {
					GameLog.LogWarning("XmlTools: no file " + path);
				}
				return null;
			}
			return LoadXmlFromString(xml, typeof(T), logErrors, null) as T;
		}

		public static T Clone<T>(T data) where T : class
		{
			// The runtime type is used, so a clone of a derived object stays that derived type.
			return data == null ? null : (T)LoadXmlFromString(SaveXml(data), data.GetType(), true, null);
		}

		private static string ReadText(string path)
		{
			if (File.Exists(path)) {
				return File.ReadAllText(path);
			}
			const string resources = "Assets/Resources/";
			if (path.StartsWith(resources, StringComparison.Ordinal)) {
				string name = path.Substring(resources.Length);
				int dot = name.LastIndexOf('.');
				// Resources.Load takes a path without its extension. For example,
				// "Assets/Resources/Config/a.xml" becomes "Config/a". A name whose only dot comes
				// first is kept whole.
				TextAsset asset = Resources.Load(dot > 0 ? name.Remove(dot) : name) as TextAsset;
				return asset != null ? asset.text : null;
			}
			return null;
		}

		private class Utf8StringWriter : StringWriter
		{
			public override Encoding Encoding
			{
				// XmlSerializer takes the declared encoding from the writer. Without this
				// override, a StringWriter would make it write utf-16.
				get { return new UTF8Encoding(false); }
			}
		}
	}
}
