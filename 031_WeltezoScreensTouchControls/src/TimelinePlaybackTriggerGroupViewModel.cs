/*
 * Turns one playback trigger group on a timeline into the pixel positions, level, halo, legend and
 * icon that a touch view draws for it. SyncProperties reads the group's triggers and its playback
 * handle, and turns trigger times in minutes into pixels with
 * TimelineViewModel.MinuteToPixelScale. It writes backing fields directly and records whether any
 * value differed. Two event subscriptions keep the model current: PlaybackInformationUpdated on
 * the playback handle runs SyncProperties again, and Updated on the icon info refreshes
 * IconSource, with both handlers run on the dispatcher thread. When RowModel is set, changes to
 * the legend and icon are also passed to that track row.
 */
using System;
using System.Linq;
using System.Windows.Media;
using Weltezo.Acw.Titan;
using Weltezo.Acw.Titan.Timeline;
using Weltezo.General.WpfControlLibrary;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Titan.Controllers.Info;

namespace Weltezo.Screens.Touch.Controls
{
  public class TimelinePlaybackTriggerGroupViewModel : TimelineTriggerGroupViewModel
  {
    public IconController IconController { get; set; }

    private string legend = string.Empty;
    /// <summary>
    /// Setting a different value raises the change and also passes it to RowModel when one is
    /// linked. SyncProperties skips this setter and writes the field itself.
    /// </summary>
    public string Legend
    {
      get => this.legend;
      set
      {
        if( this.legend != value )
        {
          this.legend = value;
          this.OnPropertyChanged( nameof( this.Legend ) );

          if( this.RowModel != null )
          {
            this.RowModel.PlaybackLegend = value;
          }
        }
      }
    }

    /// <summary>
    /// Track row that mirrors this group's legend and icon. It stays null unless a row links this
    /// group as the playback whose legend and icon it shows.
    /// </summary>
    public TimelineTrackRowViewModel RowModel;

    private int iconId;
    /// <summary>
    /// Changing the id moves the Updated subscription from the old icon info to the new one. An id
    /// of zero or less, or a missing IconController, clears iconInfo. A lookup result that is not a
    /// WpfIconStateInfo also leaves it null. The setter does not refresh IconSource; SyncProperties
    /// does that right after setting the id.
    /// </summary>
    public int IconId
    {
      get => this.iconId;
      set
      {
        if( this.iconId != value )
        {
          if( this.iconInfo != null )
          {
            // Unhooking first means an icon info that has been replaced no longer drives this
            // model.
            this.iconInfo.Updated -= this.IconInfo_Updated;
          }

          this.iconId = value;

          if( this.iconId > 0 && this.IconController != null )
          {
            this.iconInfo = this.IconController.GetIconInfo(this.iconId) as WpfIconStateInfo;

            if( this.iconInfo != null )
            {
              this.iconInfo.Updated += this.IconInfo_Updated;
              return;
            }
          }
          else
          {
            this.iconInfo = null;
          }
        }
      }
    }

    private WpfIconStateInfo iconInfo;
    /// <summary>
    /// Icon updates may arrive off the UI thread. The refresh runs inline when the call is already
    /// on the dispatcher thread; otherwise it is queued asynchronously.
    /// </summary>
    private void IconInfo_Updated( object sender, EventArgs e )
    {
      if( this.Dispatcher.CheckAccess() )
      {
        this.OnIconInfoUpdated();
      }
      else
      {
        this.Dispatcher.BeginInvoke( new Action( this.OnIconInfoUpdated ) );
      }
    }

    /// <summary>
    /// Goes through the IconSource setter, so bindings and the linked row are notified. Missing
    /// icon data clears the image.
    /// </summary>
    private void OnIconInfoUpdated()
    {
      if( this.iconInfo != null && this.iconInfo.IconData != null )
      {
        this.IconSource = this.iconInfo.IconData.ImageSource;
      }
      else
      {
        this.IconSource = null;
      }
    }

    private ImageSource iconSource;
    public ImageSource IconSource
    {
      get => this.iconSource;
      set
      {
        if( this.iconSource != value )
        {
          this.iconSource = value;
          this.OnPropertyChanged( nameof( this.IconSource ) );
          if( this.RowModel != null )
          {
            this.RowModel.PlaybackIconSource = value;
          }
        }
      }
    }

