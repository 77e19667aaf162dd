/*
 * Holds one timeline track row: its playback trigger-group models, its other trigger models, and
 * the legend and icon shown for the row. SyncPlaybacks refreshes the playback models from handles
 * and records each one in a lookup shared by the caller. In full view it links the first playback,
 * so that playback's legend and icon changes flow back into this row. Disposal disposes the models
 * in both collections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
  public class TimelineTrackRowViewModel : ViewModelBase
  {
    public IconController IconController { get; set; }

    /// <summary>
    /// TrackId is taken from the track info on each sync. PlaybackId belongs to the linked first
    /// playback, or is 0 when no playback is linked.
    /// </summary>
    public int TrackId;
    public int PlaybackId;

    private ObservableCollection<TimelinePlaybackTriggerGroupViewModel> playbacks = new ObservableCollection<TimelinePlaybackTriggerGroupViewModel>();
    public ObservableCollection<TimelinePlaybackTriggerGroupViewModel> Playbacks
    {
      get => this.playbacks;
      set
      {
        if( this.playbacks != value )
        {
          this.playbacks = value;

          this.OnPropertyChanged( nameof( this.Playbacks ) );
        }
      }
    }

    private ObservableCollection<TimelineTriggerGroupViewModel> triggers = new ObservableCollection<TimelineTriggerGroupViewModel>();
    public ObservableCollection<TimelineTriggerGroupViewModel> Triggers
    {
      get => this.triggers;
      set
      {
        if( this.triggers != value )
        {
          this.triggers = value;

          this.OnPropertyChanged( nameof( this.Triggers ) );
        }
      }
    }

    private string playbackLegend = string.Empty;
    public string PlaybackLegend
    {
      get => this.playbackLegend;
      set
      {
        if( this.playbackLegend != value )
        {
          this.playbackLegend = value;
          this.OnPropertyChanged( nameof( this.PlaybackLegend ) );
        }
      }
    }

    private ImageSource playbackIconSource;
    public ImageSource PlaybackIconSource
    {
      get => this.playbackIconSource;
      set
      {
        if( this.playbackIconSource != value )
        {
          this.playbackIconSource = value;
          this.OnPropertyChanged( nameof( this.PlaybackIconSource ) );
        }
      }
    }

    public TimelineWheelViews WheelView;

    private bool lastRow = false;
    public bool LastRow
    {
      get => this.lastRow;
      set
      {
        if( this.lastRow != value )
        {
          this.lastRow = value;
          this.OnPropertyChanged( nameof( this.LastRow ) );
        }
      }
    }

    public TimelineStateInfo TimelineInfo
    {
      get;
      set;
    }

    /// <summary>
    /// Fills modelLookup by trigger-group TitanId, so every row synced with the same dictionary
    /// adds its models to it.
    /// </summary>
    public void SyncPlaybacks( TimelineTrackStateInfo trackInfo, IEnumerable<TimelineTriggerGroupHandle> playbacks, ref Dictionary<int, TimelineTriggerGroupViewModel> modelLookup )
    {
      this.TrackId = trackInfo.TitanId;

      if( playbacks != null && playbacks.Any() )
      {
        this.Playbacks.SyncModels( playbacks, ( info, model ) =>
        {
          model.TimelineInfo = this.TimelineInfo;

          // RowModel is cleared on each model passed to the callback, so a playback linked earlier
          // stops pushing its legend and icon here. Only the model linked below is wired up again.
          model.RowModel = null;
          model.IconController = this.IconController;
          model.WheelView = this.WheelView;
          model.Fill( info, trackInfo.TitanId, trackInfo.ViewMode );
        } );

        foreach (var model in this.Playbacks )
        {
          // A duplicate TitanId overwrites the earlier entry, so the last model with that id wins.
          modelLookup[model.TriggerGroupInfo.TitanId] = model;
        }

        // If in two track view, only the first block is used so sync this directly
        if( trackInfo.ViewMode == TimelineTrackViewMode.Full && this.Playbacks.Any() )
        {
          var firstPb = this.Playbacks.First();

          // RowModel is linked before the values are copied, so later Legend or IconSource changes
          // on this playback reach the row through its setters.
          firstPb.RowModel = this;
          this.PlaybackLegend = firstPb.Legend;
          this.PlaybackIconSource = firstPb.IconSource;
          this.PlaybackId = firstPb.PlaybackHandle.TitanId;
        }
        else
        {
          // In other view modes the row shows no legend or icon, and PlaybackId is 0.
          this.PlaybackLegend = string.Empty;
          this.PlaybackIconSource = null;
          this.PlaybackId = 0;
        }
      }
      else
      {
        // With no playbacks, the models are disposed and removed, while the legend, icon and
        // PlaybackId keep their previous values.
        this.Playbacks.DisposeAndClear();
      }
    }


    /// <summary>
    /// Disposes every playback and trigger model and empties both collections before the base
    /// cleanup.
    /// </summary>
    protected override void OnDispose()
    {
      this.Playbacks.DisposeAndClear();
      this.Triggers.DisposeAndClear();

      base.OnDispose();
    }
  }
}
