using System;

namespace EllaVanLib
{
	/// <summary>
	/// Work that ProgressBarF.Do runs while its window shows the progress: Run is called once on
	/// a worker thread; an exception it throws is kept in Error instead of ending the program.
	/// </summary>
	public abstract class ProgressTask
	{
		public Exception Error;

		public abstract void Run();

		/// <summary>Runs the task, keeping its exception; the window closes after this returns.</summary>
		public void Execute()
		{
			try
			{
				Run();
			}
			catch (Exception e)
			{
				Error = e;
			}
		}
	}
}
