using System;
using System.Collections.Generic;
using System.Text;

namespace EllaVanLib.DistinguishedNameParsing
{
	/// <summary>
	/// How DN.ToString writes the characters that have a meaning in a distinguished name.
	/// </summary>
	public enum EscapeChars
	{
		/// <summary>Values are written as they are, without backslashes.</summary>
		None,
		/// <summary>, + " \ &lt; &gt; ; = and a leading # or space get a backslash.</summary>
		Special
	}

	/// <summary>
	/// A distinguished name as its components (type=value), first the object's own.
	/// </summary>
	public sealed class DN
	{
		private readonly List<KeyValuePair<string, string>> components = new List<KeyValuePair<string, string>>();

		/// <summary>
		/// Parses "CN=a\,b,OU=x,DC=y"; commas and equals signs escaped with a backslash belong to the
		/// value, and values are kept unescaped.
		/// </summary>
		public DN(string distinguishedName)
		{
			foreach (string rdn in AD_Utils.SplitDN(distinguishedName))
			{
				int eq = rdn.IndexOf('=');
				string type = eq < 0 ? rdn : rdn.Substring(0, eq).Trim();
				if (type.Length > 0)
					components.Add(new KeyValuePair<string, string>(type, eq < 0 ? string.Empty : AD_Utils.UnescapeDNValue(rdn.Substring(eq + 1).Trim())));
			}
		}

		private DN(List<KeyValuePair<string, string>> parts)
		{
			components = parts;
		}

		/// <summary>The name of the container: all components but the first.</summary>
		public DN Parent
		{
			get
			{
				if (components.Count == 0)
					throw new InvalidOperationException("An empty name has no parent.");
				return new DN(components.GetRange(1, components.Count - 1));
			}
		}

		public string ToString(EscapeChars escape)
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> component in components)
			{
				if (text.Length > 0)
					text.Append(',');
				text.Append(component.Key).Append('=');
				text.Append(escape == EscapeChars.None ? component.Value : Escape(component.Value));
			}
			return text.ToString();
		}

		public override string ToString()
		{
			return ToString(EscapeChars.Special);
		}

		private static string Escape(string value)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (",+\"\\<>;=".IndexOf(c) >= 0 || (i == 0 && (c == '#' || c == ' ')) || (i == value.Length - 1 && c == ' '))
					text.Append('\\');
				text.Append(c);
			}
			return text.ToString();
		}
	}
}
