/*
 * Hands out one cached processor per name, matched without regard to case, so "Mailbox" and
 * "MAILBOX" get the same instance and a null name shares the empty-name entry; each processor only
 * passes its events to AALEventChanges.ToChanges, so the name does not change its output.
 */
using System;
using System.Collections.Generic;

namespace ADCRLib.Exchange2010.CmdletProcessors.ProcessorFactories
{
	/// <summary>Gives one processor per name (case ignored) for the directory-side event matching.</summary>
	public class ADCmdletProcessorFactory
	{
		private readonly Dictionary<string, ICmdletProcessor> processors = new Dictionary<string, ICmdletProcessor>(StringComparer.OrdinalIgnoreCase);

		public ICmdletProcessor GetCmdletProcessor(string name)
		{
			string key = name ?? string.Empty;
			ICmdletProcessor processor;
			if (!this.processors.TryGetValue(key, out processor))
			{
				processor = new ADCmdletProcessor();
				this.processors.Add(key, processor);
			}
			return processor;
		}

		private sealed class ADCmdletProcessor : ICmdletProcessor
		{
			public EllaVanLib.DataBase.AD.ADChanges ToADChanges(List<AALResult._Event> events)
			{
				return AALEventChanges.ToChanges(events);
			}
		}
	}
}
