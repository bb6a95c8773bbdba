/*
 * Turns an array of updates into an ordered list to install. ProcessUpdatesImplementation runs
 * fixed phases on that array: coreq loading, detector loading, a RemovedInstalledCoreqs pass, list
 * building through the recursive AddUpdateList, then severity cascading. Between phases it checks
 * the cancel flag and advances currentStep, which Progress reports as a percentage. While the list
 * is built, updates still in INIT are moved to PICK_LIST both in memory and in the database.
 * Cancellation returns null, and an exception from any phase returns an empty array.
 */
using System;
using System.Collections;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Gur;
using Tvsu.Sdk.Event;

namespace Tvsu.Coreq
{
	public class CoreqProcessor : AbstractUpdateProcessor
	{
        /// <summary>
        /// One static logger shared by every instance.
        /// </summary>
        static private Util.Log.TvsuLogger tvsuLog = Util.Log.TvsuLogger.Instance;
        bool cancel = false;

        /// <summary>
        /// Progress scale; currentStep runs from 0 up to this value.
        /// </summary>
        const float numberOfSteps = 100;
        float currentStep = 0;

		/// <summary>
		/// For each update still in INIT, sets PICK_LIST on the object and then in the database. A
		/// failure is logged at debug level and the loop moves on to the next update.
		/// </summary>
		private void UpdateDatabaseStatus(ArrayList updatesInPickList)
		{
			foreach(Update update in updatesInPickList.ToArray(typeof (Update)) as Update[])
			{
                if (update.Status == UpdateStatus.INIT)
                {
                    try
                    {
                        update.Status = UpdateStatus.PICK_LIST;
                        DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
                    }
                    catch (Exception ex)
                    {
                        tvsuLog.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Error changing update status: " + update.Id, ex);
                    }
                }
            }//end foreach
		}

		/// <summary>
		/// Unlike the list overload, this one calls DataBase Add before ChangeStatus. The status is
		/// set in memory first, so a failed database call still leaves the update at PICK_LIST, and
		/// later calls skip it.
		/// </summary>
		private void UpdateDatabaseStatus(Update update)
		{
			if(update.Status == UpdateStatus.INIT)
			{
				try
				{
					update.Status = UpdateStatus.PICK_LIST;
					DataBase.Instance.Add(update);
					DataBase.Instance.ChangeStatus(update, UpdateStatus.PICK_LIST);
				}
				catch(Exception ex)
				{
					tvsuLog.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Error changing update status: " + update.Id, ex);
				}
			}
		}

		/// <summary>
		/// Depth-first walk. updatelists2 holds updates already visited, and updatelists is the
		/// output in install order. An update is taken only if it is not yet visited (IndexOf,
		/// which uses Equals), not detected as installed, and both DetectDependence and
		/// DetectCriticalVersion are true. It is marked visited before recursing, so cycles stop.
		/// Its coreqs are placed before it and its children after it. Example: A with coreq B and
		/// child C gives [B, A, C].
		/// </summary>
		private void AddUpdateList(Update update, ArrayList updatelists, ArrayList updatelists2)
		{
			if((updatelists2.IndexOf(update) == -1) && (!update.Detector.DetectInstalled) && update.Detector.DetectDependence
                                && update.Detector.DetectCriticalVersion)
			{
				updatelists2.Add(update);
				UpdateDatabaseStatus(update);

				if(update.Detector.CoreqUpdates != null)
				{
					for(int i=0; i<update.Detector.CoreqUpdates.Length; i++)
					{
						AddUpdateList(update.Detector.CoreqUpdates[i], updatelists, updatelists2);
					}
				}

				updatelists.Add(update);
				Update[] child_updates = update.Detector.ChildUpdates;
				if(child_updates != null)
				{
					for(int i=0; i<child_updates.Length; i++)
					{
						AddUpdateList(child_updates[i], updatelists, updatelists2);
					}
				}
			}
		}

		/// <summary>
		/// Note the return values: null means cancelled, and an empty array means a phase threw.
		/// </summary>
		protected override Update[] ProcessUpdatesImplementation(Update[] updates)
        {
            updates = new LoadCoreqsProcessor().ProcessUpdates(updates);

            // Resets progress for this run; the cancel flag is left as it is.
            currentStep = 0;

			tvsuLog.Logger.Log(Telrevex.Util.Log.Level.INFO, "Beginning Coreq process: " +
				    "Recieved " + (updates.Length).ToString() + "Updates");

            Update[] updates_to_return = null;
			try
			{
				if (cancel)
				{
					return null;
				}

				//Gather EGather info
				GUR2.CandidateUpdates = updates;
				for(int i=0; i<updates.Length; i++)
				{
					updates[i].LoadUpdateDetector();
                    // Each update advances progress by an equal share of 95. With 4 updates that
                    // is 23.75 each, so the sum reaches 95.
                    currentStep += 95f/updates.Length;
				}
                // Pinned to exactly 95 whatever the float sum came to; the later phases then add
                // the remaining 5.
                currentStep = (float) 95.00;
				
				if (cancel)
				{
					return null;
				}

				//Remove Installed Coreqs
				for(int i=0; i<updates.Length; i++)
				{
					if (!updates[i].Detector.DetectInstalled)
					{
						updates[i].Detector.RemovedInstalledCoreqs();
					}
				}

                currentStep = (float) 97.00;
				if (cancel)
				{
					return null;
				}

				//Create Update lists
				ArrayList updatesl = new ArrayList();
				ArrayList updatesl2 = new ArrayList();
				for(int i=0; i<updates.Length; i++)
				{
					// Walks each top-level update. The shared visited list means an update reached
					// twice, as a coreq or as a child, appears only once.
					AddUpdateList(updates[i], updatesl, updatesl2);
				}
				Update[] updates2 = updatesl.ToArray(typeof(Update)) as Update[];

				if (cancel)
				{
					return null;
				}

                //Cascade installed severities
                currentStep = (float)98.00;
                // Runs on the built list, not on the original input array.
                new SeverityCascadeProcessor().ProcessUpdates(updates2);
                
                currentStep = numberOfSteps;// 100%
				tvsuLog.Logger.Log(Telrevex.Util.Log.Level.INFO, "Ending Coreq process: " +
					    "Return" + (updates2.Length).ToString() + "Updates");

                updates_to_return = updates2;
			}
			catch(Exception ex)
			{
				tvsuLog.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Error processing updates", ex);
                // On failure the caller gets an empty list, never a partial one.
                updates_to_return = new Update[0];
			}
            tvsuLog.Logger.Log(Telrevex.Util.Log.Level.INFO, "Ending Coreq process: " +
                    "Return" + (updates_to_return.Length).ToString() + "Updates");
            return updates_to_return;
        }

        public void Cancel()
        {
            // Checked only between phases, so a phase already running finishes first. Nothing
            // shown clears the flag, so once it is set every later run on this instance returns
            // null at its first check.
            cancel = true;
        }

        public CommonProcessEvent Progress
        {
            get
            {       
                // Because numberOfSteps is 100, this comes out as currentStep cut to an int. For
                // example, currentStep 97.5 reports 97.
                return new CommonProcessEvent() { Progress = (int) (numberOfSteps*currentStep/100.0)};
            }
        }
    }
}
