/*
 * Builds the callback that sends edited property values back as an event, chosen once from the
 * element's path root type. Effects fire EffectPropertiesChanged, SuperShape and KeyShape fire
 * KeyFramePropertiesChanged, and PhysicalBox fires StageObjectPropertiesChanged keyed by Id. Any
 * other root type throws when the callback is created, not when it runs.
 */
using System;
using System.Collections.Generic;
using Weltezo.General.Utilities;
using Weltezo.Menus;
using Weltezo.Titan.PixelMapper.Info;

namespace Weltezo.Screens.Touch.Controls
{
    static class WriteBackEventFactory
    {
        public static Action<Dictionary<string, object>> CreateWriteBackAction(EffectInfoBase element, ContextExecutor eventExecutor, Action onChange)
        {
            if (element.Path.RootType == "Effect")
            {
                return newValues =>
                {
                    // In each callback onChange runs before the event is fired.
                    onChange();
                    // May add BackgroundAlpha to newValues, so the event then carries it too.
                    AdjustBackOpacity(element, newValues);

                    eventExecutor.FireEvent("EffectPropertiesChanged", new ActionParameter("itemPath", element.Path), new ActionParameter("properties", newValues));
                };
            }
            if (element.Path.RootType == "SuperShape" || element.Path.RootType == "KeyShape")
            {
                return newValues =>
                {
                    onChange();
                    eventExecutor.FireEvent("KeyFramePropertiesChanged", new ActionParameter("itemPath", element.Path), new ActionParameter("properties", newValues));
                };
            }
            if (element.Path.RootType == "PhysicalBox")
            {
                return newValues =>
                {
                    onChange();
                    // Stage objects are addressed by Id rather than by item path.
                    eventExecutor.FireEvent("StageObjectPropertiesChanged", new ActionParameter("stageObjectId", element.Id), new ActionParameter("properties", newValues));
                };
            }
            throw new NotImplementedException("Can't write back changed value to Titan - No write back handler defined!");
        }

        /// <summary>
        /// When an EffectInfo receives Red, Green and Blue together while its background alpha is
        /// zero, BackgroundAlpha 1.0 is written into the same dictionary the event sends. Other
        /// elements, or only some of the colour keys, leave the dictionary unchanged.
        /// </summary>
        private static void AdjustBackOpacity(EffectInfoBase element, Dictionary<string, object> newValues)
        {
            if (element is EffectInfo einfo)
            {
                if (newValues.ContainsKey("Red") && newValues.ContainsKey("Blue") && newValues.ContainsKey("Green") && DoubleUtil.IsZero(einfo.BackgroundAlpha))
                {
                    newValues["BackgroundAlpha"] = 1.0;
                }
            }
        }
    }
}
