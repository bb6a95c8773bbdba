using Tvsu.Beans;
using Tvsu.Util.Log;
using System.IO;
using Tvsu.Environment;
using System.Collections;
using System.Xml.Serialization;
using Tvsu.Engine.Task;
using System.Diagnostics;
using System;
using Tvsu.Sdk.Event;
using Telrevex.XmlPackageProcessor;
using Telrevex.UNC_Authenticator;
using Telrevex.FileDownloader;
using Evritra.CertificateValidation;

namespace Tvsu.Engine.Process
{
    /// <summary> 
    ///Class DescriptorLoaderProcess
    ///This class extends AbstractProcess
    /// </summary>	
    public class DescriptorLoaderProcess : AbstractProcess
    {
        private bool cancel = false;
        /// <summary> 
        /// updatesList Collection of the updates to download sent by the session 
        /// </summary>
        private IList updatesList;
        /// <summary> 
        /// updatesResponse Collection of the updates downloaded by this process to be sent to the next process 
        /// </summary>
        private IList updatesResponse;
        private int updateLoad = 0;
        /// <summary> 
        /// logger
        /// </summary>         
        private TvsuLogger tvsuLogger = TvsuLogger.Instance;

        /// <summary> 
        /// groupProcessName constant        
        /// </summary>
        private string groupProcessName = "DownloaderGroup";
        /// <summary> 
        /// ProcessName constant        
        /// </summary>
        private string ProcessName = "DescriptorLoaderProcess";

        private const string SCHEMA229 = "PCDSchema2_29.xsd";
        private const string SCHEMA230 = "PCDSchema2_30.xsd";
        private const string SCHEMA230X = "PCDSchema2_30X.xsd";
        private const string SCHEMA231 = "PCDSchema2_31.xsd";

        private const string HTTPS = "HTTPS://";

        private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate;

        /// <summary> 
        /// DescriptorLoaderProcess
        /// Constructor 
        /// </summary>
        public DescriptorLoaderProcess()
        {
        }

        public DescriptorLoaderProcess(Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate)
        {
            sfolderDelegate = sfDelegate;
        }

        /// <summary> 
        /// progress property, from IProcess interface
        /// This method returns an event representing the progress of the process
        /// @return a event representing the progress of the process
        /// </summary>
        public override IEvent progress
        {
            get
            {
                CommonProcessEvent ev = new CommonProcessEvent();
                ev.GroupProcessName = GroupProcessName;
                ev.ProcessName = processName;
                if (updatesList != null && updateLoad != 0)
                    ev.Progress = ((updateLoad) * 100 / updatesList.Count);
                else
                    ev.Progress = 0;
                return ev;
            }
        }

        /// <summary> 
        /// GroupProcessName
        /// This property returns the name of the group that this process belongs
        /// @return the value of groupProcessName(DownloaderGroup)
        /// </summary>
        public override string GroupProcessName
        {
            get
            {
                return this.groupProcessName;
            }
        }

        /// <summary> 
        /// processName property
        /// This property returns the name of the process that is running
        /// @return the value of ProcessName(DescriptorLoaderProcess)
        /// </summary>
        public override string processName
        {
            get
            {
                return ProcessName;
            }
        }

        /// <summary> 
        /// PreProcess, abstract method, hook method, from AbstractProcess class
        /// The PreProcess method from this class is overridden to set the updatesList for the class
        /// </summary>
        public override void PreProcess()
        {

            updatesList = session.UpdateRequest;

        }

        /// <summary> 
        /// PostProcess, hook method, from AbstractProcess
        /// The PostProcess method from this class is overridden to hand the updatesResponse to the session
        /// to be consumed in the next process, and to reset the UNC connection flags.
        /// </summary>
        public override void PostProcess()
        {
            session.UpdateResponse = updatesResponse;
            UNCAuthenticator.ConnectFromConnector = false;
            UNCAuthenticator.ConnectFromMapDrv = false;
        }

