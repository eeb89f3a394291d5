using System;
using System.Collections.Generic;

namespace ADCRLib.Filter
{
	/// <summary>What a snapshot comparison (ADChangeBuilder.PropertiesFilter) looks at.</summary>
	public interface IPropertiesFilter
	{
		/// <summary>Whether changes of this object (its class and DN) are compared at all.</summary>
		bool IsObjectCompared(string objectClass, string dn);
		/// <summary>Whether changes of this attribute (LDAP name, any case) are reported.</summary>
		bool IsPropertyCompared(string propertyName);
	}

	/// <summary>
	/// Leaves out the attributes that the directory database itself rewrites whenever anything
	/// about an object changes (times, update numbers, replication data, the last modifier), so
	/// only the changed attributes themselves are reported. Every object is compared.
	/// </summary>
	public class DatabaseModifiedPropertiesFilter : IPropertiesFilter
	{
		static readonly HashSet<string> maintained = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"whenChanged", "uSNChanged", "uSNCreated", "dSCorePropagationData", "replPropertyMetaData",
			"replUpToDateVector", "repsFrom", "repsTo", "msDS-ReplAttributeMetaData", "lastLogon",
			"lastLogonTimestamp", "logonCount", "badPwdCount", "badPasswordTime", "modifyTimeStamp",
			"modifiersName", "entryCSN", "contextCSN", "structuralObjectClass", "entryDN",
			"subschemaSubentry", "hasSubordinates"
		};

		public virtual bool IsObjectCompared(string objectClass, string dn)
		{
			return true;
		}

		public virtual bool IsPropertyCompared(string propertyName)
		{
			return !maintained.Contains(propertyName);
		}
	}

	/// <summary>
	/// For the mail-server snapshots: compares only the mail servers' objects (class
	/// msExchExchangeServer) and what lies under them, leaving out the attributes the directory
	/// maintains itself, as DatabaseModifiedPropertiesFilter does.
	/// </summary>
	public class ExchangeServersFilter : DatabaseModifiedPropertiesFilter
	{
		public override bool IsObjectCompared(string objectClass, string dn)
		{
			if (string.Equals(objectClass, "msExchExchangeServer", StringComparison.OrdinalIgnoreCase))
				return true;
			return dn != null && dn.IndexOf(",CN=Servers,", StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
