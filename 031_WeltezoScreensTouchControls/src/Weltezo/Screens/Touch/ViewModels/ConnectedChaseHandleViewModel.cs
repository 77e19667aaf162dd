/*
 * Adds a snap dashboard entry to a chase handle, driven by the ChaseController's ignore-fade-delay
 * setting. The constructor subscribes to that property's ValueChanged and turns on LoadDashboard.
 * Each change rebuilds the dashboard through FillDashboard, and GetDashboardItems adds
 * DashboardSnap when IgnoreFadeDelayTimes is set. OnDispose unsubscribes before the base disposes.
 */
namespace Weltezo.Screens.Touch.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Weltezo.Titan.Controllers;

    /// <summary>
    /// Connected Chase Handle View Model.
    /// </summary>
    public class ConnectedChaseHandleViewModel : ChaseHandleViewModel
    {
        protected ChaseController ChaseController;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectedChaseHandleViewModel"/> class.
        /// </summary>
        /// <param name="chaseController">The controller for chase settings.</param>
        public ConnectedChaseHandleViewModel(ChaseController chaseController)
        {
            // The controller must not be null, because the next line dereferences it to subscribe.
            this.ChaseController = chaseController;
            this.ChaseController.IgnoreFadeDelayProperty.ValueChanged += this.ControllerValueChanged;

            this.LoadDashboard = true;
        }

        /// <inheritdoc/>
        protected override void OnDispose()
        {
            this.ChaseController.IgnoreFadeDelayProperty.ValueChanged -= this.ControllerValueChanged;
            base.OnDispose();
        }

        private void ControllerValueChanged(object sender, EventArgs e)
        {
            this.FillDashboard();
        }

        /// <inheritdoc/>
        protected override List<DashboardItem> GetDashboardItems()
        {
            // Base items come first, so the snap entry is always appended after them.
            var baseItems = base.GetDashboardItems();

            if (this.ChaseController.IgnoreFadeDelayTimes)
            {
                baseItems.Add(DashboardSnap);
            }

            return baseItems;
        }
    }
}
