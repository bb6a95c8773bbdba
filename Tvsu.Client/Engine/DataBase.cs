using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Tvsu.Beans;
using Tvsu.Egather;
using Tvsu.Engine.DataBaseExceptions;
using Tvsu.Engine.Process;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Tvsu.Gur;
using Telrevex.XmlPackageProcessor;
using Evritra.CertificateValidation;
using Telrevex.Util.Log;

namespace Tvsu.Engine
{
	/// <summary>
	/// This class is the System Update's data base.It contains the updates and the states that they have.
	/// </summary>
	public class DataBase
	{
        private TvsuLogger tvsuLogger = TvsuLogger.Instance;

		/// <summary>A collection to store all the Update beans that aren't stored in the file</summary> 
		private IDictionary updateValues;
		/// <summary>A collection to be used with the backup file.</summary>
		private IDictionary updateValuesTemp;
		/// <summary>Use to implement the singleton pattern.</summary>
		private static DataBase instance;

		/// <summary>
		/// Represents the default path of the file where the update data base is stored.
		/// </summary>
		private string dbDirectory = EnvironmentManager.GetAppDataFolder() + @"sessionSE\";
		/// <summary>
		/// Represents the database file name.
		/// </summary>
		private const string dbFile = "updates.ser";
		/// <summary>
		/// Represents the temp database file name.
		/// </summary>
		private const string dbFileTemp = "updates_temp.ser";
		/// <summary>
		/// Schema Version 1.0
		/// </summary>
		private const string SCHEMA229 = "PCDSchema2_29.xsd";
		/// <summary>
		/// Schema Version 1.1
		/// </summary>
		private const string SCHEMA230 = "PCDSchema2_30.xsd";
		/// <summary>
		/// Schema Version 1.1X (with monitors support)
		/// </summary>
		private const string SCHEMA230X = "PCDSchema2_30X.xsd";
		/// <summary>
		/// Schema Version 1.2
		/// </summary>
		private const string SCHEMA231 = "PCDSchema2_31.xsd";

