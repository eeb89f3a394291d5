using System;
using System.Collections;
using System.IO;
using EllaVanLib.DataBase.AD;

namespace ADCRLib.RealTime.RepeatProcessing
{
	/// <summary>What a pattern asks of one part of a change.</summary>
	public enum NWBool
	{
		/// <summary>The part is not looked at.</summary>
		NW_DONT_CARE,
		/// <summary>The part must be unknown (no value, no author).</summary>
		NW_NOT_VALID,
		/// <summary>The part must be known.</summary>
		NW_RETURN_TRUE
	}

	internal static class NWBoolMatch
	{
		public static bool Matches(NWBool wanted, bool known)
		{
			switch (wanted)
			{
				case NWBool.NW_NOT_VALID:
					return !known;
				case NWBool.NW_RETURN_TRUE:
					return known;
				default:
					return true;
			}
		}
	}

	/// <summary>Pattern of a change detail: its old value, its new value and its author.</summary>
	public class etalonADChangeDetail
	{
		public NWBool OldValue;
		public NWBool NewValue;
		public NWBool Author;

		public etalonADChangeDetail(NWBool oldValue, NWBool newValue, NWBool author)
		{
			OldValue = oldValue;
			NewValue = newValue;
			Author = author;
		}

		/// <summary>A value is known unless it is empty without being marked as emptied, or marked unknown.</summary>
		public bool Matches(ADChangeDetails detail)
		{
			bool oldKnown = !detail.bValuesUnknown && (!string.IsNullOrEmpty(detail.strOldVal) || detail.bOldEmpty);
			bool newKnown = !detail.bValuesUnknown && (!string.IsNullOrEmpty(detail.strNewVal) || detail.bNewEmpty);
			bool authorKnown = detail.hWhoChanged != null && detail.hWhoChanged.Count > 0;
			return NWBoolMatch.Matches(OldValue, oldKnown) && NWBoolMatch.Matches(NewValue, newKnown) && NWBoolMatch.Matches(Author, authorKnown);
		}
	}

	/// <summary>Pattern of a changed object: its author.</summary>
	public class etalonADChangeElem
	{
		public NWBool Author;

		public etalonADChangeElem(NWBool author)
		{
			Author = author;
		}

		public bool Matches(ADChangeElem change)
		{
			return NWBoolMatch.Matches(Author, change.hWhoChanged != null && change.hWhoChanged.Count > 0);
		}
	}

	/// <summary>
	/// The pocket of a domain's real-time changes held back until a later pass completes them:
	/// a report-dump file (ChangesMerger form) in the real-time folder.
	/// </summary>
	public class ChangesPocketManager
	{
		public const string PocketFileName = "pocket.changes";

		/// <summary>The held-back changes; null when none are held. With delete the pocket is emptied.</summary>
		public ADChanges ReadChanges(string realTimePath, bool delete)
		{
			string file = Path.Combine(realTimePath, PocketFileName);
			ADChanges changes = ChangesMerger.ReadChangesFile(file);
			if (delete && File.Exists(file))
				File.Delete(file);
			return changes;
		}

		/// <summary>Deletes the pocket file (fileName, or the default pocket when empty).</summary>
		public void DeleteChangesFile(string realTimePath, string fileName)
		{
			string file = Path.Combine(realTimePath, string.IsNullOrEmpty(fileName) ? PocketFileName : fileName);
			if (File.Exists(file))
				File.Delete(file);
			string pocket = Path.Combine(realTimePath, PocketFileName);
			if (File.Exists(pocket))
				File.Delete(pocket);
		}

		/// <summary>
		/// The changes that match elemPattern and have a detail matching detailPattern, as a new
		/// list; with bDelete they leave changes.
		/// </summary>
		public ADChanges GetProblematicChanges(ADChanges changes, etalonADChangeDetail detailPattern, etalonADChangeElem elemPattern, bool bDelete)
		{
			ADChanges result = new ADChanges();
			for (int i = 0; i < changes.changes.Count; i++)
			{
				ADChangeElem change = (ADChangeElem)changes.changes[i];
				if (!elemPattern.Matches(change))
					continue;
				bool detailMatches = false;
				foreach (ADChangeDetails detail in change.arrDetails)
				{
					if (detailPattern.Matches(detail))
					{
						detailMatches = true;
						break;
					}
				}
				if (!detailMatches)
					continue;
				result.changes.Add(change);
				if (bDelete)
				{
					changes.changes.RemoveAt(i);
					i--;
				}
			}
			result.Refresh();
			changes.Refresh();
			return result;
		}

		/// <summary>GetProblematicChanges, with the matched changes added to the pocket.</summary>
		public void GetProblematicChangesAndSave(ADChanges changes, etalonADChangeDetail detailPattern, etalonADChangeElem elemPattern, string realTimePath, bool bDoDelete)
		{
			ADChanges problematic = GetProblematicChanges(changes, detailPattern, elemPattern, bDoDelete);
			if (problematic.changes.Count == 0)
				return;
			string file = Path.Combine(realTimePath, PocketFileName);
			ADChanges pocket = ChangesMerger.ReadChangesFile(file) ?? new ADChanges();
			pocket.changes.AddRange(problematic.changes);
			pocket.Refresh();
			ChangesMerger.WriteChangesFile(file, pocket);
		}
	}

	public static class ChangesPocketManagerBuilder
	{
		/// <summary>The pocket lies in the real-time folder each call names, so one manager serves every domain.</summary>
		public static ChangesPocketManager GetRealTimePocketManager(string domainName)
		{
			return new ChangesPocketManager();
		}
	}
}
