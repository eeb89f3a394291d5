using System;

/// <summary>The SMTP port box: digits only, at most five.</summary>
public class SmtpPortTextBox : EllaVanLib.CNumericTextBox
{
	public SmtpPortTextBox()
	{
		MaxLength = 5;
	}
}
