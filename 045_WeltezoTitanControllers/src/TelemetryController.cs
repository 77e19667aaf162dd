/*
 * Keeps a menu property named OptOut in step with the exception manager's telemetry opt-out flag,
 * in both directions. Building the controller registers it as a menu provider, then resets it,
 * which loads the flag into the property. A change made through the menu by anyone other than the
 * owner is written to the manager and then read back. Writes tagged as owner are skipped, so the
 * controller's own refresh does not loop.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using System;

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controller that provides an interface into the telemetry handling
    /// </summary>
    [MenuProvider("Telemetry")]
    public class TelemetryController : Controller
    {
        /// <summary>
        /// Gets a value indicating whether telemetry opt out flag is set.
        /// </summary>
        [MenuProperty("OptOut", false, MenuAPIVisibility.AfterCue)]
        private readonly MenuProperty<Boolean> telemetryOptOutProp = new MenuProperty<Boolean>(false);       

        public TelemetryController() : base()
        {      
            RegisterInterfaces();
            // Reset runs RefreshProperties, which loads the manager's current opt-out flag into
            // the property.
            Reset();
        }
      
        public override void Reset()
        {
            base.Reset();

            RefreshProperties();
        }

        protected override void RefreshProperties()
        {
            base.RefreshProperties();

            RefreshTelemetryOptOut();
        }

        public override string XmlNodeName
        {
            get { return "telemetryController"; }
        }

        /// <summary>
        /// Register all interfaces for this controller to allow them to be found by name.
        /// </summary>
        public override void RegisterInterfaces()
        {
            Provider.RegisterProvider(this);
        }


        #region PROPERTIES

        [MenuPropertyChanged("OptOut", null)]
        protected void UpdateTelemetryOptOutState(object sender, EventArgs evtArgs)
        {
            if (evtArgs is ActionParameterChangedEventArgs parameters)
            {
                // Owner-authored changes come from RefreshTelemetryOptOut itself, so they are
                // ignored here.
                if (parameters.Author == Menus.Property.MenuPropertyAuthorCredentials.Owner)
                {
                    return;
                }

                if (parameters.NewValue != parameters.OldValue)
                {
                    ExceptionManager.Manager.TelemetryOptOut = telemetryOptOutProp.Value;
                    // Reading the flag back leaves the property showing whatever value the manager
                    // actually holds.
                    RefreshTelemetryOptOut();
                }
            }
        }

        protected void RefreshTelemetryOptOut()
        {
            // The owner tag makes UpdateTelemetryOptOutState ignore this write.
            telemetryOptOutProp.SetValue(ExceptionManager.Manager.TelemetryOptOut, Menus.Property.MenuPropertyAuthorCredentials.Owner);
        }

        #endregion
    }
}
