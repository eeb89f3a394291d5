/*
 * Pairs a search string with the tree node it refers to, and lets either be read or replaced.
 */
using System.Windows.Forms;

public sealed class TreeNodeEntry
{
    private string searchString = string.Empty;
    private TreeNode selectedNode = null;

    /// <summary>
    /// Both values can be replaced later through SetLabel and SetNode.
    /// </summary>
    public TreeNodeEntry(string aSearchString, TreeNode aselectedNode)
    {
        searchString = aSearchString;
        selectedNode = aselectedNode;
    }

    public TreeNode GetNode()
    {
        return selectedNode;
    }

    public void SetNode(TreeNode aSelectedNode)
    {
        selectedNode = aSelectedNode;
    }

    public string GetLabel()
    {
        return searchString;
    }

    public void SetLabel(string aNewString)
    {
        searchString = aNewString;
    }
}
