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
				processor = new ADCmdletProcessor(key);
				this.processors.Add(key, processor);
			}
			return processor;
		}

		private sealed class ADCmdletProcessor : ICmdletProcessor
		{
			private readonly string name;

			internal ADCmdletProcessor(string name)
			{
				this.name = name;
			}

			public string Name
			{
				get { return this.name; }
			}

			public EllaVanLib.DataBase.AD.ADChanges ToADChanges(List<AALResult._Event> events)
			{
				return AALEventChanges.ToChanges(events);
			}
		}
	}
}
