using System;

/// <summary>
/// Which of the wizard's buttons are enabled (WizardForm.ApplyButtonFlags). Finish replaces Next
/// when set.
/// </summary>
[Flags]
public enum ButtonFlags
{
	None = 0,
	Back = 1,
	Next = 2,
	Cancel = 4,
	Finish = 8,
	/// <summary>Only the two moves; the wizard cannot be cancelled.</summary>
	BackNext = Back | Next,
	/// <summary>A page in the middle of the wizard: back, on and cancel.</summary>
	BackNextCancel = Back | Next | Cancel,
	/// <summary>A page with nothing before it: on and cancel.</summary>
	NextCancel = Next | Cancel
}
