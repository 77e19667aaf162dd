/*
 * Shows where a chase is in its cue sequence as a step from 0 to 9. Assigning Chase stores the
 * control in the view model's Progress. Setting CurrentCueIndex then works out a direction from
 * the cue change and the play order, moves CurrentStep and raises PropertyChanged so bindings can
 * follow. Stopped clears the selection of the template's ListBox named Progress on the dispatcher
 * thread, and Dispose drops the view model reference.
 */
using Weltezo.Acw.Titan;
using Weltezo.Menus;
using Weltezo.Screens.Touch.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Weltezo.Screens.Touch.Controls
{
    public class ChaseProgressIndicator : Control, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The view model this control reports to. SetProgressOpacities reads CuesCount and
        /// PlayOrder from it, so it has to be set through Chase before CurrentCueIndex changes.
        /// </summary>
        ChaseHandleViewModel owner;
        public static DependencyProperty ChaseProperty = DependencyProperty.Register("Chase", typeof(ChaseHandleViewModel), typeof(ChaseProgressIndicator), new PropertyMetadata(null, OnChaseChanged));
        private ListBox list;

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        static ChaseProgressIndicator()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ChaseProgressIndicator),
                new FrameworkPropertyMetadata(typeof(ChaseProgressIndicator)));
        }

        public ChaseHandleViewModel Chase
        {
            get { return (ChaseHandleViewModel)GetValue(ChaseProperty); }
            set { SetValue(ChaseProperty, value); }
        }

        static void OnChaseChanged(DependencyObject chaseProgressIndicator, DependencyPropertyChangedEventArgs e)
        {
            ChaseProgressIndicator pi = chaseProgressIndicator as ChaseProgressIndicator;

            // Only a non-null ChaseHandleViewModel is taken up. Setting Chase to null or to
            // another type leaves owner unchanged.
            if (pi != null && e.NewValue is ChaseHandleViewModel)
            {
                pi.owner = (ChaseHandleViewModel)e.NewValue;
                // Storing the control in the view model's Progress links the two in both
                // directions.
                pi.owner.Progress = pi;
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Stopped only queues OnStop on the dispatcher, so by the time OnStop runs, the
                // list field assigned below is in place. Any exception here is logged as an error
                // and is not rethrown.
                Stopped();

                list = Template.FindName("Progress", this) as ListBox;

                base.OnApplyTemplate();
            }

            catch (Exception exception)
            {
                Weltezo.General.ExceptionHandling.ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        public void Stopped()
        {
            // Can be called off the UI thread: BeginInvoke queues OnStop at Normal priority and
            // returns at once.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new VoidHandler(OnStop));
        }

        private void OnStop()
        {
            // list stays null until a template with a ListBox named Progress has been applied, and
            // in that case nothing is cleared.
            if (list != null)
                list.SelectedItem = null;
        }

        public int CurrentCueIndex
        {
            get
            {

                return currentCueIndex;
            }
            set
            {
                // Setting the same index again does nothing, so the step moves only when the cue
                // changes.
                if (currentCueIndex != value)
                {
                    currentCueIndex = value;
                    SetProgressOpacities(currentCueIndex);
                }
            }
        }


        /// <summary>
        /// The default list of 0 to 9 is one instance shared by every control that does not assign
        /// its own.
        /// </summary>
        public static readonly DependencyProperty OpacitiesProperty =
  DependencyProperty.Register("Opacities", typeof(List<int>), typeof(ChaseProgressIndicator),
      new PropertyMetadata(new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }));




        public List<int> Opacities
        {
            get { return (List<int>)GetValue(OpacitiesProperty); }
            set { SetValue(OpacitiesProperty, value); }
        }

        Random random = new Random();
        private int currentCueIndex;
        private bool bounceForward;
        private bool bounceBack;
        private int previousCue;
        private int? currentStep;

        public int? CurrentStep
        {
            get
            {
                return currentStep;
            }
            set
            {

                // Each ++ or -- in SetProgressOpacities goes through this setter, so wrapping from
                // 10 to 0 raises PropertyChanged twice.
                if (currentStep != value)
                {
                    currentStep = value;
                    NotifyPropertyChanged("CurrentStep");
                }
            }
        }

        private void SetProgressOpacities(int currentCueIndex)
        {
            // Direction comes from comparing with the previous cue: a higher index bounces
            // forward, and an equal or lower one bounces back. Cue 0 then forces forward and the
            // last cue (CuesCount - 1) forces back. With 3 cues, going from 0 to 1 moves forward
            // and reaching 2 turns it back.
            if (currentCueIndex > previousCue)
            {
                bounceForward = true;
                bounceBack = false;
            }
            else
            {
                bounceBack = true;
                bounceForward = false;
            }
            previousCue = currentCueIndex;

            if (currentCueIndex == 0)
            {
                bounceForward = true;
                bounceBack = false;
            }

            if (currentCueIndex == owner.CuesCount - 1)
            {
                bounceBack = true;
                bounceForward = false;
            }


            // A null step starts at 0 before moving, so the first Forwards update shows step 1.
            if (CurrentStep == null) { CurrentStep = 0; }
            // Forward wraps step 9 to 0 and backward wraps step 0 to 9. Any order other than
            // Forwards, Backwards or Bounce picks a random step.
            if (owner.PlayOrder == AcwChasePlayOrder.Forwards || (owner.PlayOrder == AcwChasePlayOrder.Bounce && bounceForward))
            {
                CurrentStep++;
                if (CurrentStep == 10)
                {
                    CurrentStep = 0;
                }
            }
            else if (owner.PlayOrder == AcwChasePlayOrder.Backwards || (owner.PlayOrder == AcwChasePlayOrder.Bounce && bounceBack))
            {
                CurrentStep--;
                if (CurrentStep == -1)
                {
                    CurrentStep = 9;
                }
            }
            else
            {
                // Next(9) yields a value from 0 through 8.
                CurrentStep = random.Next(9);
            }
        }

        public void Dispose()
        {
            owner = null; // Ensures that the Chase View Model will now be able to be garbage collected.
        }
    }
}
