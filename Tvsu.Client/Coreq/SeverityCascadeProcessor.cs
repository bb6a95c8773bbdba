/*
 * Passes the update list on unchanged. When OverrideCoreqsSeverity is called, it pulls an update
 * and its coreqs toward the numerically lower severity type, cascading down through any coreq that
 * had to be lowered.
 */
using System;
using Telrevex.Util.Log;
using Tvsu.Util.Log;
using Tvsu.Beans;

namespace Tvsu.Coreq
{
	/// <summary>
	/// Summary description for SeverityCascadeProcessor.
	/// </summary>
	public class SeverityCascadeProcessor : AbstractUpdateProcessor
	{
		protected override Update[] ProcessUpdatesImplementation(Update[] updates) 
		{
			return updates;
		}

		private void OverrideCoreqsSeverity(Update update, Update[] updates)
		{
			Update[] coreqs = update.Detector.CoreqUpdates;
			Update coreq = null;
			if( coreqs != null )
			{
				for(int i =0; i < coreqs.Length; i++)
				{
					coreq = coreqs[i];
					if(coreq != null) // just to be safe
					{
						// For example, with update 2 and coreq 3, the coreq takes 2 and its own
						// coreqs are checked next. With update 3 and coreq 1, the update takes 1.
						// Package and Severity must be non-null on both.
						if(Convert.ToInt32(coreq.Package.Severity.Type) > Convert.ToInt32(update.Package.Severity.Type))
						{
							coreq.Package.Severity = update.Package.Severity;
							OverrideCoreqsSeverity(coreq,updates);
						}
						else
						{
							update.Package.Severity = coreq.Package.Severity;
						}
					}
				}
			}
		}

		private static TvsuLogger tvsuLog = TvsuLogger.Instance;

	} // end of class
}
