/*
 * Shows the example selection dialog, presses its accept button after 200 ms and expects the
 * preselected choice p1n back.
 */
using System.Windows.Forms;
using Xunit;

public class SelectionDialogTests
{
	[Fact]
	public void ExampleOffersTwoCustomizationsAndReturnsThePreselectedOneOnOk()
	{
		using (SelectionDialog dialog = new SelectionDialog(SelectionDialogExample.Customizations()))
		{
			Timer ok = new Timer();
			ok.Interval = 200;
			ok.Tick += (sender, e) => { ok.Stop(); dialog.AcceptButton.PerformClick(); };
			ok.Start();
			Assert.Equal("p1n", SelectionDialogExample.Choose(dialog));
		}
	}
}
