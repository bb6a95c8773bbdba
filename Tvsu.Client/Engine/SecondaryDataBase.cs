/*
 * Persists a pair of update dictionaries to a binary file in the sessionSE folder under the
 * application data folder. The first dictionary is string-keyed and the second maps each Update
 * back to a string. Saving serializes both into a temp file and then swaps that file in place of
 * the main one. Loading reads the main file back, checks that both dictionaries exist with equal
 * counts, and deletes the file if anything fails. One shared instance is handed out through
 * Instance, and callers pass their dictionaries by ref so a load can replace them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Common;
using Tvsu.Util.Log;
using Tvsu.Beans;
using Telrevex.Util;
using Tvsu.Environment;
using Telrevex.XmlPackageProcessor;
namespace Tvsu.Engine
{
    public class SecondaryDataBase
    {
        private static SecondaryDataBase instance;
        private const string dbFile = "secondaryupdates.ser";
        private const string dbFileTemp = "secondaryupdates_temp.ser";

        private const string checkUpdateFile = "checkUpdateFile.ser";
        private const string checkUpdateFileTemp = "checkUpdateFile_temp.ser";

        private TvsuLogger tvsuLogger = TvsuLogger.Instance;

        /// <summary>
        /// The trailing backslash lets file names be appended directly, as in dbDirectory + dbFile.
        /// </summary>
        private string dbDirectory = Tvsu.Environment.EnvironmentManager.GetAppDataFolder() + @"sessionSE\";

        private SecondaryDataBase()
        {
        }
        public static SecondaryDataBase Instance
        {
            get
            {
                // The instance is created on the first Instance read and reused afterwards.
                if (instance == null)
                {
                    instance = new SecondaryDataBase();
                }
                return instance;
            }
        }

        /// <summary>
        /// Both ref dictionaries are left as passed in when the file is missing or empty. Load
        /// failures are handled inside LoadSerializedDataBase, so the catch here mainly sees errors
        /// from opening the file, which it logs and rethrows.
        /// </summary>
        public void GetDataBase(ref Dictionary<string, Update> availableupdateList, ref Dictionary<Update, string> availableupdateListBackup)
        {
            try
            {
                if (File.Exists(dbDirectory + dbFile))
                {
                    FileStream file = new FileStream(dbDirectory + dbFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // An empty file would fail to deserialize, so it is only closed and treated as
                    // no data.
                    if (file.Length > 0)
                    {
                        LoadSerializedDataBase(file, ref availableupdateList, ref availableupdateListBackup);
                    }
                    else
                    {
                        file.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                tvsuLogger.Severe("The database exception.", exc);
                throw exc;
            }
        }

        private void LoadSerializedDataBase(FileStream file, ref Dictionary<string, Update> availableupdateList, ref Dictionary<Update, string> availableupdateListBackup)
        {
            try
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                // Type names in the stream are resolved through this binder during
                // deserialization.
                bFormatter.Binder = new Telrevex.Util.DeserializationBinder();
                object[] aObjects;
                // SaveDatabase writes an IDictionary[], which array covariance lets this cast read
                // as object[]: element 0 is the string-keyed list and element 1 is the reverse
                // map.
                aObjects = (object[])bFormatter.Deserialize(file);
                availableupdateList = (Dictionary<String, Update>)aObjects[0];
                availableupdateListBackup = (Dictionary<Update, String>)aObjects[1];
                file.Close();

                // Validation runs after both ref parameters are assigned, so if the check throws,
                // the caller still holds the loaded dictionaries while the file is deleted below.
                DetectUpdateData(availableupdateList, availableupdateListBackup);
            }
            catch (Exception exc)
            {
                tvsuLogger.Severe("An error ocurred while loading the data base", exc);
                if (file != null)
                    file.Close();
                // Deleting the unreadable file means the next GetDataBase finds nothing and
                // returns without data instead of failing again.
                RecoverDataBase(file.Name);
            }
        }
        /// <summary>
        /// The two dictionaries count as a consistent pair only when both are non-null and hold the
        /// same number of entries; counts of 5 and 4, for example, throw with both numbers in the
        /// message.
        /// </summary>
        public void DetectUpdateData(Dictionary<string, Update> availableupdateList, Dictionary<Update, string> availableupdateListBackup)
        {
            if (availableupdateList == null || availableupdateListBackup == null)
            {
                throw new Exception("There is no data to load");
            }
            else if (availableupdateList.Count != availableupdateListBackup.Count)
            {
                throw new Exception(String.Format("There is error data to load AvailableupdateList.Count: {0}, AvailableupdateListBackup.Count: {1}",
                    availableupdateList.Count, availableupdateListBackup.Count));
            }
        }
        private void RecoverDataBase(String file)
        {

            try
            {
                // A failed delete is only logged, so the file stays for the next attempt.
                File.Delete(file);
            }
            catch (Exception exc)
            {
                tvsuLogger.Severe("Unable to delete the file", exc);
            }
        }

        /// <summary>
        /// The directory is created on demand. Data is written to the temp file first, then the old
        /// file is deleted and the temp file renamed, so a failure while serializing leaves the
        /// previous main file intact. File.Delete does nothing when no main file exists yet, so the
        /// first save also works.
        /// </summary>
        public void SaveDatabase(Dictionary<String, Update> availableupdateList, Dictionary<Update, string> availableupdateListBackup)
        {
            FileStream file = null;
            try
            {
                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }

                IDictionary[] dictionaries = { availableupdateList, availableupdateListBackup };
                file = new FileStream(dbDirectory + dbFileTemp, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize(file, dictionaries);
                file.Close();
                // Clearing the reference means the finally block only closes a stream left open by
                // an exception.
                file = null;
                File.Delete(dbDirectory + dbFile);
                File.Move(dbDirectory + dbFileTemp, dbDirectory + dbFile);
                return;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message carries the full text
                // of the original.
                throw new Exception("Error saving the database " + ex.ToString());
            }
            finally
            {
                if (file != null)
                    file.Close();
            }
        }




    }
}
