/*
 * Static helpers that copy, filter and merge the change lists inside ADChanges objects.
 * ExtractByObjectType and MoveChanges move element references between lists and can empty their
 * inputs. MarkOmittedDetailsDeleted edits its argument in place.
 */
using System.Linq;
using ADCRLib;
using EllaVanLib.DataBase.AD;


/// <summary>
/// Clone with Processing AD changes
/// </summary>
public sealed class ChangeListUtil
{
    /// <summary>
    /// RemoveEcrFromAd runs only on the new list, whose elements are built by the ADChangeElem
    /// constructor from each original, so src.changes keeps its own entries.
    /// </summary>
    public static ADChanges CloneChangesAndApply(ADChanges src, string domainName, bool bDeletedObject)
    {
        ChangeReportGenerator addObjStruct = new ChangeReportGenerator();
        ADChanges clone = new ADChanges();
        foreach (ADChangeElem item in src.changes)
        {
            var conItem = new ADChangeElem(item);
            clone.changes.Add(conItem);
        }
        addObjStruct.RemoveEcrFromAd(clone, domainName, bDeletedObject);
        return clone;
    }

    public static ADChanges ExtractByObjectType(string type, ADChanges src)
    {
        ADChanges clone = new ADChanges();
        // Walking backwards keeps RemoveAt from shifting indices not yet visited. The type match
        // ignores case, and matches come out reversed: src [A1,B,A2] with type A yields [A2,A1]
        // and leaves src as [B].
        for (int i = src.changes.Count - 1; i >= 0; i--)
        {
            ADChangeElem ADchangeElem = (ADChangeElem)src.changes[i];

            if (string.Compare(ADchangeElem.strObjectType, type, true) == 0)
            {
                src.changes.RemoveAt(i);
                clone.changes.Add(ADchangeElem);
            }
        }
        return clone;
    }

    public static ADChanges MoveChanges(ADChanges src, ADChanges adch, bool remove)
    {
        ADChanges changes = new ADChanges();
        // adch [a,b] and src [c,d] give [b,a,d,c]; with remove true, both inputs end empty.
        for (int i = adch.changes.Count - 1; i >= 0; i--)
        {
            ADChangeElem adchangeElem = (ADChangeElem)adch.changes[i];
            changes.changes.Add(adchangeElem);
            if (remove)
                adch.changes.RemoveAt(i);
        }
        for (int i = src.changes.Count - 1; i >= 0; i--)
        {
            ADChangeElem adchangeElem = (ADChangeElem)src.changes[i];
            changes.changes.Add(adchangeElem);
            if (remove)
                src.changes.RemoveAt(i);
        }
        return changes;
    }

    public static ADChanges MarkOmittedDetailsDeleted(ADChanges adch)
    {
        // Flags every detail, across all elements' arrDetails, whose strOmitDetail equals one
        // string-table entry, ignoring case; Applay_bDeleted then receives the whole object.
        foreach (var detail in from adchangeElem in (from ADChangeElem item in adch.changes
        select item) from ADChangeDetails aDChangeDetails in adchangeElem.arrDetails where
            (string.Compare(aDChangeDetails.strOmitDetail, StringTable.bzt(638523861), true) == 0)
        select aDChangeDetails)
            detail.bDeleted = true;

        ADChangeBuilder.Applay_bDeleted(adch);
        return adch;
    }
}
