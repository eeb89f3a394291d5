using System;
using System.Drawing;
using System.Windows.Forms;

namespace EllaVanLib
{
	/// <summary>
	/// Progress window of a long run: a bar from min to max at current, a status line and a Cancel
	/// button. Cancel only sets doCancel; the worker checks it and stops itself. ShowProgress may be
	/// called from the worker thread; the window is updated on its own thread when it is shown.
	/// </summary>
	public class ProgressBarF : Form
	{
		public int current;
		public int min;
		public int max = 100;
		public bool doCancel;

		private readonly ProgressBar m_bar = new ProgressBar();
		private readonly Label m_status = new Label();
		private readonly Button m_cancel = new Button();

		public ProgressBarF()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(400, 110);
			m_status.SetBounds(12, 10, 376, 20);
			m_bar.SetBounds(12, 35, 376, 22);
			m_cancel.SetBounds(313, 70, 75, 25);
			m_cancel.Text = "Cancel";
			m_cancel.Click += delegate { doCancel = true; m_cancel.Enabled = false; };
			Controls.AddRange(new Control[] { m_status, m_bar, m_cancel });
		}

		/// <summary>Sets current to value and shows it with the status text.</summary>
		public void ShowProgress(int value, string text)
		{
			current = value;
			ApplyProgress(text);
		}

		/// <summary>Shows the status text; the bar stays where it is.</summary>
		public void ShowProgress(string text)
		{
			ApplyProgress(text);
		}

		private void ApplyProgress(string text)
		{
			if (!IsHandleCreated || IsDisposed)
				return;
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate { ApplyProgress(text); });
				return;
			}
			m_bar.Minimum = Math.Min(min, max);
			m_bar.Maximum = Math.Max(min, max);
			m_bar.Value = Math.Max(m_bar.Minimum, Math.Min(m_bar.Maximum, current));
			if (text != null)
				m_status.Text = text;
		}

		/// <summary>
		/// Runs the task on a worker thread while this window shows modally, and closes the window
		/// when the task returns (its exception kept in task.Error). Closing the window before that
		/// only asks the task to stop (doCancel), as Cancel does.
		/// </summary>
		public void Do(ProgressTask task)
		{
			bool done = false;
			doCancel = false;
			System.Threading.Thread worker = new System.Threading.Thread(delegate()
			{
				task.Execute();
				done = true;
				try
				{
					BeginInvoke((MethodInvoker)Close);
				}
				catch (InvalidOperationException)
				{
				}
			});
			worker.IsBackground = true;
			EventHandler start = null;
			start = delegate
			{
				Shown -= start;
				worker.Start();
			};
			FormClosingEventHandler closing = delegate(object sender, FormClosingEventArgs e)
			{
				if (!done)
				{
					doCancel = true;
					e.Cancel = true;
				}
			};
			Shown += start;
			FormClosing += closing;
			try
			{
				ShowDialog();
			}
			finally
			{
				FormClosing -= closing;
			}
			if ((worker.ThreadState & System.Threading.ThreadState.Unstarted) == 0)
				worker.Join();
		}
	

		/// <summary>Title of the run; callers add the step to it and show it with ShowTitle.</summary>
		public string title = string.Empty;
		/// <summary>Runs without dialogs put their progress (percent) into this shared-memory variable.</summary>
		public string pbar_Export_Data_Variable_Name = string.Empty;
		public static bool ExportToSharedMemory_Progress;

		/// <summary>Shows text as the window's caption.</summary>
		public void ShowTitle(string text)
		{
			if (!IsHandleCreated || IsDisposed)
			{
				Text = text;
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke((MethodInvoker)delegate { ShowTitle(text); });
				return;
			}
			Text = text;
		}

		/// <summary>
		/// Sets current to value and shows it; with ExportToSharedMemory_Progress the percent done
		/// is also written to the shared-memory variable.
		/// </summary>
		public void ShowProgress(int value)
		{
			ShowProgress(value, null);
			if (ExportToSharedMemory_Progress && !string.IsNullOrEmpty(pbar_Export_Data_Variable_Name))
			{
				int span = Math.Max(1, max - min);
				new SharedMemory.SharedMemoryClass(pbar_Export_Data_Variable_Name).WriteToSM<int>((current - min) * 100 / span);
			}
		}
	}
}
