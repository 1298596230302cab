using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The languages the game knows: the device's language as a language code, and the culture texts and dates are
// formatted in.
public static class LocalizationInfo
{
	// sent down the tree when the user chose another language
	public class LanguageChangedEvent
	{
	}

	private static readonly Dictionary<SystemLanguage, string> languageCodes = new Dictionary<SystemLanguage, string>
	{
		{ SystemLanguage.English, "en" },
		{ SystemLanguage.German, "de" },
		{ SystemLanguage.French, "fr" },
		{ SystemLanguage.Italian, "it" },
		{ SystemLanguage.Spanish, "es" },
		{ SystemLanguage.Dutch, "nl" },
		{ SystemLanguage.Polish, "pl" },
		{ SystemLanguage.Russian, "ru" },
	};

	// the language code of the system's culture
	public static string GetSystemLanguage()
	{
		return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
	}

	// the language codes of the device languages
	public static Dictionary<SystemLanguage, string> GetLanguageCodes()
	{
		// This returns the shared dictionary itself, so a caller's changes affect every later
		// call. Languages not listed have no code.
		return languageCodes;
	}

	// the culture of the language in the edition's country (culture "de-AT", language "en": "en-AT"), else of the
	// language, else of the edition
	public static CultureInfo A(string culture, string language)
	{
		// Without a '-' in culture the region stays empty. Candidates are tried in order, the
		// first existing one wins, and InvariantCulture is the last resort.
		string region = string.IsNullOrEmpty(culture) || culture.IndexOf('-') < 0 ? string.Empty : culture.Substring(culture.IndexOf('-') + 1);
		foreach (string name in new[] { language + "-" + region, language, culture }) {
			try {
				if (!string.IsNullOrEmpty(name)) {
					return new CultureInfo(name);
				}
			} catch (CultureNotFoundException) {
			}
		}
		return CultureInfo.InvariantCulture;
	}
}
