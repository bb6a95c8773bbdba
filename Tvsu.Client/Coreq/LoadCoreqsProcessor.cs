/*
 * Orders the candidate updates for install. ProcessUpdatesImplementation records the candidates on
 * GUR2, loads each update's coreqs, and keeps only the updates that have no coreq list. It sorts
 * those by reboot type and then places each update's child updates right after it, logging the
 * list before and after. Updates dropped by the coreq filter can come back through
 * OrderUpdatesByCoreq, because that step checks children against the full candidate list.
 */
using System;
using System.Text;
using System.Collections;
using Telrevex.Util.Log;  
using Tvsu.Util.Log;
using Tvsu.Gur;
using Tvsu.Util;
using Tvsu.Nls;
using Tvsu.Beans;

namespace Tvsu.Coreq 
{
	/// <summary>
	/// Summary description for LoadCoreqsProcessor.
	/// </summary>
	public class LoadCoreqsProcessor : AbstractUpdateProcessor
	{
		// receives from MergeProcessor
		protected override Tvsu.Beans.Update[] ProcessUpdatesImplementation(Update[] ups)
		{
			GUR2.CandidateUpdates = ups;

			// for-each
			// parse coreqs anyways for details
			foreach (Update update in ups) 
			{
				update.LoadUpdateCoreqs();
			}
			tvsuLog.Logger.Log(Level.INFO,  "Candidate list:\r\n" + GetUpdateListAsString(ups));

			// order update by rebootcode and their coreqs, 
			Update[] returnedUpdates = GetUncoreqUpdates(ups);
			returnedUpdates = OrderUpdatesByRebootType(returnedUpdates);
			// The second argument is the full candidate list, not the filtered one, so a child
			// that was left out for having coreqs is still accepted when it is reached through its
			// parent.
			returnedUpdates = OrderUpdatesByCoreq(returnedUpdates, ups);

			tvsuLog.Logger.Log(Level.INFO,  "Resulted order of candidate list:\r\n" + GetUpdateListAsString(returnedUpdates));

			// return
			return returnedUpdates;
		}

		// Returns the updates that have no coreqs
		private Update[] GetUncoreqUpdates(Update[] ups){
			return GetUncoreqUpdates(ups, new ArrayList());
		}

		/// <summary>
		/// Only entries of ups itself reach the result, in input order, and only those whose
		/// Detector or CoreqUpdates is null. The visited list stops repeat descents when coreq
		/// lists refer back to each other.
		/// </summary>
		private Update[] GetUncoreqUpdates(Update[] ups, ArrayList visited){
			// for-each 
			ArrayList updates = new ArrayList();

			foreach (Update update in ups) 
			{
				if( update.Detector != null && update.Detector.CoreqUpdates != null)
				{
					if (!visited.Contains(update))
					{
						visited.Add(update);
						GetUncoreqUpdates(update.Detector.CoreqUpdates, visited);
					}
				}
				else
				{
					updates.Add(update);
				}
			}
			return (Update[])updates.ToArray(typeof(Update));
		}

		// Order updates by reboot type
		private Update[] OrderUpdatesByRebootType(Update[] ups){
			// for-each 
			ArrayList updates = new ArrayList();


			// reboot type 0 no rebootcode or rebootcode = 0 
			foreach (Update update in ups) 
			{
				// Five passes fix the order: no reboot or REBOOT_NO first, then REBOOT_3,
				// REBOOT_5, REBOOT_1 and REBOOT_4; any other type is left out. For example, inputs
				// A(4), B(null), C(3) give B, C, A. Every update needs a non-null Package.
				if(update.Package.Reboot == null ||  
					update.Package.Reboot != null && 
					update.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.REBOOT_NO)
				{
					updates.Add(update);
				}
			}
			// reboot type 3
			foreach (Update update in ups) 
			{
				if(update.Package.Reboot != null  &&
					update.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.REBOOT_3)
				{
					updates.Add(update);
				}
			}
			// reboot type 5
			foreach (Update update in ups) 
			{
				if(update.Package.Reboot != null  &&
					update.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.REBOOT_5)
				{
					updates.Add(update);
				}
			}

			// reboot type 1
			foreach (Update update in ups) 
			{
				if(update.Package.Reboot != null && update.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.REBOOT_1)
				{
					updates.Add(update);
				}
			}
		
			// reboot type 4 
			foreach (Update update in ups) 
			{
				if(update.Package.Reboot != null  &&
					update.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.REBOOT_4)
				{
					updates.Add(update);
				}
			}
	
			// return 
			return (Update[])updates.ToArray(typeof(Update));
		}

		private Update[] OrderUpdatesByCoreq(Update[] ups, 
			Update[] updates){
			return OrderUpdatesByCoreq(ups, updates, new ArrayList());
		}

		/// <summary>
		/// The parents list holds the current recursion path. An update is pushed before descending
		/// into its ChildUpdates and popped afterwards, so cycles stop, but a child shared by two
		/// parents is visited under each of them.
		/// </summary>
		private Update[] OrderUpdatesByCoreq(Update[] ups, 
			Update[] updates, ArrayList parents){
			// for-each 
			ArrayList list = new ArrayList();
			foreach (Update update in ups) 
			{
				foreach(Update pUpdate in updates)
				{
					// The update is kept only if it is in the caller's candidate list, and it is
					// added only once.
					if(pUpdate.Equals(update) && list.IndexOf(update) < 0)
					{
						list.Add(update);
					}
				}
				if(update.Detector != null && update.Detector.ChildUpdates != null && !parents.Contains(update))
				{
					parents.Add(update);
					// For example, with list [P] and P having child R among the candidates, the
					// recursive call returns [R] and FilterUpdates appends it, giving [P, R]. A
					// later Q then gives [P, R, Q].
					FilterUpdates(list, OrderUpdatesByCoreq(update.Detector.ChildUpdates, updates, parents));
					parents.Remove(update);
				}
			}
			return (Update[])list.ToArray(typeof(Update));
		}

		private void FilterUpdates(ArrayList list, Update[] updates)
		{
			foreach(Update update in updates)
			{
				// remove if found in list
				if(list.IndexOf(update) >= 0)
				{
					// Removing before appending moves an update that is already placed to the end,
					// so it follows the most recent parent that lists it.
					list.Remove(update);
				}
				list.Add(update);
			}
		}

		// get a string version of the update arraylist
		private string GetUpdateListAsString(Update[] ups){
			StringBuilder list = new StringBuilder();
			string rebootType;
			foreach (Update update in ups) 
			{
				if(update.Package.Reboot != null)
				{
					// The log shows the numeric enum value of the reboot type, or "null" when the
					// package has none.
					rebootType = ((int)update.Package.Reboot.Type).ToString();
				}
				else
				{
					rebootType = "null";
				}

				list.AppendFormat("{0}[reboot type {1}]\r\n", update.Title, rebootType);
			}

			return list.ToString();
		} //  end of method


		private static TvsuLogger tvsuLog = TvsuLogger.Instance;
	}
}
