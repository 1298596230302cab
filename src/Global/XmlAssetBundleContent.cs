using System.Xml.Serialization;

// The list of the files of a bundle or of the project config (__CONFIG_PROJECT__.xml).
[XmlType("AssetBundleContent")]
public class XmlAssetBundleContent
{
	[XmlArrayItem("Name")]
	public string[] Names;
}
