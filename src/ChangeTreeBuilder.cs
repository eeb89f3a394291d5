using System.Collections.Generic;
using System.Windows.Forms;
using EllaVanLib.DataBase.AD;

/// <summary>
/// Knows the property nodes of a change tree, so that a property change shown twice (the same
/// detail, or one with the same object, property and values, under two nodes) is checked and
/// unchecked as one.
/// </summary>
public sealed class ChangeTreeBuilder
{
	private readonly Dictionary<string, List<TreeNode>> nodesByKey = new Dictionary<string, List<TreeNode>>();

	/// <summary>
	/// Forgets the nodes of an earlier tree and indexes every property node under the given nodes.
	/// </summary>
	public void RegisterNodes(TreeNodeCollection nodes)
	{
		nodesByKey.Clear();
		AddNodes(nodes);
	}

	/// <summary>
	/// Another node that shows the same property change as the given one, or null.
	/// </summary>
	public TreeNode FindLinkedNode(TreeNode node)
	{
		string key = GetKey(node);
		List<TreeNode> twins;
		if (key == null || !nodesByKey.TryGetValue(key, out twins))
			return null;
		foreach (TreeNode twin in twins)
			if (twin != node)
				return twin;
		return null;
	}

	private void AddNodes(TreeNodeCollection nodes)
	{
		foreach (TreeNode node in nodes)
		{
			string key = GetKey(node);
			if (key != null)
			{
				List<TreeNode> twins;
				if (!nodesByKey.TryGetValue(key, out twins))
				{
					twins = new List<TreeNode>();
					nodesByKey.Add(key, twins);
				}
				twins.Add(node);
			}
			AddNodes(node.Nodes);
		}
	}

	/// <summary>
	/// The object's path (from the nearest change above the node), the property and both values; null
	/// for a node that shows no property.
	/// </summary>
	private static string GetKey(TreeNode node)
	{
		ADChangeDetails details = node.Tag as ADChangeDetails;
		if (details == null)
			return null;
		string objectPath = string.Empty;
		for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
		{
			ADChangeElem change = parent.Tag as ADChangeElem;
			if (change != null)
			{
				objectPath = change.strObjectPath;
				break;
			}
		}
		return string.Join("\n", new string[] { objectPath.ToLowerInvariant(), details.strPropName_Full.ToLowerInvariant(), details.strOldVal, details.strNewVal });
	}
}
