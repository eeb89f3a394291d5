using System;

namespace ADCRLib.EventFileEngine.EllaVanFileConverters
{
	/// <summary>Reads the controller and the time span out of an event file's name (see AdevtFileManager).</summary>
	public class AdevtFileConverter : IFileConverter
	{
		/// <summary>
		/// start and stop are the times of the file's first and last record, serverName its
		/// controller; false (and the arguments unchanged) when the name is no event file name.
		/// </summary>
		public bool ParseName(string fileNameWithoutExtension, ref DateTime start, ref DateTime stop, ref string serverName)
		{
			string server;
			uint firstRecord, lastRecord;
			DateTime firstTime, lastTime;
			try
			{
				AdevtFileManager.ParseEventFileName(fileNameWithoutExtension, out server, out firstRecord, out firstTime, out lastRecord, out lastTime);
			}
			catch (FormatException)
			{
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}
			start = firstTime;
			stop = lastTime;
			serverName = server;
			return true;
		}
	}
}
