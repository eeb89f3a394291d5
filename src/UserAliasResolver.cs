/*
 * Maps delimiter-separated user names to values from an AAL event's NT4 or DN user lists. Each
 * public method splits the text and swaps every item that has a case-insensitive name match for
 * its Value. Unmatched items are kept as written, the list is rejoined with the same delimiter,
 * and the old and new text are traced. The two paths differ only in which list and trace messages
 * they use.
 */
using ADCRLib;
using ADCRLib.Exchange2010;
using System;
using System.Collections.Generic;
using System.Diagnostics;

public sealed class UserAliasResolver
{
    public static string ResolveNt4Aliases(string value, AALResult._Event aalEvent)
    {
        var oldval = value;

        // Empty entries are dropped here, so doubled delimiters vanish from the rejoined result.
        var lst = new List<string>(SplitAddresses(value));

        for (int i = 0; i < lst.Count; i++)
        {
            var item = lst[i];
            item = ResolveNt4Alias(aalEvent, item);
            // An empty result means no match, so the original item stays; a matched Value that is
            // empty also leaves the item unchanged.
            if (!String.IsNullOrEmpty(item))
                lst[i] = item;
        }

        value = string.Join(StringTable.bzt(638458072), lst.ToArray());

        Trace.TraceInformation(StringTable.bzt(638521590), oldval, value);
        return value;
    }

    public static string ResolveDnAliases(string value, AALResult._Event aalEvent)
    {
        var oldval = value;

        var lst = new List<string>(SplitAddresses(value));

        for (int i = 0; i < lst.Count; i++)
        {
            var item = lst[i];
            item = ResolveDnAlias(aalEvent, item);
            if (!String.IsNullOrEmpty(item))
                lst[i] = item;
        }

        value = string.Join(StringTable.bzt(638458072), lst.ToArray());

        Trace.TraceInformation(StringTable.bzt(638521533), oldval, value);
        return value;
    }

    private static string ResolveNt4Alias(AALResult._Event aalEvent, string value)
    {
        var oldval = value;
        bool fnd = false;
        // A null UserNT4 skips the search, so every item counts as unresolved; the first name
        // match wins.
        if (aalEvent.UserNT4 != null)
        foreach (var item in aalEvent.UserNT4.Users)
        {
            // ToLower on both sides gives a case-insensitive, culture-dependent match.
            if (item.Name.ToLower() == value.ToLower())
            {
                value = item.Value;
                fnd = true;
                break;
            }
        }
        if (!fnd)
        {
            value = string.Empty;
            // The unresolved address is traced from oldval, since value is already empty here.
            Trace.TraceInformation(StringTable.bzt(638521451) + oldval);
        }

        return value;
    }

    private static string ResolveDnAlias(AALResult._Event aalEvent, string value)
    {
        var oldval = value;
        bool fnd = false;
        if (aalEvent.UserDN != null)
            foreach (var item in aalEvent.UserDN.Users)
            {
                if (item.Name.ToLower() == value.ToLower())
                {
                    value = item.Value;
                    fnd = true;
                    break;
                }
            }

        if (!fnd)
        {
            value = string.Empty;
            Trace.TraceInformation(StringTable.bzt(638521433) + oldval);
        }

        return value;
    }

    public static string[] SplitAddresses(string value)
    {
        // The delimiter is a whole string, not a set of separate characters.
        string[] _delim = new string[] { StringTable.bzt(638458072) };
        return value.Split(_delim, StringSplitOptions.RemoveEmptyEntries);
    }
}
