/*
 * Adds wheel-driven editing to the text-input view model base. StartEditingWheels runs the start
 * delegate, then fires a BeginWheelEdit event named after the editor type. The event carries the
 * callbacks, wheel parameters, current value and write-back property. If firing throws, the finish
 * delegate runs before the exception is rethrown. ValueSetter builds a callback that turns a wheel
 * movement into an IncrementWheel event for the menu property mapped to that wheel.
 */
using System;
using System.Collections.Generic;
using Weltezo.Screens.Layout;
using Weltezo.Titan.Controllers.Console;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Handles.Custom;
using Microsoft.Practices.Prism.Commands;
using Weltezo.Menus;

namespace Weltezo.Screens.Touch.Controls.TextViewModel
{
    public abstract class WheelTextInputViewModel : TextInputViewModel
    {
        public int WheelCount {get;set;}

        protected void StartEditingWheels<T>(WheelEditorType editorType, Action startEditingDelegate, T currentValue, Action endEditingDelegate, IWheelViewParameters wheelParameters, Action<double, int, bool, double> wheelChangedDelegate = null, Action<double, int, bool, double> wheelStepDelegate = null, Action<T> valueChangedDelegate = null, Action<T> confirmDelegate = null, Action<T> cancelDelegate = null, MenuProperty propertyToWriteBack = null)
        {
            startEditingDelegate();
            // The catch calls endEditingDelegate before rethrowing, so the state set up by
            // startEditingDelegate is ended even when the event fails.
            try
            {
                this.MenuEvents.FireEvent("BeginWheelEdit." + editorType.ToString(),
                                        new ActionParameter("StartAction", null),
                                        new ActionParameter("WheelChangedAction", wheelChangedDelegate),
                                        new ActionParameter("WheelStepAction", wheelStepDelegate),
                                        new ActionParameter("WheelParameters", wheelParameters),
                                        new ActionParameter("ValueChangedAction", valueChangedDelegate),
                                        new ActionParameter("ConfirmAction", confirmDelegate),
                                        new ActionParameter("CancelAction", cancelDelegate),
                                        new ActionParameter("FinishAction", endEditingDelegate),
                                        new ActionParameter("CurrentValue", currentValue),
                                        new ActionParameter("SourceProperty", propertyToWriteBack));
            }
            catch
            {
                endEditingDelegate();
                throw;
            }
        }

        /// <summary>
        /// Builds a per-wheel setter, and wheels with no entry in wheelParams are ignored. Example:
        /// if wheel 2 maps to a property whose Id is Level, turning wheel 2 fires RootNamespace +
        /// ".Level.IncrementWheel" with delta, shiftEnabled and the edited id.
        /// </summary>
        protected Action<T, int, bool> ValueSetter<T, U>(IReadOnlyDictionary<int, MenuProperty> wheelParams, U idEditing)
        {
            return (changedValue, wheelIndex, shiftEnabled) =>
            {
                MenuProperty wheelParam;
                if (wheelParams.TryGetValue(wheelIndex, out wheelParam))
                {
                    var param = wheelParam.Id;
                    this.MenuEvents.FireEvent(String.Format(this.RootNamespace + ".{0}.IncrementWheel", param),
                                    new ActionParameter("delta", changedValue),
                                    new ActionParameter("shiftEnabled", shiftEnabled),
                                    new ActionParameter("titanId", idEditing));
                }
            };
        }
    }
}
