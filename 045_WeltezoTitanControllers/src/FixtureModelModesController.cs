/*
 * Caches fixture model mode information, keyed by AcwModelIdPair, in the InfoController base maps
 * and hands it to the fixture state info held by a FixtureController. Initialising a show loads
 * every mode that the TitanFixtures service lists. When a fixture is reported contaminated, its
 * mode is fetched, cached if new, and linked to that fixture. FillFixtureTypeModeInfo links the
 * mode on demand if parameters are shown first. Communication and disposed-object errors from the
 * service are logged instead of propagating.
 */
namespace Weltezo.Titan.Controllers
{
    using System;
    using Weltezo.Acw.Titan;
    using Weltezo.Titan.Controllers.Info;
    using Weltezo.General.ExceptionHandling;
    using System.Diagnostics;
    /// <summary>
    /// Controller for the fixture type mode information.
    /// </summary>
    /// <remarks>
    /// Information retrieved is displayed on the fixture parameter screen with additional mode information relying on the fixture controller.
    /// </remarks>
    public class FixtureModelModesController : InfoController<AcwModelIdPair>
    {
        #region Variables

        private FixtureController fixtureController;
        private FixtureController Fixtures
        {
            get { return fixtureController; }
            set
            {
                // Swapping controllers unsubscribes the old one first and ignores a repeat of the
                // same one, so the handler is never attached twice or left on a replaced
                // controller.
                if (fixtureController != value)
                {
                    if (fixtureController != null)
                    {
                        fixtureController.FixtureContaminated -= FixtureController_FixtureContaminated;
                    }
                    fixtureController = value;
                    if (fixtureController != null)
                    {
                        fixtureController.FixtureContaminated += FixtureController_FixtureContaminated;
                    }
                }
            }
        }

        private void FixtureController_FixtureContaminated(object sender, Handles.EventArgs<int> args)
        {
            FixtureStateInfo fixtureInfo;
            // args.Data is the fixture id. TitanFixtures reads through the fixture controller, so
            // this null check covers only the service, not the controller.
            if (TitanFixtures != null && Fixtures.TryGetFixtureInfo(args.Data, out fixtureInfo))
            {
                try
                {
                    var newTypeModeInfo = TitanFixtures.GetFixtureModelModeInfoForFixtureId(args.Data);
                    // A mode that is already cached is not overwritten by this fetch; it is only
                    // looked up and linked below. For a stale item that lookup queues no refresh
                    // and waits up to two seconds for the item to be initialised.
                    if (!InfoItemExists(newTypeModeInfo.Id))
                    {
                        AddModelInformation(newTypeModeInfo);
                    }
                    fixtureInfo.FixtureModelModeInfo = GetTypeModeInfo(newTypeModeInfo.Id);
                }
                catch (System.ServiceModel.CommunicationException communicationException)
                {
                    ExceptionManager.LogException(communicationException, TraceEventType.Warning);
                }
                catch (ObjectDisposedException objDisposedException)
                {
                    ExceptionManager.LogException(objDisposedException, TraceEventType.Information);
                }
            }
        }

        public virtual IFixtures TitanFixtures
        {
            get { return fixtureController.TitanFixtures; }
        }

        #endregion

        /// <summary>
        /// Passing true starts the shared background work queue for this instance. Reset then
        /// clears any client registrations and cached items before use.
        /// </summary>
        public FixtureModelModesController(FixtureController fixtureController)
            : base(true)
        {
            Fixtures = fixtureController;
            Reset();
        }

        #region IController implementation

        public override void RegisterInterfaces()
        {
        }

        protected override void RefreshProperties()
        {
        }

        #endregion

        public override void InitialiseShow()
        {
            base.InitialiseShow();
            if (TitanFixtures != null)
            {
                foreach (var modelModeInformation in TitanFixtures.FixtureModelModes)
                {
                    AddModelInformation(modelModeInformation);
                }
            }
        }

        private void AddModelInformation(AcwFixtureModelModeInformation typeModeInfo)
        {
            bool needUpdate;
            bool exists;
            StateInfo infoObject;
            // This overload only finds or creates the map entry without fetching, so the supplied
            // data is written directly. The finally releases anyone waiting on the item's
            // initialisation even if the write throws.
            EnsureItemExists(typeModeInfo.Id, GetInfoOptions.None, out needUpdate, out exists, out infoObject);
            try
            {
                UpdateInfoItem(infoObject, typeModeInfo);
            }
            finally
            {
                if (infoObject != null)
                {
                    infoObject.SignalInitialised();
                }
            }
        }

        protected override StateInfo CreateInfoItem()
        {
            return new FixtureModelModeStateInfo();
        }

        /// <summary>
        /// Called by the base UpdateInfoItem while it holds a lock on info. On a service error the
        /// item keeps its previous Info.
        /// </summary>
        protected override void UpdateInfoItemMarshalled(AcwModelIdPair modelModeId, StateInfo info)
        {
            //Update an item asynchronously and pass back the updated info when its done
            FixtureModelModeStateInfo fixtureInfo = info as FixtureModelModeStateInfo;
            try
            {
                AcwFixtureModelModeInformation newFixtureModeInfo = TitanFixtures.GetFixtureModelModeInfo(modelModeId.ModelModeId);
                //Its safe to do this here because UpdateInfoItem should only be called by the poll timer thread or the fill fixture parameters which happens in the UI thread.
                UpdateInfoItem(fixtureInfo, newFixtureModeInfo);
            }
            catch (System.ServiceModel.CommunicationException communicationException)
            {
                ExceptionManager.LogException(communicationException, TraceEventType.Warning);
            }
            catch (ObjectDisposedException objDisposedException)
            {
                ExceptionManager.LogException(objDisposedException, TraceEventType.Information);
            }
        }

        /// <summary>
        /// Setting Info and then raising Updated lets subscribers redraw from the new data. The
        /// cast requires a FixtureModelModeStateInfo.
        /// </summary>
        private static void UpdateInfoItem(StateInfo stateInfo, AcwFixtureModelModeInformation newFixtureTypeInformation)
        {
            ((FixtureModelModeStateInfo)stateInfo).Info = newFixtureTypeInformation;
            stateInfo.OnUpdated();
        }

        /// <summary>
        /// Links mode info only when the fixture is known, has fixture info and has no mode info
        /// yet. A mode missing from the cache is created and fetched synchronously through
        /// GetTypeModeInfo, unless the ForceAsyncUpdate property moves that fetch to the queue.
        /// </summary>
        public void FillFixtureTypeModeInfo(int fixtureId)
        {
            FixtureStateInfo fixtureInfo;
            //FixtureParameters can be called before the updater has managed to create the info item. When this happens we have to do an update.
            if (TitanFixtures != null && Fixtures.TryGetFixtureInfo(fixtureId, out fixtureInfo) && fixtureInfo.FixtureModelModeInfo == null && fixtureInfo.FixtureInfo != null)
            {
                fixtureInfo.FixtureModelModeInfo = GetTypeModeInfo(fixtureInfo.FixtureInfo.FixtureModelModeId);
            }
        }

        private FixtureModelModeStateInfo GetTypeModeInfo(AcwModelIdPair modelModeId)
        {
            return GetInfoItem(modelModeId, GetInfoOptions.GetOnStaleDoesNotTriggerAsyncUpdate) as FixtureModelModeStateInfo;
        }

        public override string XmlNodeName
        {
            get { return "fixtureTypeModesController"; }
        }
    }
}