        /// <summary> 
        /// RenameFiles method
        /// This method renames the files of the list by the rule that
        /// the file names in the page xml must be the same as the file names in the windows OS.
        /// </summary>
        private void RenameFiles(Telrevex.XmlPackageProcessor.FileList list)
        {
            if (null != list)
            {
                foreach (FileElement file in list)
                {
                    if (string.Compare(file.Name, file.Name.ToLower(), false) != 0)
                    {
                        file.Name = file.Name.ToLower();
                        tvsuLogger.Info("Renaming the files: " + list.Type.ToString() + " successfully.");
                    }
                }
            }
            else
                tvsuLogger.Info("The list is not exist.");
        }

        /// <summary> 
        /// Start method
        /// Loads the downloaded XML descriptor of every candidate update into a new Update that keeps the
        /// candidate's repository data; candidates whose descriptor is missing, unreadable or (when package
        /// signatures are checked) not signed by a trusted signer are left out.
        /// </summary>
        public override void Start()
        {
            updatesResponse = new ArrayList();
            updateLoad = 0;
            if (updatesList == null)
                return;

            foreach (Update candidate in updatesList)
            {
                if (cancel)
                    throw new UserCancelException("DescriptorLoaderProcess has been cancelled");

                string localPath = candidate.LocalPath.EndsWith(@"\") ? candidate.LocalPath : candidate.LocalPath + @"\";
                string path = localPath + candidate.FileName;
                if (sfolderDelegate != null)
                    sfolderDelegate(localPath);
                try
                {
                    if (!File.Exists(path))
                    {
                        tvsuLogger.Info("The descriptor " + path + " was not downloaded, the update is skipped.");
                        continue;
                    }
                    if (EnvironmentManager.Instance.PackageSignature && new XMLFileValidator().GetTrustStatus(path) != TrustStatus.TRUST)
                    {
                        tvsuLogger.Info("The digital signature of the descriptor " + path + " is invalid, the update is skipped.");
                        Directory.Delete(localPath, true);
                        continue;
                    }
                    Update update;
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        update = new Update(path, stream);
                    }
                    if (update.Package == null)
                    {
                        tvsuLogger.Info("The descriptor " + path + " holds no package, the update is skipped.");
                        continue;
                    }
                    update.ServerURL = candidate.ServerURL;
                    update.RepositoryLocation = candidate.RepositoryLocation;
                    update.RepositoryType = candidate.RepositoryType;
                    update.XMLFileSize = candidate.XMLFileSize;
                    update.XMLSHA256 = candidate.XMLSHA256;
                    update.DisplayLicense = candidate.DisplayLicense;

                    if (candidate.ServerURL != null && candidate.ServerURL.ToUpper().StartsWith(HTTPS) && update.Package.Files != null)
                    {
                        RenameFiles(update.Package.Files.Installers);
                        RenameFiles(update.Package.Files.Readmes);
                        RenameFiles(update.Package.Files.Licenses);
                        RenameFiles(update.Package.Files.Externals);
                    }
                    updatesResponse.Add(update);
                }
                catch (Exception e)
                {
                    tvsuLogger.Info("The descriptor " + path + " could not be loaded, the update is skipped.", e);
                }
                finally
                {
                    updateLoad++;
                }
            }
        }

        /// <summary> 
        /// Cancel, hook method
        /// This method cancels the current process by sending an abort message to the
        /// thread that executes tasks and processes
        /// </summary>
        public override void Cancel()
        {
            cancel = true;
        }

        private bool CmdFileExist(string cmdLine)
        {
            char[] delimiters = { ' ', ',' };
            string[] splitparms = cmdLine.Split(delimiters);
            string exefile = string.Format("{0}.exe", splitparms[0]);
            string comfile = string.Format("{0}.com", splitparms[0]);
            string batfile = string.Format("{0}.bat", splitparms[0]);


            if (System.IO.File.Exists(splitparms[0]) || System.IO.File.Exists(exefile) || System.IO.File.Exists(comfile) ||
                System.IO.File.Exists(batfile))
            {
                return true;
            }

            if (splitparms.Length > 1)
            {
                for (int x = 1; x < splitparms.Length; x++)
                {
                    if (File.Exists(splitparms[x]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [STAThread]
        public static void Main()
        {
            Tvsu.Sdk.SuSdk sdk = Tvsu.Sdk.SuSdk.Instance;
            sdk.GetSystemProperties();
            sdk.GetApplicableUpdates(null, null);
        }
    }
}
