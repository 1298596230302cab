using System.Xml.Serialization;

/// <summary>
/// Config sections contain metadata for various parts of the project.
/// This particular configuration contains a list of dependency declarations.
/// </summary>
[XmlType("AppSectionDependencies")]
public class XmlAppSectionDependencies : XmlSection
{
	/// <summary>
	/// Each Dependency child element holds one string.
	/// </summary>
	[XmlArray, XmlArrayItem("Dependency")]
	public string[] Dependencies;
}
