using System;

/// <summary>
/// How a GPO reaches one location: linked there or to a parent (Linked), its link there is switched
/// off (Disabled), it is linked only to a parent and the location blocks inheritance (Blocked), or
/// it is linked neither there nor above (Missing).
/// </summary>
public sealed class LinkState
{
	enum Kind { Linked, Missing, Disabled, Blocked }

	readonly Kind kind;

	LinkState(Kind kind)
	{
		this.kind = kind;
	}

	public static readonly LinkState Linked = new LinkState(Kind.Linked);
	public static readonly LinkState Missing = new LinkState(Kind.Missing);
	public static readonly LinkState Disabled = new LinkState(Kind.Disabled);
	public static readonly LinkState Blocked = new LinkState(Kind.Blocked);

	public bool IsLinked() { return kind == Kind.Linked; }
	public bool IsMissing() { return kind == Kind.Missing; }
	public bool IsDisabled() { return kind == Kind.Disabled; }
	public bool IsBlocked() { return kind == Kind.Blocked; }

	public override string ToString()
	{
		return kind.ToString();
	}
}

/// <summary>
/// One location that a GPO must apply to, as the last validation found it: the location, its link
/// state, and the domain controller that answered for the location's domain. IsLinked tells whether
/// the GPO already applied there when the location was validated; linking it later does not change
/// that, the new state is read from GetLinkState.
/// </summary>
public sealed class PolicyItem
{
	readonly string location;
	readonly string domainController;
	readonly bool linked;
	LinkState state;
	string status = string.Empty;

	public PolicyItem(string location, string domainController, LinkState state)
	{
		this.location = location;
		this.domainController = domainController;
		this.state = state;
		this.linked = state.IsLinked();
	}

	public string GetLocation() { return location; }
	public string GetDomainController() { return domainController; }
	public bool IsLinked() { return linked; }
	public LinkState GetLinkState() { return state; }
	public void SetLinkState(LinkState value) { state = value; }
	/// <summary>What the last check or link did at the location, for the report.</summary>
	public string GetStatus() { return status; }
	public void SetStatus(string value) { status = value; }
}