		/// <summary>
		/// Instance for accessing the database2. Singleton implementation.
		/// </summary>
		public static DataBase Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new DataBase();
					instance.InitializeDataBase();
				}
				return instance;
			}
		}

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		private DataBase()
		{
		}

		/// <summary>
		/// Reset the DataBase file
		/// </summary>
		/// <param name="file">The file name</param>
		private void RecoverDataBase(string file)
		{
			try
			{
				File.Delete(file);
				//This will create a new Database when the object is initialized
			}
			catch (Exception e)
			{
				tvsuLogger.Severe("Unable to delete the file", e);
			}
		}

		/// <summary>
		/// Read the datAabase from a file
		/// </summary>
		/// <param name="file">The File</param>
		private void LoadSerializedDataBase(FileStream file)
		{
			try
			{
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Binder = new Telrevex.Util.DeserializationBinder();
				object[] arrayDataBase = (object[]) formatter.Deserialize(file);

				updateValues = (Hashtable) arrayDataBase[0];
				updateValuesTemp = (Hashtable) arrayDataBase[1];
				file.Close();

				// Load all above update into cache memory
				LoadUpdateData();
			}
			catch (Exception e)
			{
				tvsuLogger.Severe("An error ocurred while loading the data base", e);
				if (file != null)
				{
					file.Close();
				}

				//We had some problem, so we try to recover the database
				RecoverDataBase(file.Name);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates a new Data Base, if there is not any file defined.
		/// </summary>
		private void InitializeDataBase()
		{
			tvsuLogger.Info("Initializing the DataBase from file: " + dbFile);
			try
			{
				updateValues = new Hashtable();
				updateValuesTemp = new Hashtable();

				if (!Directory.Exists(dbDirectory))
				{
					Directory.CreateDirectory(dbDirectory);
				}
				FileStream dbStream = new FileStream(dbDirectory+dbFile, FileMode.OpenOrCreate);
				if (dbStream.Length > 0)
				{
					LoadSerializedDataBase(dbStream);
				}
				else
				{
					dbStream.Close();
					return;
				}
				CleanDatabase();

				//Updates that are pending to process its installer
				IList pendingUpdates = GetUpdateWithStatus(UpdateStatus.INSTALL_PENDING);
				if (pendingUpdates.Count > 0)
				{
					GUR2 gur = new GUR2();

					// Provide one instance of egather for using
					EgatherParser egather = EgatherManager.Egather;

					foreach (Update update in pendingUpdates)
					{
						string current = System.Environment.CurrentDirectory;

						System.Environment.CurrentDirectory = update.LocalPath;
						gur.SetXmlDescriptor(update);
						gur.EGatherParser = egather;

						if (gur.EvaluateDetectInstall())
						{
							ChangeStatus(update, UpdateStatus.INSTALL_SUCCESSFUL);
						}
						else
						{
							ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
						}

						System.Environment.CurrentDirectory = current;
					}
				}
				//The updates that are deferral 
				ChangeDeferredStatus();
			}
			catch (Exception e)
			{
				tvsuLogger.Severe("The database could not be initialized.", e);
				throw e;
			}
		}

		/// <summary>
		/// Save the database to a file.
		/// </summary>
		private void SaveDatabase()
		{
			if (!EnvironmentManager.BLogoffShutdownProcess)
			{
				string fileName = dbDirectory + dbFileTemp;
				FileStream outFile = null;
				try
				{
					Hashtable[] dataBase = {(Hashtable) updateValues, (Hashtable) updateValuesTemp};
					outFile = new FileStream(fileName, FileMode.Create);
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(outFile, dataBase);
					outFile.Close();
					outFile = null;
					File.Delete(dbDirectory + dbFile);
					File.Move(dbDirectory + dbFileTemp, dbDirectory + dbFile);
				}
				catch (Exception e)
				{
					tvsuLogger.Severe("Error saving the database", e);
				}
				finally
				{
					if (outFile != null)
					{
						outFile.Close();
					}
				}
			}
		}

		/// <summary>
		/// This method Clean the database's memory and delete any temporal information
		/// </summary>
		public void ShutDownDataBase()
		{
			tvsuLogger.Logger.Log(Level.DEBUG, "Shutting down the DataBase, saving any data into file: " + dbFile);
			try
			{
				CleanDatabase();
				DeleteUpdateXmlInformation();
				SaveDatabase();
			}
			catch (Exception e)
			{
				tvsuLogger.Severe("Error shutting down the database", e);
			}
			finally
			{
				instance = null;
			}
		}

		/// <summary>
		/// Add an update into the database.
		/// </summary>
		/// <param name="updateInfo">
		/// The bean indicating the update that we want to add to the database.
		/// </param>
		public void Add(Update updateInfo)
		{
			if (updateInfo == null)
			{
				throw new ArgumentNullException("The update information cannot be null");
			}

			if (updateInfo.Status == UpdateStatus.DOWNLOAD_PENDING)
			{
				if (!updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
				{
					updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
				}
			}
			else
			{
				throw new DataBaseExceptions.UpdateStatusNotSupportedException("The status '" + Telrevex.Util.EnumName.Of(updateInfo.Status) + "' is not supported");
			}

			SaveDatabase();
		}

		/// <summary>
		/// Delete the update identified with the attribute id.
		/// </summary>
		/// <param name="updateInfo">
		/// The bean indicating the update that we want to delete.
		/// </param>
		public void Delete(Update updateInfo)
		{
			if (updateInfo == null)
			{
				return;
			}
			if (updateInfo.Status == UpdateStatus.PICK_LIST || updateInfo.Status == UpdateStatus.DOWNLOAD_PENDING)
			{
				updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
			}
			else
			{
				updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
			}

			SaveDatabase();
		}

		/// <summary>
		/// Delete all from temporary update database
		/// </summary>
		public void CleanDatabase()
		{
			updateValuesTemp.Clear();
		}

		/// <summary>
		/// Change the status of an update.
		/// </summary>
		/// <param name="updateInfo">The update we want to change its state.</param>
		/// <param name="status">The new status of the update indicated in the first parameter.</param>
		/// <remarks>
		/// If the update with this id isn't present into the database, we don't do anything. 
		/// </remarks>
		/// <exception cref="ArgumentNullException">
		/// If the update information is null.
		/// </exception>
		public void ChangeStatus(Update updateInfo, Tvsu.Beans.UpdateStatus status)
		{
			if (updateInfo == null)
			{
				throw new ArgumentNullException("The update information cannot be null");
			}

			if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				UpdateStatus updateStatus = ((Update) updateValuesTemp[updateInfo.Id+updateInfo.Package.Version]).Status;

				if (status == UpdateStatus.PICK_LIST || status == UpdateStatus.DOWNLOAD_PENDING)
				{
					if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
					{
						ManageDeclined(updateInfo);
					}
					else
					{
						((Update) updateValuesTemp[updateInfo.Id+updateInfo.Package.Version]).Status = status;
						updateInfo.Status = status;
					}
				}
				else
				{
					((Update) updateValuesTemp[updateInfo.Id+updateInfo.Package.Version]).Status = status;
					updateInfo.Status = status;
					if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
					{
						updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
					}
					updateValues.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
					updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
				}
				SaveDatabase();
			}
			else
			{
				if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
				{
					if (status == UpdateStatus.PICK_LIST || status == UpdateStatus.DOWNLOAD_PENDING)
					{
						((Update) updateValues[updateInfo.Id+updateInfo.Package.Version]).Status = status;
						updateInfo.Status = status;

						if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
						{
							updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
						}

						updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
						updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
					}
					else
					{
						if (status == UpdateStatus.DEFERRED)
						{
							((Update) updateValues[updateInfo.Id+updateInfo.Package.Version]).DeferredDate = DateTime.Now.Ticks;
						}

						((Update) updateValues[updateInfo.Id+updateInfo.Package.Version]).Status = status;
						updateInfo.Status = status;
					}
					SaveDatabase();
				}
			}
		}

		/// <summary>
		/// Removes the stored update when it was declined.
		/// </summary>
		/// <param name="updateInfo">The update to check.</param>
		private void ManageDeclined(Update updateInfo)
		{
			try
			{
				if (((Update) updateValues[updateInfo.Id + updateInfo.Package.Version]).Status == UpdateStatus.DECLINED)
				{
					updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The method changes the state to EXPIRED to those defferred to which a certain time has passed.
		/// </summary>
		public void ChangeDeferredStatus()
		{
			foreach (Update update in GetUpdateWithStatus(Tvsu.Beans.UpdateStatus.DEFERRED))
			{
				DateTime dateOld = new DateTime(update.DeferredDate);
				if (DateTime.Compare(dateOld.AddDays(Double.Parse(EnvironmentManager.Instance.Valid_TimeSpan)), DateTime.Now) < 0)
				{
					ChangeStatus(update, Tvsu.Beans.UpdateStatus.EXPIRED);
				}
			}
		}

        /// <summary>
        /// This method deletes any updates in the EXPIRED or NOT_SUPPORTED statuses.
        /// </summary>
        public void DeleteExpiredAndNotSupportedUpdates()
        {
			try
			{
				IList expiredSet = GetUpdateWithStatus(UpdateStatus.EXPIRED);
				IList notSupportedSet = GetUpdateWithStatus(UpdateStatus.NOT_SUPPORTED);

				ArrayList interSet = new ArrayList(expiredSet);
				interSet.AddRange(notSupportedSet);

				foreach (Update u in interSet)
				{
					Delete(u);
				}
			}
			catch (Exception e)
			{
				tvsuLogger.Severe("Cannot delete expired and not supported updates", e);
			}
        }

		/// <summary>
		/// Change the installation date of the update.
		/// </summary>
		/// <param name="updateInfo">The update we want to change its install date.</param>
		public void ChangeInstallDate(Update updateInfo)
		{
			if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				tvsuLogger.Info(" Change install date to: " + updateInfo.InstallDate.ToString());

				((Update) updateValues[updateInfo.Id+updateInfo.Package.Version]).InstallDate = updateInfo.InstallDate;
				SaveDatabase();
			}
		}

		/// <summary>
		/// Get an update with its id.
		/// </summary>
		/// <param name="updateInfo">The update information</param>
		/// <returns> The updateInfo indicating the requested update,if it is found,otherwise null.</returns>
		public Update GetUpdate(Update updateInfo)
		{
			if (updateInfo == null)
			{
				throw new ArgumentNullException("The update information cannot be null");
			}

			Update update = null;
			if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				update = (updateValues[updateInfo.Id + updateInfo.Package.Version]) as Update;
			}
			else if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
			{
				update = (updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]) as Update;
			}
			if (update == null)
			{
				throw new UpdateNotFoundException("The update " + updateInfo + "' was not found in the database");
			}
			return update.CloneUpdate();
		}

		/// <summary>
		/// Get the updates given a status.
		/// </summary>
		/// <param name="status">The status of the update</param>
		/// <returns>List</returns>
		public IList GetUpdateWithStatus(Tvsu.Beans.UpdateStatus status)
		{
			IList filteredUpdateSet = new ArrayList();
			IDictionary filterCollection = new Hashtable();
			if (status == Tvsu.Beans.UpdateStatus.PICK_LIST || status == UpdateStatus.DOWNLOAD_PENDING)
			{
				filterCollection = updateValuesTemp;
			}
			else
			{
				filterCollection = updateValues;
			}

			foreach (DictionaryEntry entry in filterCollection)
			{
				Update update = (Update) entry.Value;
				if (update.Status == status)
				{
					filteredUpdateSet.Add(update.CloneUpdate());
				}
			}

			return filteredUpdateSet;
		}

		/// <summary>
		/// Load updata information
		/// </summary>
		public void LoadUpdateData()
		{
			if (updateValues == null)
			{
				tvsuLogger.Info("There is no data to load");
				return;
			}

			IList updateToRemove = new ArrayList();

			foreach (DictionaryEntry entry in updateValues)
			{
				Update update = (Update) entry.Value;
				if (update != null)
				{
					try
					{
						string fileLocation = update.LocalPath + update.FileName;
						if (fileLocation == null || fileLocation.Trim().Length < 2 || !File.Exists(fileLocation))
						{
							updateToRemove.Add(entry);
							continue;
						}

						tvsuLogger.Severe("Loading the Update: " + fileLocation);

						XMLFileValidator fileValidator = new XMLFileValidator();

						#region Process XML file

						using (PackageProcessor xmlProcessor = new PackageProcessor())
						{
							xmlProcessor.File = fileLocation;

							if(EnvironmentManager.Instance.PackageSignature)
							{
								TrustStatus status = fileValidator.GetTrustStatus(fileLocation);

								if(status != TrustStatus.TRUST)
								{
									tvsuLogger.Logger.Log(Level.DEBUG, string.Format("Fail to validate {0}. Cannot process package because the xml file digital signature is invalid", fileLocation));
									Directory.Delete(update.LocalPath, true);
									updateToRemove.Add(entry);
									continue;
								}
							}

							FileStream sr = new FileStream(fileLocation, FileMode.Open, FileAccess.Read, FileShare.Read);
							xmlProcessor.LoadFromFile(sr);
							sr.Close();

							//Set the correct schema according to the descriptor version
							if (xmlProcessor.Package != null)
							{
								string schema;

								switch (xmlProcessor.Package.PCDDescriptorVersion.ToUpper())
								{
									case "200": schema = SCHEMA229;
										break;
									case "229": schema = SCHEMA229;
										break;
									case "230": schema = SCHEMA230;
										break;
									case "230X": schema = SCHEMA230X;
										break;
									case "231": schema = SCHEMA231;
										break;
									default: schema = "";
										break;
								}
								xmlProcessor.Schema = EnvironmentManager.InstallDirectory + schema;
							}

						    update.Package = xmlProcessor.Package;
						}

						#endregion
					}
					catch (Exception e)
					{
						tvsuLogger.Severe("Unable to load the update" + update.LocalPath + update.FileName, e);
					}
				}
			}

			foreach (DictionaryEntry entry in updateToRemove)
			{
				updateValues.Remove(entry.Key);
			}
		}

		/// <summary>
		/// Delete all the XML information associated to updates
		/// </summary>
		private void DeleteUpdateXmlInformation()
		{
			foreach (DictionaryEntry entry in updateValues)
			{
				Update update = (Update) entry.Value;
				if (update != null)
				{
					tvsuLogger.Severe("Processing the Update: " + update.Id);
					update.Package = null;
				}
			}
		}

		/// <summary>
		/// Reload the updates
		/// </summary>
		/// <param name="updArr">The update array</param>
		public void ReloadUpdates(Update[] updArr)
		{
			foreach (Update u in updArr)
			{
				if (!updateValues.Contains(u.Id + u.Package.Version))
					updateValues.Add(u.Id + u.Package.Version, u);
			}
		}

		/// <summary>
		///  To delete paused updates
		/// </summary>
		public void DeletePauseUpdates()
		{
			try
			{
				IList pauseCancelSet = GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);
				IList pauseCancelDeferredSet = GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
				ArrayList interSet = new ArrayList(pauseCancelSet);
				interSet.AddRange(pauseCancelDeferredSet);

				foreach (Update u in interSet)
				{
					if (updateValues.Contains(u.Id + u.Package.Version))
					{
						updateValues.Remove(u.Id + u.Package.Version);
					}

					if (updateValuesTemp.Contains(u.Id + u.Package.Version))
					{
						ChangeStatus(u, UpdateStatus.PICK_LIST);
					}

					SaveDatabase();
				}
			}
			catch (Exception e)
			{
				tvsuLogger.Severe("Cannot delete paused updates", e);
			}
		}

		#endregion
	}
}
