/*
 * Holds a group name, first set from the constructor's snapshot date, and a dictionary of tree
 * node entries keyed by string. The getter returns the stored dictionary itself, and the setter
 * replaces it.
 */
using System.Collections.Generic;

public sealed class EntryGroup
{
    private string m_snapshotDate = string.Empty;
    private Dictionary<string, TreeNodeEntry> m_allowedByDomain = new Dictionary<string, TreeNodeEntry>();

    public EntryGroup(string snapshotDate)
    {
        m_snapshotDate = snapshotDate;
    }

    public Dictionary<string, TreeNodeEntry> GetEntries()
    {
        return m_allowedByDomain;
    }

    public void SetEntries(Dictionary<string, TreeNodeEntry> val)
    {
        m_allowedByDomain = val;
    }

    public string GetGroupName()
    {
        return m_snapshotDate;
    }

    public void SetGroupName(string val)
    {
        m_snapshotDate = val;
    }
}
