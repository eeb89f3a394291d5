/*
 * Flags deleted properties in a set of AD changes and splits multi-valued member details into one
 * detail per value. MarkDeletedProperties sets each detail's bDeleted flag from a fixed name list
 * and then passes the whole set to ADChangeBuilder.Applay_bDeleted. ExpandMultiValueDetails walks
 * every change and replaces each member or members pseudo-attribute detail with the list from
 * SplitValuesMultiValue. That list is built after ClearSeparatorOnlyValues blanks any field
 * holding only the separator. GetValuesMultiValue splits values the same way but makes one change
 * element per value instead of one detail.
 */
using System.Collections;
using System.Collections.Generic;
using ADCRLib;
using ADCRLib.LDAPOperations.EllaVanValues;
using EllaVanLib.DataBase.AD;

public sealed class ADChangeProcessor
{
    /// <summary>
    /// Every detail's flag is overwritten, so a detail that was marked earlier but isn't named in
    /// the list ends up unmarked.
    /// </summary>
    public static void MarkDeletedProperties(ADChanges aADChanges)
    {
        // The list holds only the members pseudo-attribute, so it is the only property flagged as
        // deleted. The check ignores letter case, so a lowercased property name matches too.
        var deletedValues = new List<string> {@"_PseudoAttribute:*_Members"};

        foreach (ADChangeElem ch in aADChanges.changes)
        foreach (ADChangeDetails ch2 in ch.arrDetails)
        {
            ch2.bDeleted = deletedValues.Exists(v => string.Compare(v, ch2.strPropName_Full, true) == 0);
        }

        // Called only after all flags are set, so it sees the final flags of the whole set.
        ADChangeBuilder.Applay_bDeleted(aADChanges);
    }

    /// <summary>
    /// Changes the list in place, matching the property name without regard to case. Both loops run
    /// from the last index down, so the details appended by AddRange land beyond j and aren't
    /// checked again. RemoveAt(j) shifts only those appended items, not the ones still to be
    /// visited.
    /// </summary>
    public static void ExpandMultiValueDetails(ArrayList changes)
    {
        int i = changes.Count - 1;
        while (i >= 0)
        {
            var ch = (ADChangeElem) changes[i];
            int j = ch.arrDetails.Count - 1;
            while (j >= 0)
            {
                var chDet = (ADChangeDetails) ch.arrDetails[j];
                if (string.Compare(chDet.strPropName_Full, "member", true) == 0
                    || string.Compare(chDet.strPropName_Full, "_PseudoAttribute:*_Members", true) == 0)
                {
                    // When nothing could be split, the returned list holds the original detail
                    // itself, so AddRange appends it and RemoveAt(j) removes its old slot: the
                    // detail moves to the end of the list instead of being dropped.
                    ch.arrDetails.AddRange(SplitValuesMultiValue(chDet));
                    ch.arrDetails.RemoveAt(j);
                }
                j--;
            }
            i--;
        }
    }

    /// <summary>
    /// With a new value of A and B joined by the separator and an empty old value, the result is
    /// two copies of the detail, with new values A and B and all old fields blank. Old values give
    /// copies with the new fields blank. Each value is trimmed, and new-value copies come before
    /// old-value copies. If both values are empty after clearing, the list holds only the passed
    /// detail.
    /// </summary>
    static List<ADChangeDetails> SplitValuesMultiValue(ADChangeDetails chDet)
    {
        List<ADChangeDetails> newADCD = new List<ADChangeDetails>();
        if (chDet != null)
        {
            ClearSeparatorOnlyValues(chDet);
            if (!string.IsNullOrEmpty(chDet.strNewVal))
            {
                if (chDet.strNewVal.Contains(EllaVanCommon.Common.C_STR_NWValSep))
                {
                    var multiV = MultiValue.SplitMultiValue(chDet.strNewVal, EllaVanCommon.Common.C_STR_NWValSep);
                    foreach (var s in multiV)
                    {
                        var adcd = new ADChangeDetails(chDet);
                        adcd.strOldValOrigin = adcd.strOldVal_Full = adcd.strOldVal = string.Empty;
                        adcd.strNewValOrigin = adcd.strNewVal = s.Trim();
                        newADCD.Add(adcd);
                    }
                }
                else
                {
                    var adcd = new ADChangeDetails(chDet);
                    adcd.strOldValOrigin = adcd.strOldVal_Full = adcd.strOldVal = string.Empty;
                    adcd.strNewValOrigin = adcd.strNewVal = chDet.strNewVal.Trim();
                    newADCD.Add(adcd);
                }
            }
            if (!string.IsNullOrEmpty(chDet.strOldVal))
            {
                if (chDet.strOldVal.Contains(EllaVanCommon.Common.C_STR_NWValSep))
                {
                    var multiV = MultiValue.SplitMultiValue(chDet.strOldVal, EllaVanCommon.Common.C_STR_NWValSep);
                    foreach (var s in multiV)
                    {
                        var adcd = new ADChangeDetails(chDet);
                        adcd.strOldValOrigin = adcd.strOldVal_Full = adcd.strOldVal = s.Trim();
                        adcd.strNewValOrigin = adcd.strNewVal = string.Empty;
                        newADCD.Add(adcd);
                    }
                }
                else
                {
                    var adcd = new ADChangeDetails(chDet);
                    adcd.strOldValOrigin = adcd.strOldVal_Full = adcd.strOldVal = chDet.strOldVal.Trim();
                    adcd.strNewValOrigin = adcd.strNewVal = string.Empty;
                    newADCD.Add(adcd);
                }
            }
        }

        if (newADCD.Count == 0)
            newADCD.Add(chDet);

        return newADCD;
    }

