using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Weltezo.Menus
{
    /// <summary>
    /// An action registered with a <see cref="ScriptExecutor"/>: its id, the delegate that runs it
    /// and its description. An action registered from a provider type without an instance has no
    /// callback and is virtual until an instance registers it.
    /// While an action runs, its description is the thread's context description, which the code
    /// it calls may annotate (for example for the undo history).
    /// </summary>
    public class ActionScript
    {
        [ThreadStatic]
        private static Stack<string> contextDescriptions;

        public string Id { get; set; }

        public Delegate Callback { get; set; }

        public MethodInfo CallbackInformation { get; set; }

        public string Description { get; set; }

        public bool IsVirtual()
        {
            return Callback == null;
        }

        /// <summary>
        /// Calls the action with <paramref name="parameters"/> and returns its result.
        /// </summary>
        public object Run(params object[] parameters)
        {
            if (IsVirtual())
            {
                throw new ObvolinActionScriptException(string.Format("The action {0} has no instance registered to run it.", Id));
            }

            PushContextDescription(string.IsNullOrEmpty(Description) ? Id : Description);
            try
            {
                return Callback.DynamicInvoke(parameters);
            }
            finally
            {
                PopContextDescription();
            }
        }

        private static Stack<string> ContextDescriptions
        {
            get { return contextDescriptions ?? (contextDescriptions = new Stack<string>()); }
        }

        public static void PushContextDescription(string description)
        {
            ContextDescriptions.Push(description);
        }

        public static void PopContextDescription()
        {
            if (ContextDescriptions.Count > 0)
            {
                ContextDescriptions.Pop();
            }
        }

        /// <summary>
        /// Adds details to the description of the action running on this thread, for example
        /// "Set Level" annotated with 50 gives "Set Level 50".
        /// </summary>
        public static void AnnotateContextDescription(params object[] annotations)
        {
            if (ContextDescriptions.Count > 0)
            {
                var description = ContextDescriptions.Pop();
                ContextDescriptions.Push(string.Join(" ", new[] { description }.Concat(annotations.Select(a => Convert.ToString(a))).Where(s => !string.IsNullOrEmpty(s))));
            }
        }

        public static bool HasContext
        {
            get { return ContextDescriptions.Count > 0; }
        }

        /// <summary>
        /// The description of the action running on this thread, or null.
        /// </summary>
        public static string ContextActionDescription
        {
            get { return ContextDescriptions.Count > 0 ? ContextDescriptions.Peek() : null; }
        }
    }
}
