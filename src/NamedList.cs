/*
 * Holds a name, a description and a list of EntryGroup items behind get and set methods. The list
 * is kept by reference, so callers of GetItems and SetItems share it with this object.
 */
using System;
using System.Collections.Generic;

public sealed class NamedList {
    private string description = String.Empty;
    private string name = String.Empty;
    /// <summary>
    /// Starts as an empty list, so GetItems returns null only after null is passed in.
    /// </summary>
    private List<EntryGroup> items = new List<EntryGroup>();

    public NamedList(string name, string description) {
        this.description = description;
        this.name = name;
    }

    /// <summary>
    /// Chains to the two-argument constructor, then replaces the default list with the caller's
    /// list.
    /// </summary>
    public NamedList(string name, string description, List<EntryGroup> items) : this(name, description) {
        this.items = items;
    }

    public List<EntryGroup> GetItems() {
        return this.items;
    }

    public void SetItems(List<EntryGroup> items) {
        this.items = items;
    }

    public string GetDescription() {
        return this.description;
    }

    public void SetDescription(string description) {
        this.description = description;
    }

    public string GetName() {
        return this.name;
    }

    public void SetName(string name) {
        this.name = name;
    }
}
