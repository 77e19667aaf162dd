#region Using directives
using System;
using System.Xml;
using System.Collections.Generic;
using System.ServiceModel;
using Weltezo.Acw.Titan.AcwTypes;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan.Representation;
using Weltezo.Acw.Titan.Cues;
using Weltezo.Acw.Titan.Effects;
using Weltezo.Acw.Titan.Events;
using Weltezo.Acw.Titan.Constants;
using Weltezo.Acw.Protocols.Artnet;
using Weltezo.Acw.Desktop.Exceptions;
using Weltezo;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.Show;
using Weltezo.Acw;
using Weltezo.Acw.Titan;
using Weltezo.Titan.Controllers.Exec;
using Weltezo.Acw.Titan.Clients;
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using System.Diagnostics;
using Weltezo.Titan.Controllers.Stage;
using Weltezo.Titan.Controllers.Update;
using Weltezo.Acw.Titan.Representation.Layout;


#endregion

namespace Weltezo.Titan.Controllers
{
    /// <summary>
    /// Controllers are the fundamental components of the Titan system.
    /// They contain all business logic, and export state via menu parameters,
    /// and menu commands.
    /// 
    /// Controllers have a one-to-one relationship with nodes in the Show file.
    /// 
    /// </summary>
    public abstract class Controller : ActionProviderContainer, IDisposable
    {
        // All controllers can have a list of child controllers
        // They are simply container Controllers which bundle
        // logic together, e.g., KeyboardController
        protected List<Controller> childControllers = new List<Controller>();

        // The name to use for this handler when this gets saved to XML
        // and loaded back again
        public abstract string XmlNodeName { get; }

        // Work queues help us to spread the workload out, and are used
        // to raise the events in the background.
        private InvokeQueue workQueue = new InvokeQueue();

        private static UnhandledExceptionEventHandler unhandledExceptionEventHandler;

        protected Controller()
        {
            // Exceptions thrown by queued work run away from the caller, so they are logged here
            // rather than lost.
            workQueue.UnhandledException += new UnhandledExceptionEventHandler(
                delegate(object s, UnhandledExceptionEventArgs e)
                {
                    ExceptionManager.LogException((Exception)e.ExceptionObject,
                        TraceEventType.Error);
                });
        }

        public void BeforeNewShow()
        {
            foreach (Controller child in childControllers)
            {
                child.BeforeNewShow();
            }

            // This lets background work queued against the old show run for up to 1000 ms, after
            // the children have done theirs. Clear then drops whatever is still pending, so it
            // never runs against the new show.
            workQueue.Flush(1000);            
            workQueue.Clear();
        }

        public virtual void Reset()
        {
            foreach (Controller child in childControllers)
            {
                // Each child is reset separately, so one child throwing does not stop its siblings
                // from being reset.
                try
                {
                    child.Reset();
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                }
            }
        }

        public virtual void InitialiseShow()
        {
            foreach (Controller child in childControllers)
            {
                child.InitialiseShow();
            }

            // This drains and discards queued work after the children have initialised, so nothing
            // left over from loading runs later.
            workQueue.Flush(1000);
            workQueue.Clear();
        }

        protected InvokeQueueItem<int> BeginInvoke(Delegate function, params object[] args)
        {
            return workQueue.Invoke(function, args);
        }

        /// <summary>
        /// The id is passed to the queue's UniqueInvoke. Calls made with the same id are meant to
        /// be coalesced there.
        /// </summary>
        protected object UniqueInvoke(int id, Delegate function, params object[] args)
        {
            return workQueue.UniqueInvoke(id, function, args);
        }

        public virtual void Save(XmlWriter writer)
        {
            foreach (Controller child in childControllers)
            {
                child.Save(writer);
            }
        }

        /// <summary>
        /// The base version reads nothing and reports no update. Subclasses override it to parse
        /// their own section.
        /// </summary>
        public virtual void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;
        }

        public virtual bool Load(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            // If we are loading a show, we need to load all our child
            // controllers as well
            bool success = LoadThisController(doc, info, out titanUpdated);
            foreach (Controller child in childControllers)
            {
                // One failure fails the load, and an update reported by any controller is
                // reported.
                bool childUpdated;
                success &= child.LoadThisController(doc, info, out childUpdated);
                titanUpdated |= childUpdated;
            }

            // Initialise, and also the child controllers
            success = InitialiseThisController(info, success);
            foreach (Controller child in childControllers)
            {
                // Each child is passed the running success, not its own load result.
                // InitialiseThisController only clears that value, so one failure carries into
                // later calls and the result.
                success &= child.InitialiseThisController(info, success);
            }

            return success;
        }

        private bool LoadThisController(XmlDocument doc, NewShowInformation info, 
            out bool titanUpdated)
        {
            bool success = true;
            bool reset = false;

            titanUpdated = false;

            // Get the documents section for this controller
            XmlNode node = doc.SelectSingleNode("acw.section/" + this.XmlNodeName);

            if (node != null)
            {
                // Try and load the controller.
                // Wrap with try:catch because we want to be more
                // specific about exceptions
                try
                {
                    this.Load(node, out titanUpdated);
                }
                catch (ObvolinLoadShowException e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Warning);
                    success = false;
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                    success = false;
                    reset = true;
                }
            }

            // Reset runs when this controller's section is absent from a loaded show, or when its
            // load threw an unexpected exception. A brand-new show with no section is left as it
            // is. An ObvolinLoadShowException fails the load but does not reset.
            if (((node == null && info.NewShowType !=
                Weltezo.Acw.Titan.Show.AcwNewShowType.New) || reset))
            {
                try
                {
                    this.Reset();
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                    success = false;
                    reset = true;
                }
            }

            return success;
        }

        private bool InitialiseThisController(NewShowInformation info, bool success)
        {
            // SecondaryChange and Clear skip InitialiseShow, and the incoming success is passed
            // through unchanged.
            if (info.NewShowType != AcwNewShowType.SecondaryChange &&
                info.NewShowType != AcwNewShowType.Clear)
            {
                try
                {
                    this.InitialiseShow();
                }
                catch (ObvolinLoadShowException e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Warning);

                    success = false;
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);

                    success = false;

                    try
                    {
                        this.Reset();
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.LogException(ex, TraceEventType.Error);
                        success = false;
                    }
                }
            }
            return success;
        }

        private bool disposed = false;

        /// <summary>
        /// Children are disposed only on the first call made with disposing true. The finally block
        /// still marks this controller disposed and calls the base even if a child's Dispose
        /// throws.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed)
                {
                    if (disposing)
                    {
                        foreach (Controller child in childControllers)
                        {
                            child.Dispose();
                        }
                    }
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Add a child controller
        /// </summary>
        /// <param name="child"></param>
        protected void AddChildController(Controller child)
        {
            childControllers.Add(child);
        }

        /// <summary>
        /// Remove a child controller
        /// </summary>
        /// <param name="child"></param>
        protected void RemoveChildController(Controller child)
        {
            childControllers.Remove(child);
        }
    }
}
