/*
 * Exposes a track's state for binding. OnInfoUpdated reads the base Info as a TrackStateInfo and
 * copies its id, name, page, macro ids, notes and parked flag into properties that notify on
 * change; with no data it only sets TrackId to -1. trackInfo_Updated queues that refresh onto the
 * dispatcher captured at construction. Disposal disposes the track info before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
    public class TrackViewModel : Weltezo.Screens.Touch.ViewModels.HandleViewModel
    {
        #region Member variables

        /// <summary>
        /// Set only by the parameterless constructor, to the dispatcher of the thread that
        /// constructs the object.
        /// </summary>
        private Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// -1 marks "no track data"; OnInfoUpdated returns to it whenever the info is missing.
        /// </summary>
        private int trackId = -1;
        private string trackName = String.Empty;
        private string trackNumber;
        private int page;
        private List<string> notes;
        /// <summary>
        /// Starts as an empty list, while notes starts null.
        /// </summary>
        private List<int> macroIds = new List<int>();
        private bool parked;

        #endregion
        #region Constructors

        public TrackViewModel()
            : base()
        {
            this.Dispatcher = Dispatcher.CurrentDispatcher;

        }

        /// <summary>
        /// Sets only the handle; with this constructor the Dispatcher stays unset.
        /// </summary>
        public TrackViewModel(TrackHandle trackHandle)
        {
            this.Handle = trackHandle;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Casts the base Info. A null Info yields null, and an Info of any other type throws
        /// InvalidCastException.
        /// </summary>
        public TrackStateInfo TrackInfo
        {
            get { return (TrackStateInfo)this.Info; }
        }

        #endregion
        #region Method overrides

        /// <summary>
        /// Runs OnInfoUpdated on the captured dispatcher's thread instead of the thread that raised
        /// the event, so property notifications come from that thread.
        /// </summary>
        void trackInfo_Updated(object sender, EventArgs e)
        {
             Dispatcher.BeginInvoke(new Weltezo.Menus.VoidHandler(OnInfoUpdated));
        }

        /// <summary>
        /// Base handling runs first. When either level of info is missing, only TrackId is reset to
        /// -1, and the name, page, macros, notes and parked flag keep their last values.
        /// </summary>
        protected override void OnInfoUpdated()
        {
            base.OnInfoUpdated();
            
            if (this.TrackInfo != null && this.TrackInfo.TrackInfo != null)
            {
                this.TrackId = this.TrackInfo.TrackInfo.TrackId;
                this.TrackName = this.TrackInfo.TrackInfo.TrackName;
                this.Page = this.TrackInfo.TrackInfo.Page;
                this.MacroIds = this.TrackInfo.TrackInfo.MacroIds;
                this.TrackNotes = this.TrackInfo.TrackInfo.Notes;
                this.Parked = this.TrackInfo.TrackInfo.Parked;
            }
            else
            {
                this.TrackId = -1;
            }
        }

        /// <summary>
        /// Disposes the track info before the base disposal; a null TrackInfo is skipped.
        /// </summary>
        protected override void OnDispose()
        {
            if (this.TrackInfo != null)
            {
                this.TrackInfo.Dispose();
            }

            base.OnDispose();
        }

        /// <summary>
        /// TrackInfo is dereferenced without a null check, so it must be set whenever this runs.
        /// Its Page is cleared before the base removes its handlers.
        /// </summary>
        protected override void RemoveInfoEventHandlers()
        {
            this.TrackInfo.Page = null;

            base.RemoveInfoEventHandlers();
        }

        #endregion
        #region Properties

        public int TrackId
        {
            get 
            {
                return trackId; 
            }
            set
            {
                if(trackId != value)
                {
                    trackId = value; OnPropertyChanged("TrackId");
                }
            }
        }

        public string TrackNumber
        {
            get
            {
                return trackNumber;
            }
            set
            {
                if (trackNumber != value)
                {
                    trackNumber = value;
                    OnPropertyChanged("TrackNumber");
                }
            }
        }

        public string TrackName
        {
            get
            {
                return trackName;
            }
            set
            {
                if(trackName != value)
                {
                    trackName = value; OnPropertyChanged("TrackName");
                }
            }
        }

        public int Page
        {
            get 
            {
                return page; 
            }
            set
            {
                if (page!= value)
                {
                    page = value;
                    OnPropertyChanged("Page");
                }
            }
        }

        /// <summary>
        /// Compares list references, so assigning the same instance after changing its contents
        /// raises no notification, while a new list always does, even with equal contents.
        /// </summary>
        public List<string> TrackNotes
        {
            get
            {
                return notes;
            }
            set
            {
                if (notes != value)
                {
                    notes = value;

                    OnPropertyChanged("TrackNotes");
                }
            }
        }

        /// <summary>
        /// Uses the same reference comparison as TrackNotes; the track info's list is assigned
        /// directly, not copied here.
        /// </summary>
        public List<int> MacroIds
        {
            get
            {
                return macroIds;
            }
            set
            {
                if (macroIds != value)
                {
                    macroIds = value;

                    OnPropertyChanged("MacroIds");
                }
            }
        }

        public bool Parked
        {
            get
            {
                return parked;
            }
            set
            {
                if(parked != value)
                {
                    parked = value;

                    OnPropertyChanged("Parked");
                }
            }
        }
        #endregion
    }
}
