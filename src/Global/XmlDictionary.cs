/*
 * A string dictionary that stores itself in a single XML attribute, "entries", as key:value pairs
 * separated by commas, plus an optional OnlineSaved attribute. ReadXml and WriteXml are the
 * IXmlSerializable hooks, and ToString runs the whole object through XmlSerializer.
 */
using UnityEngine;
using UI = Magic.Gui.Unity.Controls;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Linq;
using System.IO;
using System.Text;

public class XmlDictionary : Dictionary<string, string>, System.Xml.Serialization.IXmlSerializable
{
	static char[] forbiddenChars = new char[] { ',', ':' };
	
	public bool? OnlineSaved = null;

	#region IXmlSerializable

	public XmlSchema GetSchema ()
	{
		return null;
	}

	public void ReadXml (System.Xml.XmlReader reader)
	{
		string dictionaryEncoded = reader.GetAttribute ("entries");
		if (!string.IsNullOrEmpty (dictionaryEncoded)) {
			// Splitting on both delimiters yields alternating keys and values: "a:1,b:2" gives a=1
			// and b=2. An odd token count drops the last token.
			string[] dictionaryParsed = dictionaryEncoded.Split (forbiddenChars);
			int count = dictionaryParsed.Length;
			if (count % 2 != 0) {
                AppCore.GameLog.LogWarning ( GetType ().Name + ": inconsistent attribute count");
				count--;
			}
			
			for (int index = 0; index < count;) {
				// The key index is evaluated before the value index, since C# evaluates left to
				// right.
				this [dictionaryParsed [index++]] = dictionaryParsed [index++];
			}
		}

        dictionaryEncoded = reader.GetAttribute("OnlineSaved");
        // A missing attribute gives null; any text other than "False" counts as true.
        this.OnlineSaved = string.IsNullOrEmpty(dictionaryEncoded) ? null : (bool?) (dictionaryEncoded != false.ToString());
		
		// Advances the reader past the element so the enclosing deserialization continues.
		reader.Read ();
	}

	public void WriteXml (System.Xml.XmlWriter writer)
	{
	    foreach (var key in Keys.Where(key => forbiddenChars.Any((key + this[key]).Contains)))
	    {
	        AppCore.GameLog.Log(string.Format("{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})", GetType ().Name, key, this[key]));
	    }
	    string encoded = Keys.Aggregate (string.Empty, (g,h) => g+string.Format("{0}:{1},", h, this[h]));
		writer.WriteAttributeString ("entries", encoded.Trim(','));
		if(OnlineSaved.HasValue)
		{
			writer.WriteAttributeString ("OnlineSaved", OnlineSaved.ToString());
		}
	}
	#endregion

	public override string ToString ()
	{
		try {
			StringBuilder xml = new StringBuilder ();
			using (StringWriter writer = new StringWriter(xml)) {
                XmlSerializer serializer = new XmlSerializer(this.GetType());
                serializer.Serialize (writer, this);
			}
			return xml.ToString ();
		} catch (Exception e) {
			// Failures are logged and produce an empty string.
			AppCore.GameLog.LogException ("XmlDictionary.ToString() failed", e.InnerException ?? e);
		}
		return string.Empty;	
	}
}
