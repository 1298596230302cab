/*
 * Plain data record of build identity fields, read and written as XML.
 */
using System;
using System.Xml.Serialization;

public class XmlBuildInfo
{
	public Guid		BuildId;
	public string	DefaultEdition;
	public int		MainBundleVersion;
	public string	SubBuildTarget;
	public string	SvnRevision;
}
