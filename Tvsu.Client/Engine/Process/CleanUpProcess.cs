using System;
using System.Collections;
using Tvsu.Beans;
using Tvsu.Sdk.Event;

namespace Tvsu.Engine.Process
{
    /// <summary> 
    ///Class CleanUpProcess
    ///This class extends AbstractProcess
    /// </summary>
    public class CleanUpProcess : AbstractProcess
    {
        /// <summary> 
        /// PROCESS_NAME constant        
        /// </summary>
        private const string PROCESS_NAME = "CleanUpProcess";
        /// <summary> 
        /// GROUPPROCESSNAME constant        
        /// </summary>
        private string GROUPPROCESSNAME = "HelpCenterGroup";

        /// <summary> 
        /// CleanUpProcess
        /// This method is the class constructor 
        /// </summary>
        public CleanUpProcess()
        {
        }

        /// <summary> 
        /// progress property
        /// This method returns a event representing the progress of the process
        /// </summary>
        public override IEvent progress
        {
            get
            {
                CommonProcessEvent ev = new CommonProcessEvent();
                ev.ProcessName = processName;
                ev.GroupProcessName = GROUPPROCESSNAME;
                return ev;
            }
        }

        /// <summary> 
        /// processName property
        /// This property returns the name of the process that is running
        /// @return the value of the string constant PROCESS_NAME
        /// </summary>
        public override string processName
        {
            get
            {
                return PROCESS_NAME;
            }

        }
        /// <summary> 
        /// GroupProcessName property
        /// This property returns the value of the GROUPPROCESSNAME constant
        /// @return the value of the string constant GROUPPROCESSNAME
        /// </summary>
        public override string GroupProcessName
        {
            get
            {
                return GROUPPROCESSNAME;
            }
        }

        /// <summary> 
        /// PreProcess, hook method
        /// This method contains the actions that has to be performed before the execution of the process
        /// </summary>
        public override void PreProcess()
        {
        }

        /// <summary> 
        /// PostProcess, hook method
        /// This method contains the actions that has to be performed after the execution of the process
        /// </summary>
        public override void PostProcess()
        {
            // All the work of this process happens here; Start and PreProcess do nothing. A
            // failure in the filtering leaves UpdateResponse null.
            session.UpdateResponse = RemoveLowVersionUpdates(session.UpdateRequest);

        }

        /// <summary> 
        ///	Process, hook method
        ///	This method represents the body of the process 
        /// </summary>
        public override void Start()
        {
        }

        /// <summary> 
        /// Cancel, hook method
        /// This method cancels the current process by sending an abort message to the
        /// thread that executes tasks and processes
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Keeps one Update per package name, compared without regard to case. Example: two entries
        /// for package A, both version 1.0, repository types 1 then 2, neither deferred nor
        /// declined: the type 2 entry is kept.
        /// </summary>
        private IList RemoveLowVersionUpdates(IList update)
        {
            try
            {
                Hashtable tmpHashtable = new Hashtable();

                int n = update.Count;
                for (int i = 0; i < n; i++)
                {
                    Update updateBean = (Update)update[i];
                    // Null entries are dropped; a null Package or Name throws and makes the whole
                    // result null.
                    if (null != updateBean)
                    {
                        string key = updateBean.Package.Name.ToLower();

                        if (tmpHashtable.ContainsKey(key))
                        {
                            Update tmpUpdateBean = (Update)tmpHashtable[key];
                            Console.WriteLine(tmpUpdateBean.Package.Version);
                            if (String.Compare(tmpUpdateBean.Package.Version, updateBean.Package.Version, true,
                                System.Globalization.CultureInfo.InvariantCulture) == 0)
                            {
                                // Same version: a deferred or declined later entry always wins;
                                // otherwise the later one wins only on a higher RepositoryType
                                // while the kept one is neither deferred nor declined.
                                if ((updateBean.RepositoryType > tmpUpdateBean.RepositoryType && tmpUpdateBean.Status != UpdateStatus.DEFERRED
                                    && tmpUpdateBean.Status != UpdateStatus.DECLINED) || (updateBean.Status == UpdateStatus.DEFERRED
                                    || updateBean.Status == UpdateStatus.DECLINED))
                                {
                                    tmpHashtable[key] = updateBean;
                                }
                            }
                            else if (!Gur.LevelVersionParser.parseVersion(updateBean.Package.Version + "^", tmpUpdateBean.Package.Version))
                            {
                                tmpHashtable[key] = updateBean;
                            }
                        }
                        else
                        {
                            tmpHashtable.Add(key, updateBean);
                        }
                    }
                }

                // Hashtable gives no defined order, so the result need not follow the input order.
                Object[] bean = new Object[tmpHashtable.Count];
                tmpHashtable.Values.CopyTo(bean, 0);
                return bean;

            }
            catch (Exception e)
            {
                // Any exception, including a null list, is written to the console and turns into a
                // null result rather than propagating.
                Console.WriteLine(e.ToString());
                return null;
            }
        }
    }
}
