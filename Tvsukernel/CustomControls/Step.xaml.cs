/*
 * A row in a progress list made of a text line and a status image. Every setter marshals its
 * change onto the UI thread with Dispatcher.Invoke, so worker threads can update it. Bold wraps
 * whatever text is present at the moment it is set, so Text should be assigned first; a later Text
 * assignment replaces the inlines with plain text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for Step.xaml
    /// </summary>
    public partial class Step : UserControl
    {
        private TvsuLogger logger = TvsuLogger.Instance;

        public enum StepImage
        {
            /// <summary>
            /// EMPTY has no image of its own; setting it just clears the current image.
            /// </summary>
            EMPTY, PROCESSING, DONE, FAILED, CANCELING, CLOSING
        }

        public Step()
        {
            InitializeComponent();
        }

        private bool bold = false;
        public bool Bold
        {
            get { return bold; }
            set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // Captures the current text before the inlines are cleared, then rebuilds them
                    // as a single bold or plain run.
                    string t = tb_step.Text;
                    tb_step.Inlines.Clear();
                    bold = value;
                    if (bold)
                        tb_step.Inlines.Add(new Bold(new Run(t)));
                    else
                        tb_step.Inlines.Add(new Run(t));
                }));
            }
        }

        public string Text
        {
            get { return tb_step.Text; }
            set
            {
                Dispatcher.Invoke(new Action(() => { tb_step.Text = value; }));
            }
        }

        public StepImage Image
        {
            set
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    // The image is cleared first, so EMPTY and any value not listed below leave
                    // the step without an image.
                    img_step.Source = null;
                    logger.Info("Setting " + value.ToString() + " status.");
                    switch (value)
                    {
                        case StepImage.PROCESSING:
                            img_step.Source = ResourceManager.ProcessingStatus;
                            break;
                        case StepImage.DONE:
                            img_step.Source = ResourceManager.DoneStatus;
                            break;
                        case StepImage.FAILED:
                            img_step.Source = ResourceManager.FailedStatus;
                            break;
                        case StepImage.CLOSING:
                            img_step.Source = ResourceManager.ClosingStatus;
                            break;
                        case StepImage.CANCELING:
                            img_step.Source = ResourceManager.CancelingStatus;
                            break;
                        default: break;
                    }
                }));
            }
        }
    }
}
