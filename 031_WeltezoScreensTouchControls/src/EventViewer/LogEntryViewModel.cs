/*
 * Wraps one event log entry for display. Assigning Info copies the entry's timestamp, severity,
 * summary and detail into notifying properties and mirrors its SensitiveDetails, sorted by key,
 * into DataItems. IsSelected is set from outside and drives the highlight.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Weltezo.Acw.Titan;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls.EventViewer
{
	public class LogEntryViewModel : ViewModelBase
	{
		private EventLogEntryStateInfo info;
		private DateTime timeStamp;
		private AcwTraceEventType severity;
		private string summary;
		private string detail;
        /// <summary>
        /// Created up front so SyncModels always has a collection to fill, even before any setter
        /// runs.
        /// </summary>
        private ObservableCollection<LogDetailViewModel> dataItems = new ObservableCollection<LogDetailViewModel>();
		private bool isSelected;

		/// <summary>
		/// Values are re-copied only when a different info reference is assigned; assigning the
		/// same instance again after its content changed does not refresh them.
		/// </summary>
		public EventLogEntryStateInfo Info
		{
			get { return this.info; }
			set
			{
				if (this.info != value)
				{
					this.info = value;
					OnInfoUpdated();
				}
			}
		}

		void OnInfoUpdated()
		{
			// A null info or log entry leaves the previously copied values in place.
			if (Info != null && Info.LogEntry != null)
			{
				this.TimeStamp = Info.LogEntry.TimeStamp;
				this.Severity = Info.LogEntry.Severity;
				this.Summary = Info.LogEntry.Summary;
				this.Detail = Info.LogEntry.Detail;
                // Each key/value pair becomes one LogDetailViewModel, with the key as Title; keys
                // "b" then "a" appear as "a", "b".
                DataItems.SyncModels(Info.LogEntry.SensitiveDetails.OrderBy(k => k.Key), (info, model) => {
                    model.Title = info.Key;
                    model.Value = info.Value;
                });
            }
		}

		public DateTime TimeStamp
		{
			get { return timeStamp; }
			set
			{
				if (timeStamp != value)
				{
					timeStamp = value;
					OnPropertyChanged("TimeStamp");
				}
			}
		}

		public AcwTraceEventType Severity
		{
			get { return severity; }
			set
			{
				if (severity != value)
				{
					severity = value;
					OnPropertyChanged("Severity");
				}
			}
		}

		public string Summary
		{
			get { return summary; }
			set
			{
				if (summary != value)
				{
					summary = value;
					OnPropertyChanged("Summary");
				}
			}
		}

		public string Detail
		{
			get { return detail; }
			set
			{
				if (detail != value)
				{
					detail = value;
					OnPropertyChanged("Detail");
				}
			}
		}

        public ObservableCollection<LogDetailViewModel> DataItems
        {
            get { return dataItems; }
            set
            {
                if (this.dataItems != value)
                {
                    this.dataItems = value;
                    OnPropertyChanged("DataItems");
                }
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
