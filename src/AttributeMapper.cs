using System;
using System.Collections.Generic;

/// <summary>
/// Maps the pseudo-attributes under which snapshots keep some values to the directory attribute that
/// holds them, so that rolling back a pseudo-attribute also writes the real one.
/// </summary>
public sealed class AttributeMapper
{
	private readonly Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	public AttributeMapper()
	{
		// A group's members are kept as a pseudo-attribute besides the member attribute.
		attributes.Add(@"_PseudoAttribute:*_Members", "member");
	}

	/// <summary>Whether the property is kept under another attribute in the directory.</summary>
	public bool IsMapped(string propName)
	{
		return propName != null && attributes.ContainsKey(propName);
	}

	/// <summary>The directory attribute of a mapped property.</summary>
	public string GetMappedAttribute(string propName)
	{
		return attributes[propName];
	}
}