    /// <summary>
    /// Group length in minutes (EndTime minus Time), set by SyncProperties. Unlike the position
    /// values, it is not converted to pixels.
    /// </summary>
    public double Duration;

    private double endPos;
    public double EndPos
    {
      get => this.endPos;
      set
      {
        if( this.endPos != value )
        {
          this.endPos = value;
          this.OnPropertyChanged( nameof( this.EndPos ) );
        }
      }
    }

    private double delayInPos;
    public double DelayInPos
    {
      get => this.delayInPos;
      set
      {
        if( this.delayInPos != value )
        {
          this.delayInPos = value;
          this.OnPropertyChanged( nameof( this.DelayInPos ) );
        }
      }
    }

    private double fadeInPos;
    public double FadeInPos
    {
      get => this.fadeInPos;
      set
      {
        if( this.fadeInPos != value )
        {
          this.fadeInPos = value;
          this.OnPropertyChanged( nameof( this.FadeInPos ) );
        }
      }
    }

    private double fadeOutPos;
    public double FadeOutPos
    {
      get => this.fadeOutPos;
      set
      {
        if( this.fadeOutPos != value )
        {
          this.fadeOutPos = value;
          this.OnPropertyChanged( nameof( this.FadeOutPos ) );
        }
      }
    }

    private double level;
    public double Level
    {
      get => this.level;
      set
      {
        if( this.level != value )
        {
          this.level = value;
          this.OnPropertyChanged( nameof( this.Level ) );
        }
      }
    }

    private Color halo = Colors.Transparent;
    public Color Halo
    {
      get => this.halo;
      set
      {
        if( this.halo != value )
        {
          this.halo = value;
          this.OnPropertyChanged( nameof( this.Halo ) );
        }
      }
    }

    /// <summary>
    /// Pixel positions of the group's SetPlaybackLevel triggers. UpdateSubPositions keeps them in
    /// step and ApplyDragOffset shifts them.
    /// </summary>
    protected System.Collections.ObjectModel.ObservableCollection<double> subPositions = new System.Collections.ObjectModel.ObservableCollection<double>();
    public System.Collections.ObjectModel.ObservableCollection<double> SubPositions => this.subPositions;

    private bool preloadEnabled;
    public bool PreloadEnabled
    {
      get => this.preloadEnabled;
      set
      {
        if( this.preloadEnabled != value )
        {
          this.preloadEnabled = value;
          this.OnPropertyChanged( nameof( this.PreloadEnabled ) );
        }
      }
    }

    private double preloadFade;
    public double PreloadFade
    {
      get => this.preloadFade;
      set
      {
        if( this.preloadFade != value )
        {
          this.preloadFade = value;
          this.OnPropertyChanged( nameof( this.PreloadFade ) );
        }
      }
    }

    private double preloadDelayOut;
    public double PreloadDelayOut
    {
      get => this.preloadDelayOut;
      set
      {
        if( this.preloadDelayOut != value )
        {
          this.preloadDelayOut = value;
          this.OnPropertyChanged( nameof( this.PreloadDelayOut ) );
        }
      }
    }

    /// <summary>
    /// Null when the referenced handle is not a PlaybackHandle. The getter reads TriggerGroupInfo
    /// directly, so callers check that for null first.
    /// </summary>
    public PlaybackHandle PlaybackHandle => this.TriggerGroupInfo.ReferencedHandle as PlaybackHandle;


    public override TimelineTriggerGroupStateInfo TriggerGroupInfo
    {
      get => base.TriggerGroupInfo;
      // The old handle's info is unsubscribed before the base setter swaps the group, and the new
      // one is subscribed after. This way only the current playback can trigger a resync.
      protected set
      {
        if( this.TriggerGroupInfo != null && this.PlaybackHandle != null && this.PlaybackHandle.Info != null )
        {
          this.PlaybackHandle.Info.PlaybackInformationUpdated -= this.PlaybackInfo_PlaybackInformationUpdated;
        }

        base.TriggerGroupInfo = value;

        if( this.TriggerGroupInfo != null && this.PlaybackHandle != null && this.PlaybackHandle.Info != null )
        {
          this.PlaybackHandle.Info.PlaybackInformationUpdated += this.PlaybackInfo_PlaybackInformationUpdated;
        }
      }
    }

