/// <summary>
/// The record of one GPO at one location from the last validation: which GPO, where, the link
/// options found there (-1 when it has no link of its own there) and the link state.
/// </summary>
public sealed class PolicyRecord
{
	public string PolicyId;
	public string PolicyName;
	public string Location;
	public int LinkOptions;
	public LinkState State;

	public PolicyRecord(string policyId, string policyName, string location, int linkOptions, LinkState state)
	{
		PolicyId = policyId;
		PolicyName = policyName;
		Location = location;
		LinkOptions = linkOptions;
		State = state;
	}

	public override string ToString()
	{
		return PolicyName + " @ " + Location + ": " + State;
	}
}