    /// <summary>
    /// Compared without regard to case. Blanking a field that holds only the separator makes the
    /// IsNullOrEmpty checks in SplitValuesMultiValue skip it.
    /// </summary>
    static void ClearSeparatorOnlyValues(ADChangeDetails chDet)
    {
        if (string.Compare(chDet.strNewVal, EllaVanCommon.Common.C_STR_NWValSep, true) == 0)
            chDet.strNewVal = string.Empty;
        if (string.Compare(chDet.strNewValOrigin, EllaVanCommon.Common.C_STR_NWValSep, true) == 0)
            chDet.strNewValOrigin = string.Empty;
        if (string.Compare(chDet.strOldVal, EllaVanCommon.Common.C_STR_NWValSep, true) == 0)
            chDet.strOldVal = string.Empty;
        if (string.Compare(chDet.strOldVal_Full, EllaVanCommon.Common.C_STR_NWValSep, true) == 0)
            chDet.strOldVal_Full = string.Empty;
        if (string.Compare(chDet.strOldValOrigin, EllaVanCommon.Common.C_STR_NWValSep, true) == 0)
            chDet.strOldValOrigin = string.Empty;
    }

    /// <summary>
    /// Each value of a multi-valued field becomes its own copy of adch, holding a single copy of
    /// chDet with that value and the other side's fields blanked; values here are not trimmed. A
    /// single-valued field reuses adch itself, with its details replaced by chDet alone.
    /// </summary>
    static List<ADChangeElem> GetValuesMultiValue(ADChangeElem adch, ADChangeDetails chDet)
    {
        List<ADChangeElem> newADCE = new List<ADChangeElem>();
        if (adch != null && chDet != null)
        {
            if (!string.IsNullOrEmpty(chDet.strNewVal))
            {
                if (chDet.strNewVal.Contains(EllaVanCommon.Common.C_STR_NWValSep))
                {
                    var multiV = MultiValue.SplitMultiValue(chDet.strNewVal, EllaVanCommon.Common.C_STR_NWValSep);
                    foreach (var s in multiV)
                    {
                        var adce = new ADChangeElem(adch);
                        var adcd = new ADChangeDetails(chDet);
                        adcd.strOldVal_Full = adcd.strOldVal = string.Empty;
                        adcd.strNewValOrigin = adcd.strNewVal = s;
                        adce.arrDetails.Clear();
                        adce.arrDetails.Add(adcd);
                        newADCE.Add(adce);
                    }
                }
                else
                {
                    adch.arrDetails.Clear();
                    adch.arrDetails.Add(chDet);
                    newADCE.Add(adch);
                }
            }

            if (!string.IsNullOrEmpty(chDet.strOldVal))
            {
                if (chDet.strOldVal.Contains(EllaVanCommon.Common.C_STR_NWValSep))
                {
                    var multiV = MultiValue.SplitMultiValue(chDet.strOldVal, EllaVanCommon.Common.C_STR_NWValSep);
                    foreach (var s in multiV)
                    {
                        var adce = new ADChangeElem(adch);
                        var adcd = new ADChangeDetails(chDet);
                        adcd.strOldVal_Full = adcd.strOldVal = s;
                        adcd.strNewValOrigin = adcd.strNewVal = string.Empty;
                        adce.arrDetails.Clear();
                        adce.arrDetails.Add(adcd);
                        newADCE.Add(adce);
                    }
                }
                else if (!newADCE.Contains(adch))
                {
                    adch.arrDetails.Clear();
                    adch.arrDetails.Add(chDet);
                    newADCE.Add(adch);
                }
            }
        }

        return newADCE;
    }

    static void RestoreArrayStc(ADChangeDetails adChange)
    {
        var oldValues = MultiValue.SplitMultiValue(adChange.strNewValOrigin, EllaVanCommon.Common.C_STR_NWValSep);

        if (!string.IsNullOrEmpty(adChange.strNewVal))
        {
            var newValues = MultiValue.SplitMultiValue(adChange.strNewVal, EllaVanCommon.Common.C_STR_NWValSep);
            for (int i = 0; i <= newValues.Count - 1; i++)
            {
            }
        }

        if (!string.IsNullOrEmpty(adChange.strOldVal))
        {
        }
    }
}