    /// <summary>
    /// Playback info events may come from another thread, so the resync is marshalled onto the
    /// dispatcher thread the same way as icon updates.
    /// </summary>
    private void PlaybackInfo_PlaybackInformationUpdated( object sender, EventArgs e )
    {
      if( this.Dispatcher.CheckAccess() )
      {
        this.OnPlaybackInfoUpdated();
      }
      else
      {
        this.Dispatcher.BeginInvoke( new Action( this.OnPlaybackInfoUpdated ) );
      }
    }

    private void OnPlaybackInfoUpdated()
    {
      this.SyncProperties( false );
    }

    /// <summary>
    /// Calls the base with property changes blocked, then recomputes each playback value into its
    /// backing field without raising that value's own change event. changedFlag records whether any
    /// value differed. A single Position change is raised only when something differed and
    /// blockPropertyChanges is false. With no TriggerGroupInfo, only the base result is returned.
    /// </summary>
    protected override bool SyncProperties( bool blockPropertyChanges )
    {
      const bool changed = true;
      bool changedFlag = base.SyncProperties( true );

      if( this.TriggerGroupInfo != null )
      {
        if( this.PlaybackHandle != null )
        {
          string pbLegend = this.PlaybackHandle.GetDescription( true );
          // The old value is compared before the field is overwritten, so the flag reflects a real
          // change.
          changedFlag |= this.Legend != pbLegend;
          this.legend = pbLegend;

          if( this.RowModel != null )
            this.RowModel.PlaybackLegend = pbLegend;

          int pbIconId = this.PlaybackHandle.IconId;

          // The IconId setter subscribes to the new icon info, and the image is then read from it
          // straight into the field.
          if( pbIconId != this.IconId )
          {
            changedFlag |= changed;
            this.IconId = pbIconId;

            if( this.iconInfo != null && this.iconInfo.IconData != null )
            {
              this.iconSource = this.iconInfo.IconData.ImageSource;
            }
            else
            {
              this.iconSource = null;
            }
          }

          // The icon is pushed to a linked row on every sync, even when the icon id did not
          // change.
          if( this.RowModel != null )
            this.RowModel.PlaybackIconSource = this.iconSource;
        }

        Color newHalo = this.TriggerGroupInfo.GetStartTrigger().Halo.ToWpfColour();
        changedFlag |= this.Halo != newHalo;
        this.halo = newHalo;

        this.Duration = ( this.TriggerGroupInfo.EndTime.TotalMinutes - this.TriggerGroupInfo.Time.TotalMinutes );

        double newEndPos = ( this.TriggerGroupInfo.GetTriggerWithCommand( AcwEngineQueueCommands.FinishPlayback, false ).Time.TotalMinutes * TimelineViewModel.MinuteToPixelScale );
        changedFlag |= this.EndPos != newEndPos;
        this.endPos = newEndPos;

        // The start action's level is mapped inversely: a level of 1 gives 0, 0 gives 40, and 0.25
        // gives 30. The cast throws InvalidCastException if the start trigger's action is another
        // type.
        double newLevel = ( 1 - ( ( FirePlaybackActionInfo )this.TriggerGroupInfo.GetStartTrigger().Action ).Level ) * 40;
        changedFlag |= this.Level != newLevel;
        this.level = newLevel;

        var startTrigger = this.TriggerGroupInfo.GetStartTrigger();
        // Start time plus the action's calculated delay, in pixels. For example, a start at 3
        // minutes with a 0.5-minute delay sits at 3.5 minutes times the scale.
        double newDelayInPos = ( ( startTrigger.Time + ( ( FirePlaybackActionInfo )startTrigger.Action ).CalculatedDelayTime ).TotalMinutes ) * TimelineViewModel.MinuteToPixelScale;
        changedFlag |= this.DelayInPos != newDelayInPos;
        this.delayInPos = newDelayInPos;

        var fadeInTrigger = this.TriggerGroupInfo.GetTriggerWithCommand( AcwEngineQueueCommands.FireCues, true );
        double newFadeInPos = ( this.TriggerGroupInfo.GetTriggerWithCommand( AcwEngineQueueCommands.FireCues, true ).Time.TotalMinutes ) * TimelineViewModel.MinuteToPixelScale;
        changedFlag |= this.FadeInPos != newFadeInPos;
        this.fadeInPos = newFadeInPos;

        // The fade-out marker sits at the group's end trigger.
        double newFadeOutPos = ( this.TriggerGroupInfo.GetEndTrigger().Time.TotalMinutes ) * TimelineViewModel.MinuteToPixelScale;
        changedFlag |= this.FadeOutPos != newFadeOutPos;
        this.fadeOutPos = newFadeOutPos;

        // Preload settings come from the timeline-wide TimelineInfo, not from this group.
        changedFlag |= this.PreloadEnabled != this.TimelineInfo.Preload;
        this.preloadEnabled = this.TimelineInfo.Preload;

        // Preload markers sit left of Position. With Position 500, a 2-minute delay-out and 10
        // pixels per minute, PreloadDelayOut is 480, and a 1-minute fade then puts PreloadFade at
        // 470. PreloadFade reads the value just written, so these two steps must stay in this
        // order.
        double newPreloadDelayOut = this.Position - ( this.TimelineInfo.PreloadDelayOut.TotalMinutes * TimelineViewModel.MinuteToPixelScale );
        changedFlag |= this.PreloadDelayOut != newPreloadDelayOut;
        this.preloadDelayOut = newPreloadDelayOut;

        double newPreloadFade = this.PreloadDelayOut - ( this.TimelineInfo.PreloadFade.TotalMinutes * TimelineViewModel.MinuteToPixelScale );
        changedFlag |= this.PreloadFade != newPreloadFade;
        this.preloadFade = newPreloadFade;

        // Update sub positions
        changedFlag |= this.UpdateSubPositions();

        if( changedFlag && !blockPropertyChanges )
        {
          this.OnPropertyChanged( nameof( this.Position ) );
        }
      }

      return changedFlag;
    }

