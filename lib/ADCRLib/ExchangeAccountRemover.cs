using System;
using System.Collections;
using System.Collections.Generic;
using EllaVanLib.DataBase.AD;

namespace ADCRLib
{
	/// <summary>
	/// The mail servers change directory objects under their own computer accounts ("DOMAIN\NAME$")
	/// while they carry out an administrator's request; those accounts are no authors to report.
	/// </summary>
	public static class ExchangeAccountRemover
	{
		public static bool IsComputerAccount(string account)
		{
			return !string.IsNullOrEmpty(account) && account.Trim().EndsWith("$", StringComparison.Ordinal);
		}

		/// <summary>
		/// Directory report: drops computer accounts from the authors and servers of every change
		/// and detail; the changes stay (their author then shows as unknown).
		/// </summary>
		public static void RemoveExchange2010ComputerAccountsADCR(ADChanges changes, string domainName)
		{
			if (changes == null || changes.changes == null)
				return;
			foreach (ADChangeElem change in changes.changes)
			{
				RemoveComputerAccounts(change.hWhoChanged, change.hWhereChanged);
				foreach (ADChangeDetails detail in change.arrDetails)
					RemoveComputerAccounts(detail.hWhoChanged, detail.hWhereChanged);
			}
		}

		/// <summary>
		/// Mail-server report: drops the changes whose every author is a computer account (the
		/// server's own upkeep), then the computer accounts from the authors of the rest.
		/// </summary>
		public static void RemoveExchange2010ComputerAccountsECR(ADChanges changes, string domainName)
		{
			if (changes == null || changes.changes == null)
				return;
			for (int i = changes.changes.Count - 1; i >= 0; i--)
			{
				ADChangeElem change = (ADChangeElem)changes.changes[i];
				if (change.hWhoChanged.Count == 0)
					continue;
				bool onlyComputers = true;
				foreach (object who in change.hWhoChanged.Keys)
				{
					if (!IsComputerAccount(who as string))
					{
						onlyComputers = false;
						break;
					}
				}
				if (onlyComputers)
					changes.changes.RemoveAt(i);
			}
			RemoveExchange2010ComputerAccountsADCR(changes, domainName);
			changes.Refresh();
		}

		private static void RemoveComputerAccounts(Hashtable who, Hashtable where)
		{
			if (who == null)
				return;
			List<object> computers = new List<object>();
			foreach (object account in who.Keys)
			{
				if (IsComputerAccount(account as string))
					computers.Add(account);
			}
			foreach (object account in computers)
			{
				who.Remove(account);
				if (where != null)
					where.Remove(account);
			}
		}
	}
}
