using System;
using System.Collections;
using EllaVanLib.DataBase.AD;

namespace ADCRLib
{
	/// <summary>
	/// Splits the mail-server changes off the directory changes. The omit tables (keys: object
	/// classes or paths, '*' and '?' as wildcards, any case) name what the mail-server report leaves out.
	/// </summary>
	public class ReportCreatorStub
	{
		/// <summary>Marks, in a lower-case path, an object of the mail server's organisation.</summary>
		public const string ExchangeContainer = "cn=microsoft exchange";

		private readonly Hashtable omitTypes;
		private readonly Hashtable omitObjects;

		public ReportCreatorStub(Hashtable omitTypes, Hashtable omitObjects)
		{
			this.omitTypes = omitTypes ?? new Hashtable();
			this.omitObjects = omitObjects ?? new Hashtable();
		}

		public ReportCreatorStub(string domainName)
			: this(null, null)
		{
		}

		/// <summary>
		/// Removes from the directory changes what only the mail-server report shows: changes read
		/// from the mail server's audit log, and such details of other changes (a modification left
		/// without details goes too). With forceRemove the changes of objects in the mail server's
		/// organisation container go as well. Counts are refreshed.
		/// </summary>
		public void RemoveECRFromAD(ADChanges changes, string domainName, bool forceRemove)
		{
			if (changes == null || changes.changes == null)
				return;
			for (int i = changes.changes.Count - 1; i >= 0; i--)
			{
				ADChangeElem change = (ADChangeElem)changes.changes[i];
				if (change.bIsExchangeAAL || (forceRemove && IsInExchangeContainer(change.strObjectPath)))
				{
					changes.changes.RemoveAt(i);
					continue;
				}
				bool removedDetail = false;
				for (int j = change.arrDetails.Count - 1; j >= 0; j--)
				{
					if (((ADChangeDetails)change.arrDetails[j]).bIsExchangeAAL)
					{
						change.arrDetails.RemoveAt(j);
						removedDetail = true;
					}
				}
				if (removedDetail && change.arrDetails.Count == 0 && change.ctChangeType == EllaVanLib.DataBase.ChangeType.Modified)
					changes.changes.RemoveAt(i);
			}
			changes.Refresh();
		}

		/// <summary>
		/// Leaves out of the mail-server changes the omitted object classes and paths, and gives a
		/// mail-server change without author the authors, servers and time of the directory change of
		/// the same object and kind. With removeMatched such directory changes are dropped from
		/// adChanges, as the mail-server report shows them. Counts are refreshed.
		/// </summary>
		public void EcrAdvancedFilters(ADChanges exchangeChanges, ADChanges adChanges, string domainName, bool removeMatched)
		{
			if (exchangeChanges == null || exchangeChanges.changes == null)
				return;
			for (int i = exchangeChanges.changes.Count - 1; i >= 0; i--)
			{
				ADChangeElem change = (ADChangeElem)exchangeChanges.changes[i];
				if (ADChangeBuilder.OmitElement(change.strObjectType, omitTypes) || (!change.bIsExchangeAAL && ADChangeBuilder.OmitElement(change.strObjectPath, omitObjects)))
				{
					exchangeChanges.changes.RemoveAt(i);
					continue;
				}
				if (adChanges == null || adChanges.changes == null)
					continue;
				for (int j = adChanges.changes.Count - 1; j >= 0; j--)
				{
					ADChangeElem adChange = (ADChangeElem)adChanges.changes[j];
					if (adChange.ctChangeType != change.ctChangeType || !string.Equals(adChange.strObjectPath, change.strObjectPath, StringComparison.OrdinalIgnoreCase))
						continue;
					if (change.hWhoChanged.Count == 0)
					{
						change.hWhoChanged = (Hashtable)adChange.hWhoChanged.Clone();
						change.hWhereChanged = (Hashtable)adChange.hWhereChanged.Clone();
						if (change.when == DateTime.MinValue)
							change.when = adChange.when;
					}
					if (removeMatched)
						adChanges.changes.RemoveAt(j);
				}
			}
			exchangeChanges.Refresh();
			if (adChanges != null)
				adChanges.Refresh();
		}

		public static bool IsInExchangeContainer(string path)
		{
			return !string.IsNullOrEmpty(path) && path.ToLowerInvariant().IndexOf(ExchangeContainer, StringComparison.Ordinal) >= 0;
		}
	}
}