    /// <summary>
    /// Shifts every derived position by DragOffset in its backing field and raises no property
    /// events for them. Each SubPositions write raises a collection Replace. The method then hands
    /// on to the base implementation.
    /// </summary>
    public override void ApplyDragOffset()
    {
      this.delayInPos += this.DragOffset;
      this.fadeInPos += this.DragOffset;
      this.fadeOutPos += this.DragOffset;
      this.endPos += this.DragOffset;
      this.preloadFade += this.DragOffset;
      this.preloadDelayOut += this.DragOffset;

      for( int index = 0; index < this.SubPositions.Count; index++ )
      {
        this.SubPositions[index] += this.DragOffset;
      }
      base.ApplyDragOffset();
    }

    /// <summary>
    /// Updates the collection in place rather than rebuilding it, so bound views see only the items
    /// that changed. SetPlaybackLevel triggers at the group's own start time are left out. Returns true if
    /// anything was added, replaced or removed.
    /// </summary>
    private bool UpdateSubPositions()
    {
      bool changeFlag = false;

      // Positions follow the order of Triggers. With no group or no trigger list the sequence is
      // empty, so every existing item is removed.
      var subTriggers = this.TriggerGroupInfo != null && this.TriggerGroupInfo.Triggers != null
        ? this.TriggerGroupInfo.Triggers.Where( t => t.Action.Command == AcwEngineQueueCommands.SetPlaybackLevel && t.Time != this.TriggerGroupInfo.Time ).Select( t => t.Time.TotalMinutes * TimelineViewModel.MinuteToPixelScale )
        : Enumerable.Empty<double>();


      int index = 0;
      foreach( var newSubPosition in subTriggers )
      {
        if( index >= this.SubPositions.Count )
        {
          this.SubPositions.Add( newSubPosition );
          changeFlag = true;
        }
        else if( this.SubPositions[index] != newSubPosition )
        {
          this.SubPositions[index] = newSubPosition;
          changeFlag = true;
        }

        index++;
      }

      // Removing at the same index over and over trims the tail. For example, with 3 old items and
      // 1 new one, index 0 is replaced and then index 1 is removed twice.
      while( index < this.SubPositions.Count )
      {
        this.SubPositions.RemoveAt( index );
        changeFlag = true;
      }

      return changeFlag;
    }
  }
}
