/*
 * Marker attribute with no members, so only its presence on a declaration carries meaning.
 */
using System;

public class XmlDynamicTypeAttribute : Attribute
{
}
