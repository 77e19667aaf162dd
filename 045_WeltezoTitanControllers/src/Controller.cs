/*
 * Base for a tree of controllers that take part in loading, saving, resetting and initialising a
 * show. Each controller owns an invoke queue for deferred work and a list of child controllers.
 * The orchestration methods visit the children first, then flush or clear the controller's own
 * queue. Loading has two phases: Load(XmlDocument, ...) reads the element named by XmlNodeName
 * under acw.section for this controller and each direct child, and only after all of them are
 * loaded does it run initialisation. Failures are logged and reported as false rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ServiceModel;
using System.Xml.Serialization;
using Weltezo.Acw.Titan.Show;
using Weltezo.Acw.Titan;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;

namespace Weltezo.Titan.Controllers
{
	/// <summary>
	/// Abstract class that defines the Requirements for a Controller
	/// </summary>
	public abstract class Controller : ActionProviderContainer, IDisposable
	{
		#region fields

	    /// <summary>
	    /// Set once Dispose(bool) has run, so later calls no longer dispose the children.
	    /// </summary>
	    private bool disposed = false;
		/// <summary>
		/// Holds work posted through BeginInvoke and UniqueInvoke; WaitForAsync drains it, and it
		/// is flushed and then emptied before each new show.
		/// </summary>
		private InvokeQueue workQueue = new InvokeQueue();

        /// <summary>
        /// Every orchestration method visits these in list order; AddChildController does not check
        /// for duplicates, so a child added twice gets each call twice.
        /// </summary>
        protected List<Controller> childControllers = new List<Controller>();

		#endregion

		#region properties

		/// <summary>
		/// Name of the element this controller reads under acw.section when a show is loaded; if
		/// the element is missing, the controller is reset unless the show type is ClearShow.
		/// </summary>
		public abstract string XmlNodeName { get; }
		
		#endregion

		/// <summary>
		/// Default Controller constructor
		/// </summary>
		protected Controller()
		{
		    // Exceptions the queue reports through UnhandledException are logged at Error level;
		    // ExceptionObject is cast to Exception, so any other object would make the cast throw.
		    workQueue.UnhandledException += (s, e) =>
                ExceptionManager.LogException(
                    (Exception) e.ExceptionObject, 
                    System.Diagnostics.TraceEventType.Error);
		}

	    #region Orchestration methods

        /// <summary>
        /// Children are prepared before this controller. Queued work is then processed for up to
        /// 1000, the millisecond unit WaitForAsync also passes to Flush, and whatever remains is
        /// discarded, so no action queued for the previous show survives.
        /// </summary>
        public void BeforeNewShow()
        {
            foreach (var controller in childControllers)
            {
                controller.BeforeNewShow();
            }

            // Process and Clear out outstanding actions
            workQueue.Flush(1000);
            workQueue.Clear();
        }

        /// <summary>
        /// Resets only the children, each in its own try block, so a failing child is logged and
        /// the children after it are still reset.
        /// </summary>
        public virtual void Reset()
        {
            foreach (var controller in childControllers)
            {
                try
                {
                    controller.Reset();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);                    
                }
            }
        }

        /// <summary>
        /// Recurses into the children first, then processes and discards this controller's queue in
        /// the same way as BeforeNewShow.
        /// </summary>
        public virtual void InitialiseShow()
        {
            foreach (var controller in childControllers)
            {
                controller.InitialiseShow();
            }

            // Process and Clear out outstanding actions
            workQueue.Flush(1000);
            workQueue.Clear();
        }

	    /// <summary>
	    /// Queues function with args on this controller's queue and hands the queued item back to
	    /// the caller.
	    /// </summary>
	    protected InvokeQueueItem<int> BeginInvoke(Delegate function, params object[] args)
	    {
	        return workQueue.Invoke(function, args);
	    }

		/// <summary>
		/// Passes id, function and args to the queue's UniqueInvoke and returns its result as a
		/// plain object.
		/// </summary>
		protected object UniqueInvoke(int id, Delegate function, params object[] args)
		{
			return workQueue.UniqueInvoke(id, function, args);
		}

        /// <summary>
        /// Every child is waited on with no early exit on failure, and each gets the full timeout
        /// in turn, so the total wait can exceed timeout. The millisecond count is clamped before
        /// the cast, so TimeSpan.MaxValue becomes int.MaxValue. Returns true only if all children
        /// and this queue succeeded.
        /// </summary>
        public virtual bool WaitForAsync(TimeSpan timeout)
        {
            var success = true;

            foreach (var controller in childControllers)
            {
                if (!controller.WaitForAsync(timeout))
                {
                    success = false;
                }
            }

            // Process outstanding actions
            var result = workQueue.Flush((int)Math.Min(timeout.TotalMilliseconds, int.MaxValue));

            return success && result;
        }

        #endregion 

		#region virtual methods

		/// <summary>
		/// Gives Controller the opportunity to write itself as part of a new show save
		/// </summary>
		public virtual void Save(XmlWriter writer)
		{
            // Writes only the children; an override that does not call base.Save leaves its
            // children out of the saved show.
            foreach (var controller in childControllers)
            {
                controller.Save(writer);
            }
		}

        /// <summary>
        /// The base reads nothing and reports no update. LoadThisController calls this with the
        /// controller's own element, so overrides parse that element here.
        /// </summary>
        public virtual void Load(XmlNode node, out bool titanUpdated)
        {
            titanUpdated = false;
        }			


        /// <summary>
        /// Gives Controller the opportunity to read itself from a new show
        /// </summary>
        public virtual bool Load(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            // First, load the controller, including child controllers
            var success = LoadThisController(doc, info, out titanUpdated);

            // Every controller is loaded before any is initialised. Only direct children are
            // loaded here, because LoadThisController does not recurse. One failure fails the
            // load, and one update reported by any of them is reported.
            foreach (var controller in childControllers)
            {
                success &= controller.LoadThisController(doc, info, out var childUpdated);
                titanUpdated |= childUpdated;
            }

            // Now initialise the controller, including children
            success = InitialiseThisController(info, success);

            foreach (var controller in childControllers)
            {
                // The running result is passed in and returned unchanged when initialisation is
                // skipped, so a skipped child never turns an earlier failure into success.
                success &= controller.InitialiseThisController(info, success);
            }


            return success;
        }


        #endregion

        #region private methods


        /// <summary>
        /// An ObvolinLoadShowException is logged as a warning and leaves state as loaded. Any other
        /// exception resets the controller. Any failure returns false.
        /// </summary>
        private bool LoadThisController(XmlDocument doc, NewShowInformation info, out bool titanUpdated)
        {
            bool success = true;

            var resetController = false;
            titanUpdated = false;

            // For example, an XmlNodeName of "deviceInformationController" selects
            // acw.section/deviceInformationController; only the first match is loaded.
            var node = doc.SelectSingleNode("acw.section/" + XmlNodeName);
            if (node != null)
            {
                
                try
                {
                    Load(node, out titanUpdated);
                }
                catch (ObvolinLoadShowException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
                    success = false;
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                    success = false;
                    resetController = true;
                }
            }

            // A controller with no element in the show falls back to a reset, except for
            // ClearShow.
            if ((node == null && info.NewShowType != AcwNewShowType.ClearShow) || resetController)
            {
                try
                {
                    Reset();
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                    success = false;
                    resetController = true;
                }
            }

            return success;
        }

        private bool InitialiseThisController(NewShowInformation info, bool success)
        {
            // DefaultShow and BlindDefaultShow skip InitialiseShow entirely, so the incoming
            // success is returned as it is.
            if (info.NewShowType != AcwNewShowType.DefaultShow && info.NewShowType != AcwNewShowType.BlindDefaultShow)
            {
                try
                {
                    InitialiseShow();
                }
                catch (ObvolinLoadShowException ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Warning);
                    success = false;
                }
                catch (Exception ex)
                {
                    ExceptionManager.LogException(ex, System.Diagnostics.TraceEventType.Error);
                    success = false;
                    // After an unexpected initialise error the controller is reset; an exception
                    // from that reset is also logged and does not escape.
                    try
                    {
                        Reset();
                    }
                    catch (Exception ex2)
                    {
                        ExceptionManager.LogException(ex2, System.Diagnostics.TraceEventType.Error);
                        success = false;
                    }
                }
            }
            return success;
        }



        #endregion

        /// <summary>
        /// Children are disposed only on the first call and only when disposing is true. The
        /// finally block marks this controller disposed and calls the base even if a child's
        /// Dispose throws.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            try
            {
                if (!disposed && disposing)
                {
                    foreach (var controller in childControllers)
                    {
                        controller.Dispose();
                    }
                }
            }
            finally
            {
                disposed = true;
                base.Dispose(disposing);
            }
        }

        protected void AddChildController(Controller child)
        {
            childControllers.Add(child);
        }

        /// <summary>
        /// List.Remove drops only the first occurrence and does nothing if child is not in the
        /// list.
        /// </summary>
        protected void RemoveChildController(Controller child)
        {
            childControllers.Remove(child);
        }
    }
}
