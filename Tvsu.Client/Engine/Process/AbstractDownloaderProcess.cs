using System.Collections;
using Tvsu.Beans;
using Tvsu.Util.Log;
using System.Xml.Serialization;
using Tvsu.Environment;
using Tvsu.Engine.Task;
using Telrevex.Util.Log;
using System.Diagnostics;
using Tvsu.Gur;

namespace Tvsu.Engine.Process
{
	/// <summary> 
	///Class AbstractDownloaderProcess
	///This class was created to encapsulate common methods among the different processes that download data
	/// </summary>	
    public abstract class AbstractDownloaderProcess : AbstractProcess
    {
        protected const string GROUP_PROCESS_NAME = "DownloaderGroup";
        /// <summary> 
        /// logger
        /// </summary>         
        protected static TvsuLogger logger = TvsuLogger.Instance;

        /// <summary> 
        /// em
        /// </summary>		
        protected static EnvironmentManager em = EnvironmentManager.Instance;

        /// <summary> 
        /// GroupProcessName
        /// This property returns the name of the group that this process belongs
        /// @return the value of the constant GROUP_PROCESS_NAME(DownloaderGroup)
        /// </summary>	
        public override string GroupProcessName
        {
            get
            {
                return GROUP_PROCESS_NAME;
            }
        }


        /// <summary> 
        /// GetUpdatesList  method
        /// This method gets a list of the updates or a list of the external files depending of the status of a session
        /// to download those updates successfully. 
        /// @return a list of the updates or a list of the external files, empty when there is no request         	
        /// </summary>
        protected IList GetUpdatesList()
        {
            ArrayList list = new ArrayList(25);
            if (session.UpdateRequest != null)
            {
                ArrayList updates = new ArrayList(session.UpdateRequest);
                if (session.DeferredUpdates != null)
                {
                    updates.AddRange(session.DeferredUpdates);
                }
                logger.Logger.Log(Level.INFO, "The current session state is-> " + session.SessionState);
                switch (session.SessionState)
                {
                    case Session.State.APPLICABILITY:
                        foreach (Update update in updates)
                        {
                            list.AddRange(update.GetExternalFiles());
                        }
                        break;

                    case Session.State.CANDIDATE:
                        foreach (Update update in updates)
                        {
                            list.AddRange(update.GetXmlDescriptorFile());
                        }
                        break;

                    case Session.State.DOWNLOADING:
                    case Session.State.INSTALLATION:
                        foreach (Update update in updates)
                        {
                            list.AddRange(update.GetInstallerFiles());
                        }
                        break;

                    case Session.State.VIEW_LICENSE:
                        foreach (Update update in updates)
                        {
                            list.AddRange(update.GetLicenseFiles());
                        }
                        break;

                    case Session.State.VIEW_README:
                        foreach (Update update in updates)
                        {
                            list.AddRange(update.GetReadmeFiles());
                        }
                        break;

                    default:
                        logger.Logger.Log(Level.SEVERE, "Not a valid status was received");
                        break;
                }
            }
            list.TrimToSize();
            return list;
        }
    }
}
