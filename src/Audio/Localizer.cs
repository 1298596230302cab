using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using AppCore;
using UnityEngine;

namespace Audio
{
	// The game's texts by key in the user's language: Resources "Localization/<language>.xml", one
	// <Text Key="..">text</Text> a key, over the English texts. The parameters (language, edition, platform,
	// package) are set by the start; a change of language loads the texts again.
	public static class Localizer
	{
		private const string DefaultLanguage = "en";
		private static readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
		private static Dictionary<string, string> texts;

		// sets a parameter
		public static void SetParameter(string name, string value)
		{
			string old;
			// Only a real change drops the texts, so setting the same value again costs no reload.
			if (!parameters.TryGetValue(name, out old) || old != value) {
				parameters[name] = value;
				// The texts are read again on the next lookup.
				texts = null;
			}
		}

		// clears the parameters
		public static void ClearParameters()
		{
			parameters.Clear();
			texts = null;
		}

		// loads the texts again
		public static void Reload()
		{
			texts = null;
			// Reads at once rather than on the next lookup.
			Texts();
		}

		public static string GetText(string key)
		{
			// A missing key yields the key itself, e.g. "Menu.Play" when no text has that key.
			return GetOrDefault(key, key);
		}

		public static string B(string key) { return GetText(key); }
		public static string Text(string key) { return GetText(key); }
		public static string Get(string key) { return GetText(key); }
		public static string Translate(string key) { return GetText(key); }

		// the text of the key, or the default when there is none
		public static string GetOrDefault(string key, string defaultText)
		{
			string text;
			// A null key yields the default without a lookup, since Dictionary throws on a null
			// key.
			return key != null && Texts().TryGetValue(key, out text) ? text : defaultText;
		}

		// the texts whose keys match the pattern
		public static List<KeyValuePair<string, string>> FindLocalisationsByKeyPattern(string pattern)
		{
			// The pattern is an unanchored .NET regular expression: "^Ach" matches only keys that
			// start with Ach. An invalid pattern throws ArgumentException.
			Regex regex = new Regex(pattern);
			return Texts().Where(pair => regex.IsMatch(pair.Key)).ToList();
		}

		private static Dictionary<string, string> Texts()
		{
			if (texts == null) {
				texts = new Dictionary<string, string>();
				string language;
				parameters.TryGetValue("language", out language);
				// English is read first and the language over it, so a key the language lacks
				// keeps its English text.
				Read(DefaultLanguage);
				// An empty or unset language, or "en", reads English only.
				if (!string.IsNullOrEmpty(language) && language != DefaultLanguage) {
					Read(language);
				}
			}
			return texts;
		}

		private static void Read(string language)
		{
			TextAsset asset = Resources.Load("Localization/" + language) as TextAsset;
			// A missing file logs a warning and keeps the texts read so far.
			if (asset == null) {
				GameLog.LogWarning("Localizer: no texts for language " + language);
				return;
			}
			XmlDocument document = new XmlDocument();
			document.LoadXml(asset.text);
			foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Text")) {
				// For a repeated key, the later element wins.
				texts[element.GetAttribute("Key")] = element.InnerText;
			}
		}
	}
}
