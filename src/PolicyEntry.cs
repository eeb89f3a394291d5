/// <summary>
/// The result of checking a GPO's four rights for an account through one domain controller: which
/// of the rights name the account, an error when the GPO could not be read there, and a status line
/// (e.g. an update still pending after the rights were assigned).
/// </summary>
public sealed class PolicyEntry
{
	readonly string domain;
	readonly string policyId;
	readonly string serverName;
	readonly bool[] applied = new bool[4];
	string error = string.Empty;
	string status = string.Empty;

	public PolicyEntry(string domain, string policyId, string serverName)
	{
		this.domain = domain;
		this.policyId = policyId;
		this.serverName = serverName;
	}

	public string Domain() { return domain; }
	public string PolicyId() { return policyId; }
	public string ServerName() { return serverName; }

	public bool HasError() { return error.Length > 0; }
	public string Error() { return error; }
	public void SetError(string value) { error = value ?? string.Empty; }

	public string Status() { return status; }
	public void SetStatus(string value) { status = value ?? string.Empty; }

	/// <summary>Whether the right PolicyHelper.Rights[index] names the account.</summary>
	public bool IsApplied(int index) { return applied[index]; }
	public void SetApplied(int index, bool value) { applied[index] = value; }

	public bool IsFirstSettingApplied() { return applied[0]; }
	public bool IsSecondSettingApplied() { return applied[1]; }
	public bool IsThirdSettingApplied() { return applied[2]; }
	public bool IsFourthSettingApplied() { return applied[3]; }
}
