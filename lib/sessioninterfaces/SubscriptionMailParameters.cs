namespace sessioninterfaces
{
	/// <summary>What a subscription delivery needs besides the mail settings.</summary>
	public class SubscriptionMailParameters
	{
		public eSessionProvider Provider;
		/// <summary>Domain the subscriptions report on.</summary>
		public string ManagedObjectName = string.Empty;
		public string ProductName = string.Empty;
		/// <summary>HTML put above and below each delivered report.</summary>
		public string Header = string.Empty;
		public string Footer = string.Empty;
		public string Sender = string.Empty;
		/// <summary>File listing the subscriptions of the provider and domain.</summary>
		public string SubscriptionFilePath = string.Empty;
	}
}
