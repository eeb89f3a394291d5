using System;
using System.Collections.Generic;

namespace ADCRLib.Exchange2010
{
	/// <summary>
	/// The map between directory objects and properties and the mail-server cmdlets and parameters
	/// that change them. Object-level rows tie an object type to the cmdlets that create or remove
	/// it; property rows tie "type.attribute" to "Cmdlet.Parameter" with the form its values take:
	/// plain values, or user names that are compared in their resolved (distinguished) form.
	/// </summary>
	public class AALToADPropertiesProcessor
	{
		private sealed class Row
		{
			internal string ADKey;
			internal string AALKey;
			internal string Source;

			internal Row(string adKey, string aalKey, string source)
			{
				this.ADKey = adKey;
				this.AALKey = aalKey;
				this.Source = source;
			}
		}

		private static readonly string Values = StringTable.bzt(638494773);
		private static readonly string UserNames = StringTable.bzt(638494731);

		private static readonly Row[] Map = new Row[]
		{
			new Row("user", "New-Mailbox", string.Empty),
			new Row("user", "Enable-Mailbox", string.Empty),
			new Row("user", "Remove-Mailbox", string.Empty),
			new Row("user", "Disable-Mailbox", string.Empty),
			new Row("user", "New-MailUser", string.Empty),
			new Row("user", "Remove-MailUser", string.Empty),
			new Row("group", "New-DistributionGroup", string.Empty),
			new Row("group", "Remove-DistributionGroup", string.Empty),
			new Row("contact", "New-MailContact", string.Empty),
			new Row("contact", "Remove-MailContact", string.Empty),
			new Row("user.mail", "Set-Mailbox.PrimarySmtpAddress", Values),
			new Row("user.displayName", "Set-Mailbox.DisplayName", Values),
			new Row("user.displayName", "Set-User.DisplayName", Values),
			new Row("user.mailNickname", "Set-Mailbox.Alias", Values),
			new Row("user.proxyAddresses", "Set-Mailbox.EmailAddresses", Values),
			new Row("user.altRecipient", "Set-Mailbox.ForwardingAddress", UserNames),
			new Row("user.publicDelegates", "Set-Mailbox.GrantSendOnBehalfTo", UserNames),
			new Row("group.mail", "Set-DistributionGroup.PrimarySmtpAddress", Values),
			new Row("group.managedBy", "Set-DistributionGroup.ManagedBy", Values + UserNames),
			new Row("group.managedBy", "New-DistributionGroup.ManagedBy", Values + UserNames),
			new Row("group.member", "Add-DistributionGroupMember.Member", UserNames),
			new Row("group.member", "Remove-DistributionGroupMember.Member", UserNames),
			new Row("contact.mail", "Set-MailContact.PrimarySmtpAddress", Values),
			new Row("contact.targetAddress", "Set-MailContact.ExternalEmailAddress", Values),
		};

		/// <summary>The map is the same for every domain; the domain's name is not kept.</summary>
		public AALToADPropertiesProcessor(string domainName)
		{
		}

		/// <summary>Lower-cased "cmdlet.parameter" of every property row, with its number of rows.</summary>
		public Dictionary<string, int> GetListOfAALPropsFromADAndAALMapper()
		{
			return Count(true, delegate(Row r) { return r.AALKey; });
		}

		/// <summary>Lower-cased "cmdlet.parameter" of every property row, with the forms its values take.</summary>
		public Dictionary<string, string> GetListOfAALPropsPrefixesFromADAndAALMapper()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (Row row in Map)
			{
				if (row.Source.Length == 0)
				{
					continue;
				}
				string key = row.AALKey.ToLower();
				string source;
				result[key] = result.TryGetValue(key, out source) && !source.Contains(row.Source) ? source + row.Source : row.Source;
			}
			return result;
		}

		/// <summary>Lower-cased cmdlets that create or remove whole objects, with their number of rows.</summary>
		public Dictionary<string, int> GetListOfAALObjectsFromADAndAALMapper()
		{
			return Count(false, delegate(Row r) { return r.AALKey; });
		}

		/// <summary>Lower-cased object types and "type.attribute" names the map knows.</summary>
		public Dictionary<string, int> GetListOfADKeysFromADAndAALMapper()
		{
			Dictionary<string, int> result = Count(true, delegate(Row r) { return r.ADKey; });
			foreach (KeyValuePair<string, int> pair in Count(false, delegate(Row r) { return r.ADKey; }))
			{
				result[pair.Key] = pair.Value;
			}
			return result;
		}

		/// <summary>
		/// For an object type, the cmdlets that create or remove it; for "type.attribute", the
		/// "Cmdlet.Parameter" names that change it. Case is ignored; an unknown key gives an empty list.
		/// </summary>
		public List<string> MapADAndAALProps(string adKey)
		{
			List<string> result = new List<string>();
			foreach (Row row in Map)
			{
				if (string.Compare(row.ADKey, adKey, StringComparison.OrdinalIgnoreCase) == 0 && !result.Contains(row.AALKey))
				{
					result.Add(row.AALKey);
				}
			}
			return result;
		}

		private static Dictionary<string, int> Count(bool properties, Converter<Row, string> key)
		{
			Dictionary<string, int> result = new Dictionary<string, int>();
			foreach (Row row in Map)
			{
				if ((row.Source.Length > 0) != properties)
				{
					continue;
				}
				string k = key(row).ToLower();
				int n;
				result.TryGetValue(k, out n);
				result[k] = n + 1;
			}
			return result;
		}
	}
}
