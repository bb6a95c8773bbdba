/*
 * Builds the ordered list of processes for a search for applicable updates, from the local
 * repositories configured in EnvironmentManager. Each repository gets an index step, downloads
 * from itself and from SUPPORTCENTER, descriptor loading, and a shared session storage step.
 * Filtering, cleanup, a second download pass and recognition then follow once for all
 * repositories. IsContinued stops the run after recognition, or once it has seen
 * HelpCenterIndexRepositoryProcess as many times as there are repositories. Folder-name callbacks
 * from the steps are relayed to spDelegate.
 */
using System;
using System.Collections;
using Tvsu.Environment;
using Telrevex.Helpcenter.LocalRepository;
using Tvsu.Engine.Process;
using Tvsu.Beans;
using Tvsu.Util.Log;

namespace Tvsu.Engine.Task
{
    public class ApplicableUpdatesTask : Task
    {
        private const string NAME = "ApplicableUpdatesTask";

        /// <summary>
        /// One instance, sized by the repository count, is appended after each repository's steps,
        /// so every repository feeds the same storage step.
        /// </summary>
        private SessionStorageProcess psProc;

        private int nRepositories;
        private int nErrorRepositories;

        public ApplicableUpdatesTask()
        {

            ProcessList = new ArrayList();
        }

        public override string Name
        {
            get
            {
                return NAME;
            }
        }

        public override void PreTask()
        {
            EnvironmentManager em = EnvironmentManager.Instance;
            String[] listRepositories = em.AryStrLocalRepositories;

            // With no repositories configured, nothing is added: the list stays empty and
            // nRepositories stays 0.
            if (listRepositories != null)
            {
                int numRepositories = em.AryStrLocalRepositories.Length;
                nRepositories = numRepositories;

                psProc = new SessionStorageProcess(numRepositories);


                for (int i = 0; i < numRepositories; i++)
                {
                    // Help-center steps get a 1-based position and the total; the second of three
                    // repositories, for example, gets 2 and 3.
                    ProcessList.Add(new FactoryHelpCenter().GetHelpCenter(i + 1,
                             numRepositories, listRepositories[i],
                             new searchingFolderDelegate(OnUpdateSearchingFolder)));

                    ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(listRepositories[i]));

                    // With repositories A and SUPPORTCENTER, A adds five steps (including an extra
                    // SUPPORTCENTER downloader) and SUPPORTCENTER adds four.
                    if (listRepositories[i] != "SUPPORTCENTER")
                    {
                        ProcessList.Add(new FactoryFileDownloader().GetFileDownloader("SUPPORTCENTER"));
                    }
                    ProcessList.Add(new DescriptorLoaderProcess(new searchingFolderDelegate(OnUpdateSearchingFolder)));
                    ProcessList.Add(psProc);
                }

                em.LastCheckForUpdatesDateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                ProcessList.Add(new PackageDescriminatorProcess());
                ProcessList.Add(new CleanUpProcess());


                for (int i = 0; i < numRepositories; i++)
                {
                    ProcessList.Add(new FactoryFileDownloader().GetFileDownloader(listRepositories[i]));
                    if (listRepositories[i] != "SUPPORTCENTER")
                    {
                        ProcessList.Add(new FactoryFileDownloader().GetFileDownloader("SUPPORTCENTER"));
                    }
                }
                ProcessList.Add(new PackageRecognizerProcess());
            }
           
        }

        public override void PostTask()
        {
        }

        /// <summary>
        /// With 2 repositories, the second time a HelpCenterIndexRepositoryProcess is passed in,
        /// the count reaches 2 and false is returned. With 0 repositories, 0 == 0 makes the very
        /// first call return false.
        /// </summary>
        protected override bool IsContinued(Tvsu.Engine.Process.IProcess iprocess)
        {
            if (iprocess is HelpCenterIndexRepositoryProcess)
                nErrorRepositories++;

            if (nErrorRepositories == nRepositories || iprocess is PackageRecognizerProcess)
                return false;
            return true;
        }

        private void OnUpdateSearchingFolder(string folderName)
        {
            if (spDelegate != null)
            {
                spDelegate(folderName);
            }
        }
    }
}
