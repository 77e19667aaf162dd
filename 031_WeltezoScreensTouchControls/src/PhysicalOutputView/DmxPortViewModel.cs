/*
 * Presents one DMX output port: its label, ACN universe, Titan line and preview-selection flag.
 * Setting Info registers the port with the PhysicalOutputController under the info's key, hooks
 * its Updated event and fills the label and universe; replacing or clearing Info undoes both for
 * the old key. The Titan line comes separately from ExpertDmxNode, which the owning device view
 * model assigns. Refreshes from Updated are queued onto the dispatcher of the creating thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Console.Dmx;
using Weltezo.Titan.Controllers.Console.Info;

namespace Weltezo.Screens.Touch.Controls.PhysicalOutputView
{
    internal class DmxPortViewModel : ViewModelBase
    {
        public DmxPortViewModel()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;
        }

        private Dispatcher Dispatcher { get; set; }

        private string label;
        private int? acnUniverse;
        private string acnMode;
        private int? titanLine;
        private PhysicalOutputStateInfo info;

        public string Label
        {
            get
            {
                return this.label;
            }

            set
            {
                if (this.label != value)
                {
                    this.label = value;
                    this.OnPropertyChanged("Label");
                }
            }
        }

        public int? AcnUniverse
        {
            get
            {
                return this.acnUniverse;
            }

            set
            {
                if (this.acnUniverse != value)
                {
                    this.acnUniverse = value;
                    this.OnPropertyChanged("AcnUniverse");
                }
            }
        }

        public string AcnMode
        {
            get
            {
                return this.acnMode;
            }

            set
            {
                if (this.acnMode != value)
                {
                    this.acnMode = value;
                    this.OnPropertyChanged("AcnMode");
                }
            }
        }

        public int? TitanLine
        {
            get
            {
                return this.titanLine;
            }

            set
            {
                if (this.titanLine != value)
                {
                    this.titanLine = value;
                    this.OnPropertyChanged("TitanLine");
                }
            }
        }

        public PhysicalOutputStateInfo Info
        {
            get
            {
                return this.info;
            }

            set
            {
                // OutputController must already be set whenever Info changes to or from a non-null
                // value, since registration and deregistration both go through it.
                if (!ReferenceEquals(this.info, value))
                {
                    if (this.info != null)
                    {
                        this.info.Updated -= this.info_Updated;
                        // Deregistered under the old info's own key before the field is
                        // overwritten, so the controller's entry for that key is removed.
                        this.OutputController.Deregister(this, this.info.Key);
                    }

                    this.info = value;

                    if (this.info != null)
                    {
                        this.OutputController.Register(this, this.info.Key);
                        this.info.Updated += this.info_Updated;

                        this.Fill();
                    }
                }
            }
        }

        /// <summary>
        /// Rereads everything from Info and does nothing once Info is null, so a queued call that
        /// runs after Info was cleared has no effect.
        /// </summary>
        private void Fill()
        {
            if (this.Info != null)
            {
                // The word "Port" is removed and the rest trimmed, so a label "Port 3" shows as
                // "3"; a null label shows as empty.
                this.Label = this.Info.Info.Label == null
                    ? string.Empty
                    : this.Info.Info.Label.Replace("Port", string.Empty).Trim();

                // Universe 0 is shown as no universe, that is null.
                this.AcnUniverse = this.Info.Info.AcnUniverse == 0 ? default(int?) : this.Info.Info.AcnUniverse;
            }
        }

        private void info_Updated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(this.Fill));
        }

        /// <summary>
        /// Clearing Info deregisters from the controller and unhooks Updated before the base
        /// disposes.
        /// </summary>
        protected override void OnDispose()
        {
            this.Info = null;
            base.OnDispose();
        }

        public PhysicalOutputController OutputController { get; set; }

        #region IsPreviewSelected

        bool isPreviewSelected;

        IEnumerable<DmxNodeInformation> expertDmx;

        public IEnumerable<DmxNodeInformation> ExpertDmxNode
        {
            get
            {
                return this.expertDmx;
            }

            set
            {
                // Compared by reference, so the same nodes in a newly built sequence still
                // recompute TitanLine.
                if (this.expertDmx != value)
                {
                    this.expertDmx = value;

                    var querable = (this.expertDmx ?? Enumerable.Empty<DmxNodeInformation>()).Where(item => item.IsConnected());

                    if (querable.Any())
                    {
                        this.TitanLine = querable.First().DmxLine + 1;
                    }
                    else
                    {
                        this.TitanLine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Set by the output view model's selection handling to highlight ports during a preview
        /// selection.
        /// </summary>
        public bool IsPreviewSelected
        {
            get
            {
                return this.isPreviewSelected;
            }

            set
            {
                if (this.isPreviewSelected != value)
                {
                    this.isPreviewSelected = value;
                    this.OnPropertyChanged("IsPreviewSelected");
                }
            }
        }

        #endregion IsPreviewSelected
    }
}
