using System.Linq;
using System.Xml.Serialization;
using AppCore;

/// <summary>
/// Config sections contain metadata for various parts of the project.
/// This particular config contains the list of all packages used in the project, that is a list of all templates
/// used to create new packages. A package is a specialization of app to target a different brand/publisher than the
/// original one.
/// The rest is handled by the code.
/// </summary>
[XmlType("AppSectionPackages")]
public class XmlAppSectionPackages : XmlSection
{
	[XmlArray]
	public XmlAppPackage[] Packages;

    public XmlAppPackage GetPackageTemplate(MagicBuildTarget buildTarget, string packageId)
    {
        // Text after the last dot is dropped, so "a.b.c" looks up template "a.b". A dot at index 0
        // is kept.
        var limit = packageId.LastIndexOf('.');
        if (limit > 0)
        {
            packageId = packageId.Remove(limit);
        }

        // Returns the first package that lists the target and has that template id.
        return Packages.Where(x => BuildTargetExtensions.Contains(x.Platforms, buildTarget) && x.TemplateId.Equals(packageId)).FirstOrDefault();
    }
}
