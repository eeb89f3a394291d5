using System;

namespace sessioninterfaces.SRSConfigurationReporting
{
	/// <summary>One changed value as the reporting database stores it.</summary>
	public interface IConfRepChanges
	{
		string ObjectPath { get; }
		string ObjectType { get; }
		string ChangeType { get; }
		string PropertyName { get; }
		string OldValue { get; }
		string NewValue { get; }
		string Who { get; }
		string Where { get; }
		DateTime When { get; }
	}
}
