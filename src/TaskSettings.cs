/// <summary>
/// Holds one task's display name and seven on/off flags, all starting as false or empty, each read
/// and written through a plain get/set pair that stores the value without checks. CopyFrom
/// overwrites all eight fields of this instance with the values read through another instance's
/// getters, so after it the two compare equal field by field. Passing null to CopyFrom throws at
/// the first getter call, before any field changes. SetDisplayName accepts null, and GetDisplayName
/// then returns null.
/// </summary>
public sealed class TaskSettings
{
	private bool _isActive = false;
	private bool _isScheduled = false;
	private bool _isReadOnly = false;
	private bool _isHidden = false;
	private bool _isLocked = false;
	private bool _isSecure = false;
	private bool _isDefault = false;
	private string _displayName = string.Empty;

	public string GetDisplayName()
	{
		return _displayName;
	}

	public void SetDisplayName( string value )
	{
		_displayName = value;
	}

	public bool GetIsDefault()
	{
		return _isDefault;
	}

	public void SetIsDefault( bool value )
	{
		_isDefault = value;
	}

	public bool GetIsSecure()
	{
		return _isSecure;
	}

	public void SetIsSecure( bool value )
	{
		_isSecure = value;
	}

	public bool GetIsLocked()
	{
		return _isLocked;
	}

	public void SetIsLocked( bool value )
	{
		_isLocked = value;
	}

	public bool GetIsHidden()
	{
		return _isHidden;
	}

	public void SetIsHidden( bool value )
	{
		_isHidden = value;
	}

	public bool GetIsReadOnly()
	{
		return _isReadOnly;
	}

	public void SetIsReadOnly( bool value )
	{
		_isReadOnly = value;
	}

	public bool GetIsScheduled()
	{
		return _isScheduled;
	}

	public void SetIsScheduled( bool value )
	{
		_isScheduled = value;
	}

	public bool GetIsActive()
	{
		return _isActive;
	}

	public void SetIsActive( bool value )
	{
		_isActive = value;
	}

	public void CopyFrom( TaskSettings settings )
	{
		_displayName = settings.GetDisplayName();
		_isScheduled = settings.GetIsScheduled();
		_isActive = settings.GetIsActive();
		_isReadOnly = settings.GetIsReadOnly();
		_isLocked = settings.GetIsLocked();
		_isHidden = settings.GetIsHidden();
		_isSecure = settings.GetIsSecure();
		_isDefault = settings.GetIsDefault();
	}
}
