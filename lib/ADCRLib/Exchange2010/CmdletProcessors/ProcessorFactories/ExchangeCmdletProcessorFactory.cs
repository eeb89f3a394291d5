using System;
using System.Collections.Generic;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.AD;

namespace ADCRLib.Exchange2010.CmdletProcessors.ProcessorFactories
{
	/// <summary>Gives the processor that turns a domain's mail-server configuration events into changes.</summary>
	public class ExchangeCmdletProcessorFactory
	{
		public ICmdletProcessor GetCmdletProcessor(string domainName)
		{
			return new ExchangeCmdletProcessor(domainName ?? string.Empty);
		}

		/// <summary>
		/// Mail-server configuration changes: each event a change (AALEventChanges), without the
		/// parameter details a property detail already shows with the same value, and marked as
		/// changes of the mail server's configuration.
		/// </summary>
		private sealed class ExchangeCmdletProcessor : ICmdletProcessor
		{
			private readonly string name;

			internal ExchangeCmdletProcessor(string name)
			{
				this.name = name;
			}

			public ADChanges ToADChanges(List<AALResult._Event> events)
			{
				ADChanges changes = AALEventChanges.ToChanges(events);
				foreach (ADChangeElem change in changes.changes)
				{
					for (int i = change.arrDetails.Count - 1; i >= 0; i--)
					{
						ADChangeDetails detail = (ADChangeDetails)change.arrDetails[i];
						if (!detail.bIsExchangeParameterAAL)
							continue;
						foreach (ADChangeDetails other in change.arrDetails)
						{
							if (!other.bIsExchangeParameterAAL && string.Equals(other.strPropName, detail.strPropName, StringComparison.OrdinalIgnoreCase) && other.strNewVal == detail.strNewVal)
							{
								change.arrDetails.RemoveAt(i);
								break;
							}
						}
					}
					change.htObjProps["domain"] = name;
				}
				return changes;
			}
		}
	}
}
