using System;
using System.Collections;
using System.Threading;

using Tvsu.Beans;
using Tvsu.Sdk;
using Tvsu.Sdk.Event;
using Tvsu.Environment;
using Tvsu.Engine.DataBaseExceptions;	
using Tvsu.Util.Log;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using Level = Telrevex.Util.Log.Level;



namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Picks the update packages that apply, taking the deferred and declined ones into account.
	/// </summary>
	public class PackageDescriminatorProcess : AbstractProcess
	{
		/// <summary>
		/// TvsuLogger utility.
		/// </summary>
		private static TvsuLogger tvsuLogger = TvsuLogger.Instance;
		private Update[] uds;
		protected Thread lunchPDP;		
		private int progressPorcent;
		private bool exception;
		private System.Exception ex;
		private string ProcessName = "PackageDescriminatorProcess";
		private string GROUPPROCESSNAME= "DownloaderGroup";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PackageDescriminatorProcess()
		{			
		}

		/// <summary>
		/// This method access to the data base using the DataBase class, then 
		/// it takes all the Updates that are candidates. The the method returns
		/// an array of updates that must be the real repository package for the system.
		/// </summary>		
		private void LaunchPackageDescriminatorProcess()
		{	
			try
			{			
				tvsuLogger.Logger.Log(Level.INFO,"Launching PackageDescriminatorProcess");
				Update[] array = new Update[session.UpdateRequest.Count];
				for(int j=0;j<session.UpdateRequest.Count;j++) 
				{  
					array[j]=session.UpdateRequest[j] as Update;
				}
				uds = ManageDeferredPackages(array);	
				progressPorcent = 100;			
			}
			catch(Exception exc)
			{
				tvsuLogger.Severe("There is an error en the process",exc);				
			}
		}
				
		/// <summary>
		/// Method to manage those packages already deferred.
		/// </summary>
		/// <param name="updates">List of Update objects.</param>
		/// <returns>List of Update objects.</returns>
		private Update[] ManageDeferredPackages(Update[] updates)
		{
			DataBase d = DataBase.Instance;
			Update[] deferred = new Update[d.GetUpdateWithStatus(UpdateStatus.DEFERRED).Count];
			int count = 0; 
			foreach(Update t in d.GetUpdateWithStatus(UpdateStatus.DEFERRED))
			{
				deferred[count] = t;
				count++;
			}
			
			ArrayList pickList = new ArrayList();
			int progrControl = (updates.Length!=0)?(100/(updates.Length+1)):100;
			progressPorcent += progrControl;
			for(int i = 0; i < updates.Length; i++)
			{
				pickList.Add(updates[i]);
			}
			
			for(int i = 0; i < deferred.Length; i++)
			{									
				if(IsUpdateSupported(deferred[i], updates))
				{					
					tvsuLogger.Logger.Log(Level.INFO,"The update "+deferred[i].Id+" is still supported");

					if(IsUpdateAtLowLevel(deferred[i], updates))
					{
						try
						{
							tvsuLogger.Logger.Log(Level.FINE,"The update "+deferred[i].Id+" is at low level, has a newer version, we will change its status to Not Supported");
							d.ChangeStatus(deferred[i] , UpdateStatus.NOT_SUPPORTED);
						}
						catch(UpdateNotFoundException unfe)
						{
							tvsuLogger.Logger.Log(Level.ERROR,"The update "+deferred[i].Id+" was not found in the database "+ unfe.Message);
							System.Console.WriteLine(unfe.StackTrace);
						}
					}
					else
					{
						tvsuLogger.Logger.Log(Level.INFO,"The update "+deferred[i]+" will be added to the pickList");
						int deferredPosition = GetPositionInList(deferred[i], pickList, true);					
						if(deferredPosition > -1)	
						{
							((Update)pickList[deferredPosition]).Status = UpdateStatus.DEFERRED;
						}
						else
						{
							deferredPosition = GetPositionInList(deferred[i], pickList, false);
							if(deferredPosition > -1)
							{
								((Update)pickList[deferredPosition]).Status = UpdateStatus.DEFERRED;
							}
							else
							{
								tvsuLogger.Logger.Log(Level.ERROR,"The update "+deferred[i].Id+" has not been added to the picklist");
							}
						}					
					}
				}
				else
				{
					try
					{
						tvsuLogger.Logger.Log(Level.FINE,"The update "+deferred[i].Id+" will change its status to Not Supported");
						d.ChangeStatus(deferred[i], UpdateStatus.NOT_SUPPORTED);
					}
					catch(UpdateNotFoundException unfe)
					{
						tvsuLogger.Logger.Log(Level.ERROR,"The update "+deferred[i].Id+" was not found in the database "+ unfe.Message);
					}
				}
				progressPorcent += progrControl;
			}			
			Update[] returnUpDates = new Update[pickList.Count];
			int c=0;
			foreach (Update ud in pickList)
			{
				returnUpDates[c] = ud;
				c++;
			}
			return returnUpDates;
		}

		/// <summary>
		/// Method to know if the selected update is still supported by the current repository or if it
		/// is no longer supported.
		/// </summary>
		/// <param name="reviewedUpdate">The update to analize.</param>
		/// <param name="updateList">Array of updates that are the current repository.</param>
		/// <returns>True if the reviewed update is still supported by the current repository.</returns>
		private bool IsUpdateSupported(Update reviewedUpdate, Update[] updateList)
		{
			bool containsId = false;
			bool issupported = false;
			for(int i = 0; i < updateList.Length; i++)
			{
				if (string.Compare(reviewedUpdate.Id, updateList[i].Id, true,System.Globalization.CultureInfo.InvariantCulture)==0)
				{
					tvsuLogger.Fine("In -> "+EnumName.Of(updateList[i].Status));
					tvsuLogger.Fine("true will be returned");
					containsId = true;
					break;
				}
			}
			if (containsId)
			{
				issupported = true;
			}
			else 
			{						
				#region DESCRIPTION 				
				
				bool isPartOfOtherRepository = false;
				string sRepLocation=reviewedUpdate.RepositoryLocation;				
				foreach(string s in EnvironmentManager.Instance.AryStrLocalRepositories)
				{
					if(sRepLocation.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("download.evritra.com") > -1 || s.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim().Equals("SUPPORTCENTER") )
					{

						if( sRepLocation.ToLower(System.Globalization.CultureInfo.InvariantCulture).IndexOf("download.evritra.com") > -1 && s.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim().Equals("SUPPORTCENTER") && !EnvironmentUtilities.FailedRepository.ContainsKey("SUPPORTCENTER"))
						{
							isPartOfOtherRepository = true;
							break;						
						}

						else
							continue;
					}
					try
					{
						string currentRepDir = System.IO.Path.GetDirectoryName(s.ToUpper(System.Globalization.CultureInfo.InvariantCulture)+"\\");
						string reviewedUpdateRepDir = System.IO.Path.GetDirectoryName(sRepLocation.ToUpper(System.Globalization.CultureInfo.InvariantCulture)+"\\");				
				
						if(currentRepDir.Equals(reviewedUpdateRepDir) && !EnvironmentUtilities.FailedRepository.ContainsKey(reviewedUpdateRepDir))
						{
							isPartOfOtherRepository = true;
							break;
						}
				
					}
					catch(Exception)
					{
					}
				}
				#endregion		

				if(!isPartOfOtherRepository)
				{
					issupported = true;
				}
			}

			if (issupported) tvsuLogger.Logger.Log(Level.ERROR,"The update "+reviewedUpdate.Id+" is still supported");
			return issupported;
		}

		/// <summary>
		/// Method to know if the selected update has a low version number to the upadtes
		/// in the repository.
		/// </summary>
		/// <param name="reviewedUpdate">The update to analize.</param>
		/// <param name="updateList">The current updates in the repository,</param>
		private bool IsUpdateAtLowLevel(Update reviewedUpdate, Update[] updateList)
		{
			bool lowLevel = false;
			for(int i = 0; i < updateList.Length; i++)
			{
				if (string.Compare(reviewedUpdate.Id, updateList[i].Id,true,System.Globalization.CultureInfo.InvariantCulture)==0 &&
					string.Compare(reviewedUpdate.Package.Name, updateList[i].Package.Name,true,System.Globalization.CultureInfo.InvariantCulture)==0 &&
					!Tvsu.Gur.LevelVersionParser.parseVersion("^"+reviewedUpdate.Package.Version ,updateList[i].Package.Version) &&
					!Tvsu.Gur.LevelVersionParser.parseVersion(reviewedUpdate.Package.Version , updateList[i].Package.Version))
				{	
					tvsuLogger.Logger.Log(Level.ERROR,"The reviewed update "+reviewedUpdate.Id+" is at a LOWER level, the status must be changed to NOT_SUPPORTED");
					lowLevel = true;
					break;
				}
			}
			return lowLevel;
		}		

		/// <summary>
		/// Methos to know the position of the deferredUpdate in the list.
		/// </summary>
		/// <param name="deferredUpdate">The update to be searched.</param>
		/// <param name="list">The list where the update is going to be searched.</param>
		/// <param name="bCompareServerpath">Flag to compare the server path.</param>
		/// <returns>THe position.</returns>
		private int GetPositionInList(Update deferredUpdate, ArrayList list, bool bCompareServerpath)
		{
			int retValue = -1;
			for(int i = 0; i < list.Count; i++)    
			{
				if(bCompareServerpath)
				{
					if (string.Compare(((Update)list[i]).Id, deferredUpdate.Id,true,System.Globalization.CultureInfo.InvariantCulture)==0 &&
					string.Compare(((Update)list[i]).ServerURL, deferredUpdate.ServerURL,true,System.Globalization.CultureInfo.InvariantCulture)==0)
					{
						retValue = i;
						break;
					}
				}
				else
				{
					if (string.Compare(((Update)list[i]).Id, deferredUpdate.Id,true,System.Globalization.CultureInfo.InvariantCulture)==0)
					{
						retValue = i;
						break;
					}
				}
			}
			return retValue;
		}
				
		/// <summary>
		/// Remove the declined packages from the list of candidates
		/// </summary>
		/// <returns></returns>
		private Update[] RemoveDeclinedPackages()
		{
			DataBase dbHandler = DataBase.Instance;
			ArrayList lista = new ArrayList(this.uds);
			IList updatesDeclined = dbHandler.GetUpdateWithStatus(UpdateStatus.DECLINED);
			for (int i = 0; i < updatesDeclined.Count; i++)
			{
				for (int j = 0; j < lista.Count; j++)
				{
					if ((updatesDeclined[i] as Update).Id.Equals((lista[j] as Update).Id))
					{
						lista.Remove(lista[j]);
						break;
					}
				}
			}			
			return (lista.ToArray(typeof(Update)) as Update[]);
		}

		/// <summary>
		/// Removes the update packages that are duplicated
		/// </summary>
		/// <param name="returnUpDates"></param>
		/// <returns></returns>
		private Update[] RemoveDuplicatePackages(Update[] returnUpDates)
		{
			ArrayList lista = new ArrayList(returnUpDates);
			bool removed = false;
			for (int i = 0; i < lista.Count; i++)
			{
				Console.WriteLine();
				for (int j = i; j < lista.Count; j++)
				{
					if (i != j)
					{
						if ((lista[i] as Update).Id.Equals((lista[j] as Update).Id))
						{
							string ddid = (lista[j] as Update).Id;
							tvsuLogger.Severe("Removing duplicate packages: " + i + " and " + j + " has the same Id: (" + ddid + "), package with number " + j + " will be romoved.");

							lista.Remove(lista[j]);
							removed = true;
						}
					}
				}
				if (removed)
				{
					string ddid = (lista[i] as Update).Id;
					tvsuLogger.Severe("Removing duplicate packages: " + i + ".-" + ddid + ", package will be romoved, all packages with same Id has been removed.");
					lista.Remove(lista[i]);
					removed = false;
				}
			}
			return (lista.ToArray(typeof(Update)) as Update[]);
		}
		
		/// <summary>
		/// Method to set in the update packages that its status must be declined.
		/// </summary>
		private Update[] ChangeStateForPackages()
		{
			DataBase dbHandler = DataBase.Instance;
			Update[] array = this.uds;
			IList list = dbHandler.GetUpdateWithStatus(UpdateStatus.DECLINED);
			bool add = false;
			for (int i = 0; i < list.Count; i++)
			{
				for (int j = 0; j < array.Length; j++)
				{
					if (string.Compare(((Update)list[i]).Id, array[j].Id,true,System.Globalization.CultureInfo.InvariantCulture)==0 &&
						string.Compare(((Update)list[i]).ServerURL, array[j].ServerURL,true,System.Globalization.CultureInfo.InvariantCulture)==0)
					{					
						array[j].Status = UpdateStatus.DECLINED;
						add = true;
						break;
					}
				}
			}
			if (!add)
			{
				for (int i = 0; i < list.Count; i++)
				{
					for (int j = 0; j < array.Length; j++)
					{
						if (string.Compare(((Update)list[i]).Id, array[j].Id,true,System.Globalization.CultureInfo.InvariantCulture)==0)
						{							
							array[j].Status = UpdateStatus.DECLINED;
							break;
						}
					}	
				}				
			}
			return array;	
		}
		
		/// <summary>
		/// Method to get the percentage of progress of this process.
		/// </summary>
		public override IEvent progress
		{
			get
			{
				CommonProcessEvent ippe = new CommonProcessEvent();				
				ippe.Progress = this.progressPorcent;
				ippe.ProcessName = this.processName;
				ippe.GroupProcessName = this.GROUPPROCESSNAME;
				return ippe;
			}
		}
		
		/// <summary>
		/// Method to get name of the this process.
		/// </summary>
		public override string processName
		{
			get
			{				
				return ProcessName;
			}
		}
		
		public override string GroupProcessName
		{
			get
			{				
				return GROUPPROCESSNAME;
			}
		}
		
		public override void PreProcess(){}

		public override void Start()
		{	
			ThreadStart thredStart = new ThreadStart(LaunchPackageDescriminatorProcess);
			lunchPDP = new Thread(thredStart);
			lunchPDP.Start();		
			while(lunchPDP.IsAlive)
			{
				Thread.Sleep(300);
			}
		}
		
		public override void PostProcess()
		{
			if (exception)
			{
				throw ex;
			}		
			Update[] arrayChanged = ChangeStateForPackages();
			foreach(Update ud in arrayChanged)
			{
				if (ud.Package.Severity.Type ==SeverityType.OFFER  && EnvironmentManager.BOfferEnabled ==false)
						continue;
						
				session.UpdateResponse.Add(ud);
			}			
			
			session.SessionState = Session.State.APPLICABILITY;
		}

		public override void Cancel()
		{
			tvsuLogger.Logger.Log(Level.INFO,"Canceling Package Descriminator Process");
			exception = true;
			ex=new UserCancelException();
		}
	}
}
