using System.ComponentModel;
using System.Drawing;

/// <summary>
/// A page of WizardForm. The wizard shows one page at a time, sizes them all alike, and hands each
/// button press to the current page, which may cancel it or, through the message, name the page to
/// go to instead.
/// </summary>
public interface IPluginPage
{
	string Name { get; set; }
	bool Visible { get; set; }
	int Width { get; set; }
	int Height { get; set; }
	Size Size { get; set; }

	/// <summary>The page has just been made current; Cancel refuses it.</summary>
	void OnActivate(CancelEventArgs e);
	/// <summary>Next was pressed; the message holds the name of the page to go to.</summary>
	void OnNext(MessageCancelEventArgs e);
	/// <summary>Back was pressed; the message holds the name of the page to go to.</summary>
	void OnBack(MessageCancelEventArgs e);
	/// <summary>Finish was pressed; Cancel keeps the wizard open.</summary>
	void OnFinish(CancelEventArgs e);
	/// <summary>The wizard is being closed before its end; Cancel keeps it open.</summary>
	void OnClosing(CancelEventArgs e);
}
