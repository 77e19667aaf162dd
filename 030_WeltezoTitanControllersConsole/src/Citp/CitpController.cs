/*
 * Links the console's fixture context selection with a CITP hub client in both directions. Local
 * selection events snapshot the selected fixtures' TitanIds and queue OnSelectionChanged, which
 * sends them to the hub. The hub's OnNewSelection queues UpdateSelection, which replaces or clears
 * the context selection. The constructor connects to the hub, and Dispose disconnects it before
 * disposing the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.Utilities;
using Weltezo.General.ExceptionHandling;
using Weltezo.Titan.Controllers.Editor.Selection;
using Weltezo.Titan.Controllers.Handles.Custom;
using Weltezo.Acw.Citp;
using Weltezo.Acw.Citp.Clients;
using System.ServiceModel;
using Weltezo.Titan.Controllers.Handles;
using Weltezo.Titan.Controllers.Info;
namespace Weltezo.Titan.Controllers.Console.Citp
{
    public class CitpController:Controller
    {
        private FixtureSelectionController selectionController;
        private FixtureController fixtureController;
        private CitpHubClient citpHub;

        /// <summary>
        /// Both directions of selection traffic go through this queue; exceptions escaping queued
        /// work are logged as critical by workQueue_UnhandledException.
        /// </summary>
        private InvokeQueue workQueue = new InvokeQueue();

        public CitpController(FixtureSelectionController selection, FixtureController fixtures)
        {
            workQueue.BackgroundThread = true;
            workQueue.UnhandledException += workQueue_UnhandledException;
            selectionController = selection;
            fixtureController = fixtures;
            selectionController.ContextSelection.SelectionChanged += ContextSelection_SelectionChanged;
            selectionController.ContextSelection.ContextSelectionChanged += ContextSelection_ContextSelectionChanged;
            // Connecting last means the queue and both controllers are already set when the hub
            // can first raise OnNewSelection.
            Connect();
        }

        void workQueue_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ExceptionManager.LogException((Exception)e.ExceptionObject, System.Diagnostics.TraceEventType.Critical);
        }

        public override void RegisterInterfaces()
        {
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disconnect runs before the queue is disposed and nulls the hub reference that
            // OnSelectionChanged checks.
            Disconnect();
            if (workQueue != null)
                workQueue.Dispose();
        }

        void ContextSelection_SelectionChanged(object sender, FixtureSelectionChangedEventArgs e)
        {
            // The id list is built on the raising thread, so the queued call works on a snapshot
            // rather than the live selection.
            List<int> list = selectionController.ContextSelection.SelectedFixtures.Select<FixtureHandle, int>(item => item.TitanId).ToList();
            workQueue.Invoke(new Action<List<int>>(OnSelectionChanged), new object[1] { list });
        }

        void ContextSelection_ContextSelectionChanged(object sender, EventArgs e)
        {
            List<int> list = selectionController.ContextSelection.SelectedFixtures.Select<FixtureHandle, int>(item => item.TitanId).ToList();
            workQueue.Invoke(new Action<List<int>>(OnSelectionChanged), new object[1] { list });
        }

        private void OnSelectionChanged(List<int> fixtureIds)
        {
            try
            {
                // CitpHub is null after Disconnect, so this skips sending. Only timeouts and
                // communication failures are caught here; other exceptions leave the queued call.
                if (CitpHub != null)
                    CitpHub.UpdateSelection(fixtureIds);
            }
            catch (TimeoutException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
            catch (CommunicationException exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Error);
            }
        }

        private void citpHub_OnNewSelection(List<int> values)
        {
            try
            {
                // The hub's values are queued rather than applied on the hub client's thread. A
                // failure to queue is logged instead of propagating into the client.
                if (workQueue != null)
                    workQueue.Invoke(new Action<List<int>>(UpdateSelection), new object[1] { values });
            }
            catch (Exception exception)
            {
                ExceptionManager.LogException(exception, System.Diagnostics.TraceEventType.Critical);
            }
        }

        private void UpdateSelection(List<int> fixtureIds)
        {
            // An empty list clears the selection. Otherwise the ids map to handles that replace
            // the current selection, so [3, 7] starts a new selection with the handles for ids 3
            // and 7.
            if (fixtureIds.Count > 0)
            {
                IEnumerable<FixtureHandle> fixtureHandles = fixtureController.GetFixtureHandles((IEnumerable<int>)fixtureIds);
                selectionController.ContextSelection.SetStartNewSelection();
                selectionController.ContextSelection.SelectFixtures(fixtureHandles);
            }
            else
            {
                selectionController.ContextSelection.Clear(false);
            }
        }
        public void Connect()
        {
            // A second call while connected does nothing; after Disconnect a new client is created
            // and subscribed.
            if (citpHub == null)
            {
                citpHub = new CitpHubClient();
                citpHub.OnNewSelection += citpHub_OnNewSelection;
                citpHub.Connect();
            }
        }
        public virtual void Disconnect()
        {
            if (citpHub != null)
            {
                citpHub.Disconnect();
                citpHub = null;
            } 
        }
        public virtual ICitpHub CitpHub
        {
            get { return citpHub; }
        }

        public override string XmlNodeName
        {
            get { return "citp"; }
        }
    }
}
