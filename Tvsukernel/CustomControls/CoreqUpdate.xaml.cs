/*
 * Shows one update's details in a small panel. The constructor that takes an Update stores it,
 * fills the title, version, download size, disk space and status text blocks from it, and then
 * runs the NLS setup step, which only logs. Each label comes from a ResourceManager format string
 * with the value passed in, and sizes go through ResourceManager.GetByteSize first. The
 * parameterless constructor skips the fill step and leaves the update unset.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using Tvsu.Nls;
using Tvsu.Beans;
using System.Windows.Automation;
using System.ComponentModel;
using Tvsukernel.Logic;
using Tvsukernel.FlowScreens;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for CoreqUpdate.xaml
    /// </summary>
    public partial class CoreqUpdate : UserControl
    {
        /// <summary>
        /// Set only by the Update constructor; both UseDetails and DiskSize read through it.
        /// </summary>
        Update update;
        /// <summary>
        /// Gives the package's disk space figure as a raw number, separate from the formatted text
        /// shown in tb_diskspace.
        /// </summary>
        public long DiskSize { get { return update.Package.DiskSpaceNeeded.Space; } }
       
        Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;

        /// <summary>
        /// Constructor for Designer.
        /// </summary>
        public CoreqUpdate()
        {
            logger.Fine("Creating CoreqUpdate");
            InitializeComponent();
            AdjustComponent();
        }
      
        /// <summary>
        /// Constructor for Prerequisite CoreqUpdate
        /// </summary>
        /// <param name="up"></param>
        public CoreqUpdate(Update up)
        {
            logger.Fine("Creating CoreqUpdate, Update received");
            // Must run before UseDetails, because it creates the named text blocks that UseDetails
            // writes to.
            InitializeComponent();
            this.update = up;
            UseDetails();
            AdjustComponent();
        }

        private void AdjustComponent()
        {
            logger.Finer("Adjusting UpdatePanel");
            SetNLSTexts();
        }

        // Set texts from NLS.
        private void SetNLSTexts()
        {
            logger.Finer("Loading CoreqUpdate NLS Strings");
        }

        private void UseDetails()
        {
            logger.Finer("Populating CoreqUpdate with Update details.");

            this.tb_title.Text = this.update.Title;
            // The tooltip repeats the title so the full text is available on hover.
            this.tb_title.ToolTip = this.update.Title;
            this.tb_version.Text = ResourceManager.GetString("VERSION_TEXT", this.update.Package.Version);
            this.tb_downloadSize.Text = ResourceManager.GetString("DOWNLOAD_SIZE_TEXT", ResourceManager.GetByteSize(this.update.DownloadSize));
            this.tb_diskspace.Text = ResourceManager.GetString("SIZE_TEXT", ResourceManager.GetByteSize(this.update.DiskSpaceNeeded));
            this.tb_status.Text = ResourceManager.GetString("STATUS_TEXT", GetStatus(this.update.Status));
        }

        /// <summary>
        /// Maps a status to display text. DEFERRED and HIDDEN get their own translated strings, and
        /// every other value keeps the enum name produced on the first line, so any status not
        /// listed below shows its raw name.
        /// </summary>
        private string GetStatus(Tvsu.Beans.UpdateStatus status)
        {
            string statusText = Telrevex.Util.EnumName.Of(status);
            switch (status)
            {
                case UpdateStatus.DEFERRED:
                    statusText = ResourceManager.GetString("DEFERRED_TEXT");
                    break;
                case UpdateStatus.HIDDEN:
                    statusText = ResourceManager.GetString("HIDDEN_TEXT");
                    break;
                default:
                    break;
            }

            return statusText;
        }
    }
}
