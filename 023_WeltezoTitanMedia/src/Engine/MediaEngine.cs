namespace Weltezo.TitanMedia.Engine;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;

using global::Weltezo.Acw;
using global::Weltezo.Acw.Ai;
using global::Weltezo.Acw.Dfe;
using global::Weltezo.Acw.Dfe.FadeProcessing;
using global::Weltezo.Acw.Dfe.MediaProcessing;
using global::Weltezo.Acw.Graphics;
using global::Weltezo.Acw.Titan;
using global::Weltezo.Acw.Titan.Media;
using global::Weltezo.Acw.Titan.Media.Events;
using global::Weltezo.General.ExceptionHandling;
using global::Weltezo.TitanMedia.Managers;
using global::Weltezo.Titan;
using global::Weltezo.Titan.Dfe;
using global::Weltezo.Titan.Dmx;
using global::Weltezo.Titan.Fixtures;
using global::Weltezo.Titan.Notifications;

/// <summary>
/// The implementation of the Media Engine used by the media server.
/// </summary>
[ServiceBehavior(
    InstanceContextMode = InstanceContextMode.Single, // Singleton, we have an GlobalEngine Singleton object in each.
    ConcurrencyMode = ConcurrencyMode.Multiple, // Multi threaded server.
    UseSynchronizationContext = false, // Lets us use our own managed thread pool.
    IncludeExceptionDetailInFaults = true // Include .NET exceptions in faults.
    )]
public class MediaEngine : FadeEngineSink, IMediaEngine, IAcwServiceKeepAlive, ISurfaceCacheManager, IGroupMediaInfoCache
{
    /// <summary>
    /// Node context passed to the base class and kept here for every media server call. Most
    /// members check it and its MediaServer for null and quietly do nothing when either is absent.
    /// </summary>
    private Kennel fido;
    /// <summary>
    /// The constructor sizes this scheduler to one worker per processor. Dispose disposes it and
    /// sets the field to null, so a second Dispose skips this step.
    /// </summary>
    private QueuedTaskScheduler mediaTaskQueue = null; // Thread pool for all tasks within the media engine. This can be configured to one thread if required.
    /// <summary>
    /// Bound to mediaTaskQueue. Only the non-generic WrapMediaReadFaults starts work through it.
    /// The other task-returning wrappers use Task.Factory or Task&lt;T&gt;.Factory, which run on
    /// the default scheduler.
    /// </summary>
    private readonly TaskFactory mediaTaskFactory; // The task factory used on MediaEngine public methods.

    /// <summary>
    /// A thread lock to act as a massive lock around all public interface of the media engine, allows a more complex re-entrancy and precedence configuration.
    /// </summary>
    private readonly AutoReadWriteLock mediaLock = new();

    /// <summary>
    /// Surface Index lookups.
    /// </summary>
    private Dictionary<int, int> surfaceIndexMap = null;

    /// <summary>
    /// The cached list of Ai surface information. Locked by a bool because reads and writes are so few. 
    /// A read lock may lead to iterators being thread-unsafe.
    /// </summary>
    private List<AiSurfaceInformation> AiSurfaces = null;

    /// <summary>
    /// The cached list of surfaces currently in the project.
    /// </summary>
    public readonly Dictionary<int, GroupMediaInformation> groupInformation = new();

    #region thread locks
    // To prevent deadlock, avoid locking at the same time on both the media engine task queue, and simple locks where the other may be entering.
    // if possible only use the task to wrap locks around local branches.

    // Locks for surface cache
    // Used for Locking local surface cache updates when we need to sync the Ai cache.
    // Locked by lock( SurfaceCacheLock )
    private object SurfaceCacheLock = new();
    #endregion thread locks

    public MediaEngine(Kennel fido, DfeHubSink hubSink)
        : base(fido, hubSink)
    {
        // The assignments below make fido.SurfaceCacheManager and fido.GroupMediaInfoCache point
        // back at this instance. Calls such as this.fido.SurfaceCacheManager.TryGetSurfaceIndex
        // therefore reach the caches held in this class.
        this.fido = fido;

        // Self-instance attach
        fido.SurfaceCacheManager = this;
        fido.GroupMediaInfoCache = this;
        // The mapper keeps the control-function legend lookups. New clears it, and
        // UpdateLibraryControlFunctionLegendLookup and
        // UpdateLayerEffectControlFunctionLegendLookup rewrite it.
        fido.FixtureControlFunctionLegendMapper = new LayerControlFunctionLegendMapper(fido);

        fido.Database = DfeDatabase.Manager;
        // The undo manager is built over the same database manager that was just assigned to
        // fido.Database, cast to IDatabaseManager.
        fido.Undo = new UndoManager((IDatabaseManager)DfeDatabase.Manager);

        // Setup background task thread pool
        this.mediaTaskQueue = new QueuedTaskScheduler(Environment.ProcessorCount, "Media Engine Task Queue", true);

        // Attach the task factory
        this.mediaTaskFactory = new TaskFactory(this.mediaTaskQueue);
        // Runs after the fido hooks, the scheduler and the task factory have all been set up.
        base.Initialise();
    }

    public override void Dispose()
    {
        // The scheduler is disposed before base.Dispose runs.
        if (this.mediaTaskQueue != null)
        {
            this.mediaTaskQueue.Dispose();
            this.mediaTaskQueue = null;
        }

        base.Dispose();
    }

    public override void Initialise()
    {
        base.Initialise();
    }

    public override void New(string ownerDeviceId)
    {
        // The base reset runs first. Clearing the surface caches and the legend lookup map
        // afterwards means the next lookup rebuilds from the new show instead of reusing indices
        // from the previous one.
        base.New(ownerDeviceId);

        // Clear surface caches.
        this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
        this.fido.FixtureControlFunctionLegendMapper.ClearLookupMap();
    }

    public override void OnOwnerIdChange(string newOwnerId)
    {
        // A null or empty owner id gives up surface control and clears the output caches of every
        // AI sink. Any other owner id takes control through SetSurfaceLayerControlState with
        // UseOverlay.
        base.OnOwnerIdChange(newOwnerId);

        // If no owner i.e. doesn't have control of its outputs.
        if (string.IsNullOrEmpty(newOwnerId))
        {
            if (this.fido != null)
            {
                if (this.fido.MediaServer != null)
                {
                    // Passes -1 as the surface index. PostLoadDatabase makes the same call before
                    // it re-enables surfaces one index at a time.
                    this.fido.MediaServer.SetSurfaceControlState(-1, false);
                }
            }

            foreach (var sink in this.sinkOutputs.Where(o => o is AI.AIFadeOutputSink))
            {
                (sink as AI.AIFadeOutputSink).ClearLayerOutputCaches();
            }
        }
        else
        {
            // UseOverlay starts each AI sink's pulse thread and allows surface layer fade output.
            // The call takes the write lock synchronously on this thread.
            this.SetSurfaceLayerControlState(SurfaceLayerControlStates.UseOverlay);
        }
    }

    /// <summary>
    /// Aquires the lock and then calls the action.
    /// </summary>
    public Task WrapMediaWriteFaults(Action code)
    {
        // Starts on the default scheduler through Task.Factory rather than mediaTaskFactory. The
        // returned task completes only after the write lock has been released.
        return Task.Factory.StartNew(() =>
        {
            ExceptionHelper.WrapFaults(() =>
            {
                using (this.mediaLock.AutoWriteLock())
                {
                    code();
                }
            }, true);
        });
    }

    /// <summary>
    /// Aquires the lock and then calls the function.
    /// </summary>
    public Task<T> WrapMediaWriteFaults<T>(Func<T> code)
    {
        // The value returned by code is passed back through WrapFaults and becomes the task's
        // result. The write lock is released before the task completes.
        return Task<T>.Factory.StartNew(() =>
        {
            return ExceptionHelper.WrapFaults(() =>
            {
                using (this.mediaLock.AutoWriteLock())
                {
                    return code();
                }
            }, true);
        });
    }

    /// <summary>
    /// Aquires the lock and then calls the action.
    /// </summary>
    public void WrapMediaSynchronousWriteFaults(Action code)
    {
        // Blocks the calling thread until the exclusive write lock is free, then runs code inline.
        // Most synchronous public members such as DeleteSurface and the upload methods use this
        // wrapper.
        ExceptionHelper.WrapFaults(() =>
        {
            using (this.mediaLock.AutoWriteLock())
            {
                code();
            }
        }, true);
    }

    /// <summary>
    /// Aquires the lock and then calls the function.
    /// </summary>
    public T WrapMediaSynchronousWriteFaults<T>(Func<T> code)
    {
        // Same as the action form, but returns code's result to the caller once the write lock has
        // been released.
        return ExceptionHelper.WrapFaults(() =>
        {
            using (this.mediaLock.AutoWriteLock())
            {
                return code();
            }
        }, true);
    }

    /// <summary>
    /// Aquires the lock and then calls the action.
    /// </summary>
    public Task WrapMediaReadFaults(Action code)
    {
        // The only wrapper that queues its work on mediaTaskQueue, so GetAllSwatchInformation,
        // GetNdiPreviewInfo and GetMediaServerInfo run on the media engine's own workers under a
        // shared read lock.
        return this.mediaTaskFactory.StartNew(() =>
        {
            ExceptionHelper.WrapFaults(() =>
            {
                using (this.mediaLock.AutoReadLock())
                {
                    code();
                }
            }, true);
        });
    }

    /// <summary>
    /// Aquires the lock and then calls the function.
    /// </summary>
    public Task<T> WrapMediaReadFaults<T>(Func<T> code)
    {
        // Starts through Task<T>.Factory on the default scheduler, not through mediaTaskFactory,
        // and takes a shared read lock.
        return Task<T>.Factory.StartNew(() =>
        {
            return ExceptionHelper.WrapFaults(() =>
            {
                using (this.mediaLock.AutoReadLock())
                {
                    return code();
                }
            }, true);
        });
    }

    /// <summary>
    /// Aquires the lock and then calls the action.
    /// </summary>
    public void WrapMediaSynchronousReadFaults(Action code)
    {
        ExceptionHelper.WrapFaults(() =>
        {
            // Readers can overlap each other while holding this lock, but not a writer.
            // AcquirePixelSamples and GetAllSurfaceInformation rely on this.
            using (this.mediaLock.AutoReadLock())
            {
                code();
            }
        }, true);
    }

    /// <summary>
    /// Aquires the lock and then calls the function.
    /// </summary>
    public T WrapMediaSynchronousReadFaults<T>(Func<T> code)
    {
        return ExceptionHelper.WrapFaults(() =>
        {
            // Returns code's result after the read lock has been released.
            using (this.mediaLock.AutoReadLock())
            {
                return code();
            }
        }, true);
    }

    #region IGroupMediaInfoCache

    bool IGroupMediaInfoCache.TryGetGroupInfo(int groupId, out GroupMediaInformation info)
    {
        // Returns the cached GroupMediaInformation instance itself. Later changes that
        // CacheGroupInformation or UpdateActiveGroups make to its Locations or ActiveSurfaceEffect
        // are therefore visible through info.
        return this.groupInformation.TryGetValue(groupId, out info);
    }

    bool IGroupMediaInfoCache.TryGetGroupLocations(int groupId, out AcwFixtureLocation[] locations)
    {
        // Reports false and a null array when the group is not cached.
        locations = null;
        GroupMediaInformation info;
        if (!this.groupInformation.TryGetValue(groupId, out info))
        {
            return false;
        }

        // CacheGroupInformation always stores an array in Locations, so this cast holds for any
        // entry that went through it.
        locations = (AcwFixtureLocation[])info.Locations;
        return true;
    }
    #endregion IGroupMediaInfoCache

    #region IMediaEngine Members

    /// <summary>
    /// Sets the current cached view of groups.
    /// </summary>
    /// <param name="groups"></param>
    /// <returns></returns>
    public Task CacheGroupInformation(List<GroupMediaInformation> groups)
    {
        // Groups not yet cached are added as passed in. For groups already cached, the existing
        // object is kept and only its Locations are refreshed, so other fields of the incoming
        // info are not copied over. Locations come from the incoming info in both cases.
        return this.WrapMediaWriteFaults(() =>
        {
            foreach (GroupMediaInformation info in groups)
            {
                GroupMediaInformation cachedGroup;
                if (!this.groupInformation.TryGetValue(info.GroupId, out cachedGroup))
                {
                    cachedGroup = info;
                    this.groupInformation.Add(info.GroupId, info);
                }

                // For some reason the locations don't contain sub-locations so lets restore that.
                AcwFixtureLocation[] locations = info.Locations
                    .Union(
                        info
                            .Locations
                            .SelectMany(i => i.GetAbsoluteSubLocations())
                            .AsParallel())
                    .ToArray();

                // The stored array holds the top-level locations plus every absolute sub-location,
                // with duplicates removed by Union. For example, two fixtures with three
                // sub-locations each give up to eight entries. The sub-locations come from a
                // parallel query, so their order is not fixed.
                cachedGroup.Locations = locations;

                // When the recached group is the one shown in the fixture position overlay, the
                // selected-point bounds are pushed again. Unselected points are not resent because
                // false is passed.
                if (info.GroupId == FixturePositionOverlay_GroupId && fido != null && fido.MediaServer != null)
                {
                    UpdateFixturePositionOverlayLocal(false);
                }

                // On the Prism path the group's stream is stopped and then restarted with the new
                // location array. This happens only when the group's active surface resolves to a
                // known surface index.
                var prism = this.fido?.MediaServer as ITitanMediaPrismNegotiator;
                if (prism != null)
                {
                    if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(cachedGroup.ActiveSurfaceEffect.SurfaceId, out var surfaceIndex))
                    {
                        prism.StopPixelStream(info.GroupId);
                        prism.StartPixelStream(info.GroupId, surfaceIndex, locations);
                    }
                }
            }
        });
    }

    /// <summary>
    /// Clears the current cached view of groups.
    /// </summary>
    /// <returns></returns>
    public Task WipeCachedGroupInformation()
    {
        return this.WrapMediaWriteFaults(() =>
        {
            // Empties the cache only. Pixel streams and subscriptions started for these groups are
            // left as they are.
            this.groupInformation.Clear();
        });
    }

    /// <summary>
    /// Sets the current cached view of what surface is rendering on that group.
    /// </summary>
    /// <param name="groupToSurfaceEffect"></param>
    /// <returns></returns>
    public Task UpdateActiveGroups(IDictionary<int, SurfaceEffectState> groupToSurfaceEffect)
    {
        // Handles three cases for each cached group. If the group's effect is unchanged, nothing
        // happens. If it changed, the old stream or subscription is torn down, the effect is
        // marked empty, and the new one is started if its surface is known. If the group is absent
        // from groupToSurfaceEffect, it is torn down and left empty. Keys with no cached group are
        // ignored.
        return this.WrapMediaWriteFaults(() =>
        {
            foreach (GroupMediaInformation info in this.groupInformation.Values)
            {
                if (groupToSurfaceEffect.TryGetValue(info.GroupId, out SurfaceEffectState effectState))
                {
                    if (!effectState.Equals(info.ActiveSurfaceEffect))
                    {
                        // The old surface index is looked up from ActiveSurfaceEffect before it is
                        // overwritten. An old surface with no known index skips the teardown.
                        if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(info.ActiveSurfaceEffect.SurfaceId, out var surfaceIndex))
                        {
                            var prism = this.fido?.MediaServer as ITitanMediaPrismNegotiator;
                            if (prism != null)
                            {
                                prism.StopPixelStream(info.GroupId);
                            }
                            else
                            {
                                this.fido.MediaServer.UnsubscribeFromSurfacePixelData(surfaceIndex);
                            }
                        }

                        info.ActiveSurfaceEffect = SurfaceEffectState.Empty;// Mark as empty before we setup the new effect so no-one trys to use it.

                        // Example: group 5 moves to an effect on surface 12. The stream for group
                        // 5, or the subscription on the old surface's index, is stopped first. If
                        // 12 maps to index 3, the new effect is stored and streaming starts on
                        // index 3. Otherwise the group stays Empty.
                        if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(effectState.SurfaceId, out var surfaceIndex2))
                        {
                            info.ActiveSurfaceEffect = effectState;

                            var prism = this.fido?.MediaServer as ITitanMediaPrismNegotiator;
                            if (prism != null)
                            {
                                // Prism gets the group's own locations to sample. The non-Prism
                                // path subscribes to the whole surface by index, and
                                // FillEffectClocks reads the pixels later.
                                prism.StartPixelStream(info.GroupId, surfaceIndex2, info.Locations.ToArray());
                            }
                            else
                            {
                                this.fido.MediaServer.SubscribeToSurfacePixelData(surfaceIndex2);
                            }
                        }
                    }
                }
                else // Not on any surface. Cleanup.
                {
                    // Teardown mirrors the changed-effect branch, but no new effect is set up and
                    // the group ends up Empty.
                    if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(info.ActiveSurfaceEffect.SurfaceId, out var surfaceIndex))
                    {
                        var prism = this.fido?.MediaServer as ITitanMediaPrismNegotiator;
                        if (prism != null)
                        {
                            prism.StopPixelStream(info.GroupId);
                        }
                        else
                        {
                            this.fido.MediaServer.UnsubscribeFromSurfacePixelData(surfaceIndex);
                        }
                    }

                    info.ActiveSurfaceEffect = SurfaceEffectState.Empty;
                }
            }
        });
    }

    /// <summary>
    /// Runs without mediaLock. Returns the media server's result from NewShow, or false when there
    /// is no fido or media server. The Ai surface caches are cleared only after the new show
    /// exists.
    /// </summary>
    public bool WipeCurrentShow()
    {
        if (this.fido != null)
        {
            if (this.fido.MediaServer != null)
            {
                // Reset show.
                var response = this.fido.MediaServer.NewShow("Unnamed Show");

                // Clear caches.
                this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();

                return response;
            }
        }

        return false;
    }

    public void SaveCurrentProject(bool autoSave)
    {
        // Uses WrapFaultsNoLock rather than a WrapMedia wrapper. A failed save is logged as an
        // error and not thrown to the caller.
        this.WrapFaultsNoLock(() =>
        {
            if (this.fido != null)
            {
                if (this.fido.MediaServer != null)
                {
                    if (!this.fido.MediaServer.SaveCurrentProject(autoSave))
                    {
                        ExceptionHelper.LogError(new InvalidOperationException("Failed to save the current Ai project."));
                    }
                }
            }
        }, false);
    }

    public bool SetSurfaceLayerControlState(SurfaceLayerControlStates layerControlState)
    {
        // Returns true whenever the media server exists, even if there are no AI sinks. Values not
        // listed in the switch fall to the UseOverlay behaviour.
        return this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.fido != null)
            {
                if (this.fido.MediaServer != null)
                {
                    // Switch on state flags.
                    foreach (var aiSink in this.sinkOutputs.Where(o => o is AI.AIFadeOutputSink))
                    {
                        switch (layerControlState)
                        {
                            // Blocked and UseContent both stop the pulse thread and differ only in
                            // BlockSurfaceLayerFadeOutput. UseOverlay is the only state that
                            // starts the pulse thread.
                            case SurfaceLayerControlStates.Blocked: // The media engine is no longer in control of the content on any of the surfaces.
                                (aiSink as AI.AIFadeOutputSink).StopPulseThread();
                                (aiSink as AI.AIFadeOutputSink).BlockSurfaceLayerFadeOutput = true;
                                break;

                            case SurfaceLayerControlStates.UseContent: // The media engine is in control of the content, but Ai is expected to use the content as is.
                                (aiSink as AI.AIFadeOutputSink).StopPulseThread();
                                (aiSink as AI.AIFadeOutputSink).BlockSurfaceLayerFadeOutput = false;
                                break;

                            case SurfaceLayerControlStates.UseOverlay: // The media engine is in control of the content, and Ai is expected to overlay the Titan properties provided.
                            default:
                                (aiSink as AI.AIFadeOutputSink).StartPulseThread();
                                (aiSink as AI.AIFadeOutputSink).BlockSurfaceLayerFadeOutput = false;
                                break;
                        }
                    }

                    return true;
                }
            }

            return false;
        });
    }

    public void GenerateSurfaceIndexCache()
    {
        // Monitor locks can be re-entered by the same thread. The nested GenerateAiSurfaceCache
        // call and calls from TryGetSurfaceIndex therefore do not block on SurfaceCacheLock.
        lock (this.SurfaceCacheLock)
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // Ensure the Ai surface cache exists.
                if (this.AiSurfaces == null)
                {
                    this.GenerateAiSurfaceCache();
                }

                if (this.AiSurfaces != null)
                {
                    // If the Ai list could not be filled, this point is not reached and the
                    // previous map stays, which is null after a clear. Surfaces with a TitanId of
                    // 0 or below are left out.
                    this.surfaceIndexMap = new Dictionary<int, int>();

                    foreach (AiSurfaceInformation v in this.AiSurfaces.Where(s => s.TitanId > 0))
                    {
                        // The first surface with a given TitanId wins. For example, surfaces
                        // (index 0, TitanId 7), (index 1, TitanId 0) and (index 2, TitanId 7) give
                        // the map {7: 0}. Index 1 is skipped and index 2 is only logged.
                        if (this.surfaceIndexMap.ContainsKey(v.TitanId))
                        {
                            ExceptionHelper.LogError(new InvalidOperationException($"Ai has more than one surface referencing a single TitanId {v.TitanId}."));
                        }
                        else
                        {
                            this.surfaceIndexMap[v.TitanId] = v.SurfaceIndex;
                        }
                    }
                }
            }
        }
    }

    public void GenerateAiSurfaceCache()
    {
        lock (this.SurfaceCacheLock)
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // A new list is filled each time rather than reusing the old one, so callers still
                // holding the previous list from GetAllAiSurfaceInformation are not changed under
                // them.
                this.AiSurfaces = new List<AiSurfaceInformation>();
                if (!this.fido.MediaServer.FillAiSurfaceInformation(ref this.AiSurfaces))
                {
                    // On failure the field goes back to null, so the next access tries the media
                    // server again instead of using a partial list.
                    this.AiSurfaces = null;
                }
            }
        }
    }

    public void ClearAiSurfaceCaches()
    {
        lock (this.SurfaceCacheLock)
        {
            // Both caches are dropped together, and the next surface query rebuilds them lazily.
            // Methods that change surfaces call this afterwards.
            this.AiSurfaces = null;
            this.surfaceIndexMap = null;
        }
    }

    /// <summary>
    /// Returns true if this surface is known to exist, if not returns false and the surface index is negative.
    /// </summary>
    /// <param name="surfaceTitanId"></param>
    /// <returns></returns>
    public bool TryGetSurfaceIndex(int surfaceTitanId, out int surfaceIndex)
    {
        lock (this.SurfaceCacheLock)
        {
            // -1 stays only when no map could be built. When the map exists but does not contain
            // the id, TryGetValue sets surfaceIndex to 0 and returns false.
            surfaceIndex = -1;

            // Ensure the Ai surface cache exists.
            if (this.surfaceIndexMap == null)
            {
                this.GenerateSurfaceIndexCache();
            }

            if (this.surfaceIndexMap != null)
            {
                return this.surfaceIndexMap.TryGetValue(surfaceTitanId, out surfaceIndex);
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true if this surface is known to exist, if not returns false.
    /// </summary>
    /// <param name="surfaceTitanId"></param>
    /// <returns></returns>
    public bool DoesSurfaceExist(int surfaceTitanId)
    {
        lock (this.SurfaceCacheLock)
        {
            // Ensure the Ai surface cache exists.
            if (this.surfaceIndexMap == null)
            {
                this.GenerateSurfaceIndexCache();
            }

            if (this.surfaceIndexMap != null)
            {
                // TitanIds of 0 or below are never added to the map, so they always report false
                // here.
                return this.surfaceIndexMap.ContainsKey(surfaceTitanId);
            }
        }

        return false;
    }

    /// <summary>
    /// Returns an enumeration of existing Ai surface information.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<AiSurfaceInformation> GetAllAiSurfaceInformation()
    {
        lock (this.SurfaceCacheLock)
        {
            if (this.AiSurfaces == null)
            {
                this.GenerateAiSurfaceCache();
            }

            // Returns the cached list itself, or a new empty list when the media server could not
            // supply one. The caller enumerates it after SurfaceCacheLock has been released.
            return this.AiSurfaces != null ? this.AiSurfaces : new List<AiSurfaceInformation>();
        }
    }

    /// <summary>
    /// Returns the count of existing Ai surface.
    /// </summary>
    /// <returns></returns>
    public int GetAiSurfaceCount()
    {
        lock (this.SurfaceCacheLock)
        {
            if (this.AiSurfaces == null)
            {
                this.GenerateAiSurfaceCache();
            }

            // Gives 0 both for no surfaces and for a failed fill.
            return this.AiSurfaces != null ? this.AiSurfaces.Count : 0;
        }
    }

    /// <summary>
    /// Gets the TitanMedia information about each surface.
    /// </summary>
    /// <returns></returns>
    public IEnumerable<AiSurfaceInformation> GetAllSurfaceInformation()
    {
        return this.WrapMediaSynchronousReadFaults(() =>
        {
            // Goes through fido.SurfaceCacheManager, which is this instance, and holds a read lock
            // around the lazy rebuild.
            return this.fido.SurfaceCacheManager.GetAllAiSurfaceInformation();
        });
    }

    /// <summary>
    /// Synchronises the TitanMedia surface properties and the Ai surfaces. 
    /// If createUnmatched is true, surfaces with no Ai counterpart are created if possible.
    /// Returns a list of ids of unmatched TitanMedia surface which were not (or could not be) created.
    /// </summary>
    /// <param name="titanSurfaces"></param>
    /// <param name="createUnmatched"></param>
    /// <returns></returns>
    public IEnumerable<int> SyncTitanSurfaces(IEnumerable<TitanSurfaceDescription> titanSurfaces, bool createUnmatched)
    {
        // Runs in two passes. First, each defined Titan surface with no Ai surface carrying its
        // TitanId is created if allowed, and otherwise reported. Then properties are applied to
        // every described surface. Example: Titan surfaces 1, 2 and 3, where 3 is Undefined, and
        // Ai holds TitanId 1. With createUnmatched false the result is [2].
        return this.WrapMediaSynchronousWriteFaults(() =>
        {
            List<int> unmatched = new();

            if (this.fido != null && this.fido.MediaServer != null)
            {
                IEnumerable<AiSurfaceInformation> aiSurfaces = this.fido.SurfaceCacheManager.GetAllAiSurfaceInformation();

                foreach (TitanSurfaceDescription titanSurface in titanSurfaces.Where(s => s.SurfaceType != TitanSurfaceType.Undefined))
                {
                    // Matching is done against the list fetched before any surface is created in
                    // this loop.
                    var aiSurface = aiSurfaces.FirstOrDefault(s => s.TitanId == titanSurface.Id);

                    if (aiSurface == null)
                    {
                        if (!createUnmatched || !this.fido.MediaServer.CreateSurface(titanSurface.SurfaceType, titanSurface.Id))
                        {
                            unmatched.Add(titanSurface.Id);
                        }
                    }
                }

                // Clearing here makes the property pass look surfaces up in a freshly built map,
                // so a surface that now carries a TitanId after creation can be found. Undefined
                // surfaces are also passed to SetSurfacePropertiesLocal.
                this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
                foreach (TitanSurfaceDescription titanSurface in titanSurfaces)
                {
                    this.SetSurfacePropertiesLocal(titanSurface);
                }

                // Recache all the surface information.
                this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
            }

            return unmatched;
        });
    }

    /// <summary>
    /// Deletes the surface with the given TitanMedia id.
    /// Returns true if successful, if it does not exist or cannot be deleted  it returns false.
    /// </summary>
    /// <param name="surfaceId"></param>
    /// <returns></returns>
    public bool DeleteSurface(int surfaceId)
    {
        return this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // An unknown TitanId or a failed delete returns false without clearing the caches.
                if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(surfaceId, out var idx))
                {
                    if (this.fido.MediaServer.DeleteSurface(idx))
                    {
                        this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
                        return true;
                    }
                }
            }

            return false;
        });
    }

    /// <summary>
    /// Set a single TitanMedia surface property on the Ai surface with the given id.
    /// If the surface does not exist or cannot be modified, the call invalid and no exception is thrown.
    /// </summary>
    /// <param name="surfaceId"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public Task SetSurfaceProperty(int surfaceId, TitanProperty<TitanSurfaceProperties> value)
    {
        // Does nothing when the TitanId has no surface index. The Layers key and unknown keys log
        // a warning and return before the caches are cleared. The other keys log on failure and
        // clear the caches either way.
        return this.WrapMediaWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                bool success = false;
                if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(surfaceId, out var surfaceIndex))
                {
                    switch (value.PropertyId.Key)
                    {
                        case nameof(TitanSurfaceProperties.Id):
                            {
                                // Value is cast directly, so for this key it must hold a boxed
                                // int.
                                var newTitanId = (int)value.Value;

                                // Remove the old TitanId from any other surfaces.
                                var existing = this.fido.SurfaceCacheManager.GetAllAiSurfaceInformation().Where(s => s.TitanId == newTitanId);
                                foreach (AiSurfaceInformation ai in existing)
                                {
                                    // First sets the TitanId to 0 on every surface that already
                                    // uses the new id, possibly including this one. This keeps the
                                    // id on one surface only, which GenerateSurfaceIndexCache
                                    // expects and logs against otherwise.
                                    _ = this.fido.MediaServer.SetSurfaceTitanId(ai.SurfaceIndex, 0);
                                }

                                success = this.fido.MediaServer.SetSurfaceTitanId(surfaceIndex, newTitanId);
                                break;
                            }

                        case nameof(TitanSurfaceProperties.Legend):
                            success = this.fido.MediaServer.SetSurfaceName(surfaceIndex, (string)value.Value);
                            break;

                        case nameof(TitanSurfaceProperties.Layers):
                            // We can't set a list of TitanMedia layers without an ArtNet channel patch given an id. 
                            // You could implement a way to drop the reference when patching existing layers to new ones, 
                            // or check if the layer is currently being used and leave it alone, but this can cause unintended side effects.
                            ExceptionHelper.LogWarning(new InvalidOperationException("SetSurfaceProperty should not be used to set the layers."));
                            return;

                        case nameof(TitanSurfaceProperties.LayerRenderOrder):
                            success = this.fido.MediaServer.SetLayerRenderOrder(surfaceIndex, (bool)value.Value);
                            break;

                        case nameof(TitanSurfaceProperties.CanvasResolution):
                            // The boxed value must be a System.Drawing.Size, and its width and
                            // height are passed separately.
                            Size resolution = (Size)value.Value;
                            success = this.fido.MediaServer.SetSurfaceCanvasResolution(surfaceIndex, resolution.Width, resolution.Height);
                            break;

                        default:
                            ExceptionHelper.LogWarning(new InvalidOperationException($"The surface property '{value.PropertyId}' does not exist."));
                            return;
                    }

                    if (!success)
                    {
                        ExceptionHelper.LogError(new InvalidOperationException($"Failed to set {value.PropertyId} on surface {surfaceId}:{surfaceIndex}."));
                    }

                    this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
                }
            }
        });
    }

    /// <summary>
    /// Takes the surface index first and the TitanId second. Results from the media server are
    /// discarded, so a failed assignment is neither logged nor reported.
    /// </summary>
    public Task SetSurfaceTitanId(int surfaceIndex, int surfaceId)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // Remove the old TitanId from any other surfaces.
                var existing = this.fido.SurfaceCacheManager.GetAllAiSurfaceInformation().Where(s => s.TitanId == surfaceId);
                foreach (AiSurfaceInformation ai in existing)
                {
                    _ = this.fido.MediaServer.SetSurfaceTitanId(ai.SurfaceIndex, 0);
                }

                _ = this.fido.MediaServer.SetSurfaceTitanId(surfaceIndex, surfaceId);
                this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
            }
        });
    }

    /// <summary>
    /// The keys are TitanIds and the values are surface indices. All conflicting ids are cleared
    /// before any is assigned, so a later clear cannot undo an earlier assignment. Example: {4: 0,
    /// 9: 2} sets every surface holding 4 or 9 to 0, then gives index 0 TitanId 4 and index 2
    /// TitanId 9.
    /// </summary>
    public Task SetSurfaceTitanIds(Dictionary<int, int> surfaceIdToIndex)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // Remove the old TitanIds from any other surfaces.
                var existing = this.fido.SurfaceCacheManager.GetAllAiSurfaceInformation().Where(s => surfaceIdToIndex.ContainsKey(s.TitanId));
                foreach (AiSurfaceInformation ai in existing)
                {
                    _ = this.fido.MediaServer.SetSurfaceTitanId(ai.SurfaceIndex, 0);
                }

                foreach (KeyValuePair<int, int> v in surfaceIdToIndex)
                {
                    _ = this.fido.MediaServer.SetSurfaceTitanId(v.Value, v.Key);
                }

                this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
            }
        });
    }

    /// <summary>
    /// Set a set of TitanMedia properties for a collection of surfaces.
    /// This assumes TitanMedia surface Id's are immutable, and matches Ai surfaces based on that.
    /// If there is no matching predefined surface in Ai, its is skipped - and no exception is thrown.
    /// </summary>
    /// <param name="surfaceDescriptions"></param>
    public Task SetAllSurfaceProperties(IEnumerable<TitanSurfaceDescription> surfaceDescriptions)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            foreach (TitanSurfaceDescription description in surfaceDescriptions)
            {
                this.SetSurfacePropertiesLocal(description);
            }

            // The caches are cleared once after the whole batch. Each description in the batch is
            // still resolved against the map from before the batch started.
            this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
        });
    }

    /// <summary>
    /// Set a set of TitanMedia properties for an Ai surface.
    /// This assumes TitanMedia surface Id's are immutable, and matches Ai surfaces based on that.
    /// If there is no matching predefined surface in Ai, the call is invalid.
    /// </summary>
    /// <param name="surfaceDescription"></param>
    public Task SetSurfaceProperties(TitanSurfaceDescription surfaceDescription)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            this.SetSurfacePropertiesLocal(surfaceDescription);
            this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
        });
    }

    /// <summary>
    /// Finds the surface by the description's TitanId, so only surfaces that already carry that id
    /// are updated, and setting the TitanId again writes the same value. Each property is set on
    /// its own, and a failure is logged without stopping the rest. Callers clear the caches
    /// afterwards.
    /// </summary>
    private void SetSurfacePropertiesLocal(TitanSurfaceDescription surfaceDescription)
    {
        if (this.fido != null && this.fido.MediaServer != null)
        {
            if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(surfaceDescription.Id, out var surfaceIndex))
            {
                if (!this.fido.MediaServer.SetSurfaceTitanId(surfaceIndex, surfaceDescription.Id))
                {
                    ExceptionHelper.LogError(new InvalidOperationException($"Failed to set TitanId on surface {surfaceDescription.Id}:{surfaceIndex}."));
                }

                if (!this.fido.MediaServer.SetSurfaceName(surfaceIndex, surfaceDescription.Name))
                {
                    ExceptionHelper.LogError(new InvalidOperationException($"Failed to set Name on surface {surfaceDescription.Id}:{surfaceIndex}."));
                }

                var currentLayerCount = 0;
                // If the layer count cannot be read, MatchTitanLayerCountInAi is skipped because
                // of short-circuit evaluation, and the same layer error is logged.
                if (!this.fido.MediaServer.GetSurfaceLayerCount(surfaceIndex, ref currentLayerCount) ||
                    !this.MatchTitanLayerCountInAi(surfaceIndex, surfaceDescription.Layers.Count, currentLayerCount))
                {
                    ExceptionHelper.LogError(new InvalidOperationException($"Failed to set the layers on surface {surfaceDescription.Id}:{surfaceIndex}."));
                }

                if (!this.fido.MediaServer.SetLayerRenderOrder(surfaceIndex, surfaceDescription.LayerRenderOrder))
                {
                    ExceptionHelper.LogError(new InvalidOperationException($"Failed to set LayerRenderOrder on surface {surfaceDescription.Id}:{surfaceIndex}."));
                }

                if (!this.fido.MediaServer.SetSurfaceCanvasResolution(surfaceIndex, surfaceDescription.CanvasResolution.Width, surfaceDescription.CanvasResolution.Height))
                {
                    ExceptionHelper.LogError(new InvalidOperationException($"Failed to set CanvasResolution on surface {surfaceDescription.Id}:{surfaceIndex}."));
                }
            }
        }
    }

    public Task UpdateSurfaceOutputs(int surfaceId, List<int> outputs)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            // The Ai list is built directly if absent, because the connected outputs are read from
            // it below.
            if (this.AiSurfaces == null)
            {
                this.fido.SurfaceCacheManager.GenerateAiSurfaceCache();
            }

            if (this.fido?.MediaServer == null || this.AiSurfaces == null || !this.fido.SurfaceCacheManager.TryGetSurfaceIndex(surfaceId, out int surfaceIndex))
            {
                return;
            }

            AiSurfaceInformation? surfaceInformation = null;
            lock (this.SurfaceCacheLock)
            {
                // Finds the entry by surface index rather than TitanId, under SurfaceCacheLock.
                surfaceInformation = this.AiSurfaces.FirstOrDefault(m => m.SurfaceIndex == surfaceIndex);
            }

            if (surfaceInformation == null)
            {
                return;
            }

            // The check ignores order. For example, connected [1, 2] with outputs [2, 1] leaves
            // the media server untouched.
            if (surfaceInformation.ConnectedOutputs.Count == outputs.Count && !surfaceInformation.ConnectedOutputs.Except(outputs).Any())
            {
                return;
            }

            _ = this.fido.MediaServer.UpdateSurfaceOutputs(surfaceIndex, outputs.ToList());

            // Recache all the surface information.
            this.fido.SurfaceCacheManager.GenerateAiSurfaceCache();
        });
    }

    #region Fixture Controls
    protected override bool IsAddressOnThisNode(DmxLineKey key)
    {
        // Only addresses on the TitanMedia control output belong to this node.
        return key.Output == ControlOutputSink.TitanMedia;
    }

    protected override bool IsSurfaceValidOnThisNode(SurfaceLayerKey surfaceKey)
    {
        // A surface counts as valid only if its TitanId currently resolves to an Ai surface index.
        return this.fido.SurfaceCacheManager.DoesSurfaceExist(surfaceKey.SurfaceId);
    }

    private Fixture GetLayer(int layerId)
    {
        // Layers are fixtures in fido.FixtureStore. This overload looks one up by fixture id.
        return this.fido.FixtureStore.GetFixture(layerId);
    }

    private Fixture GetLayer(SurfaceLayerKey key)
    {
        // Returns the first fixture whose SurfaceLayerKey equals the key, or null if none does.
        return this.fido.FixtureStore.FirstOrDefault(f => f.SurfaceLayerKey == key);
    }

    /// <summary>
    /// Matches the number of layers in Ai and Titan.
    /// </summary>
    /// <param name="surfaceIndex"></param>
    /// <param name="titanLayerCount"></param>
    /// <param name="aiLayerCount"></param>
    /// <returns></returns>
    private bool MatchTitanLayerCountInAi(int surfaceIndex, int titanLayerCount, int aiLayerCount)
    {
        // Equal counts make no media server call and return true.
        var success = true;

        if (titanLayerCount > aiLayerCount)
        {
            var layersToAdd = titanLayerCount - aiLayerCount;
            // Layers are added at the end. For example, Titan 6 and Ai 4 creates 2 layers.
            success = this.fido.MediaServer.CreateSurfaceLayers(surfaceIndex, layersToAdd);
        }
        else if (titanLayerCount < aiLayerCount)
        {
            var layersToRemove = aiLayerCount - titanLayerCount;
            // The deletion starts at index titanLayerCount, which removes the tail. For example,
            // Titan 3 and Ai 5 deletes 2 layers starting at index 3, so layers 3 and 4 go.
            success = this.fido.MediaServer.DeleteSurfaceLayers(surfaceIndex, aiLayerCount - layersToRemove, layersToRemove);
        }

        if (!success)
        {
            ExceptionHelper.LogError(new InvalidOperationException($"Failed to match the layer count in Ai for surface {surfaceIndex}."));
        }

        return success;
    }

    /// <summary>
    /// Implements just the deletion of the fixture instancing and addressing on the media server.
    /// </summary>
    /// <param name="fix"></param>
    protected override void DeleteFixtureLocal(Fixture fix)
    {
        // The Ai layer at the fixture's layer index is deleted before the base removes the
        // fixture. This is skipped for an empty key, a missing media server or an unknown surface.
        if (!fix.SurfaceLayerKey.IsEmpty && this.fido.MediaServer != null)
        {
            if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(fix.SurfaceLayerKey.SurfaceId, out var surface))
            {
                this.fido.MediaServer.DeleteSurfaceLayer(surface, fix.SurfaceLayerKey.LayerIndex);
            }
        }

        base.DeleteFixtureLocal(fix);
    }

    protected override void PatchFixturesLocal(IEnumerable<PatchFixtureInformation> fixturesToPatch, AcwInternalPaletteInformation sharedPaletteInformation)
    {
        // The base patches first. The surface is then taken from the first fixture in the batch,
        // and its Ai layer count is matched to that batch's highest LayerIndex + 1.
        base.PatchFixturesLocal(fixturesToPatch, sharedPaletteInformation);

        var surfaceId = fixturesToPatch.First().SurfaceLayerKey.SurfaceId;
        var surfaceIndex = 0;
        if (this.fido != null && this.fido.MediaServer != null)
        {
            if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(surfaceId, out surfaceIndex))
            {
                var aiLayers = 0;
                if (this.fido.MediaServer.GetSurfaceLayerCount(surfaceIndex, ref aiLayers))
                {
                    // The target count can also shrink the surface. For example, a batch with
                    // layers 0–2 gives a target of 3, so an Ai surface with 5 layers loses layers
                    // 3 and 4.
                    this.MatchTitanLayerCountInAi(surfaceIndex, fixturesToPatch.Max(i => i.SurfaceLayerKey.LayerIndex) + 1, aiLayers);
                }

                // Surface control is enabled whenever the surface is known, even if the layer
                // count could not be read.
                this.fido.MediaServer.SetSurfaceControlState(surfaceIndex, true);
            }
        }
    }

    #endregion Fixture Controls

    /// <summary>
    /// Sets the state of NDI overlay on a graphic.
    /// </summary>
    /// <param name="streamName"></param>
    /// <param name="activate"></param>
    /// <returns></returns>
    public Task ToggleSampleRegionNDIOverlay(string streamName, bool activate)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // The media server's result is not checked or reported.
                this.fido.MediaServer.ToggleSampleRegionNDIOverlay(streamName, activate);
            }
        });
    }

    /// <summary>
    /// Sets the state of Sample Point NDI overlay on a graphic.
    /// </summary>
    /// <param name="surfaceId"></param>
    /// <param name="activate"></param>
    /// <returns></returns>
    public bool ToggleFixturePositionOverlay(int surfaceId, bool activate)
    {
        // Returns true only if the surface is known and the media server accepts the toggle.
        // Turning the overlay on also pushes the current selected bounds and unselected points.
        return this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(surfaceId, out int surfaceIndex))
                {
                    if (this.fido.MediaServer.ToggleSamplePointOverlay(surfaceIndex, activate))
                    {
                        if (activate)
                        {
                            this.UpdateFixturePositionOverlayLocal(true);
                        }

                        return true;
                    }
                }
            }

            return false;
        });
    }

    public Task UpdateFixturePositionOverlay(int groupId, IEnumerable<int> selectedFixtureIds)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            if (fido != null && fido.MediaServer != null)
            {
                // The group and selection are stored so that CacheGroupInformation can refresh the
                // overlay when this group is recached. A null selection becomes an empty set.
                this.FixturePositionOverlay_GroupId = groupId;
                this.FixturePositionOverlay_SelectedFixtureIds = selectedFixtureIds == null ? new() : new HashSet<int>(selectedFixtureIds);
                UpdateFixturePositionOverlayLocal(true);
            }
        });
    }

    /// <summary>
    /// Callers check fido.MediaServer before calling. If the overlay group is not cached, nothing
    /// is sent.
    /// </summary>
    private void UpdateFixturePositionOverlayLocal(bool updateUnselected)
    {
        if (this.groupInformation != null)
        {
            if (this.groupInformation.TryGetValue(this.FixturePositionOverlay_GroupId, out GroupMediaInformation cachedGroup))
            {
                List<AcwFixtureLocation> selectedLocations = new();
                List<AcwFixtureLocation> unselectedLocations = new();

                // These start at the opposite extremes, so the first selected location sets all
                // four. For example, selected points (1, 2) and (4, 0) give a min of (1, 0) and a
                // max of (4, 2). With nothing selected the extremes are sent unchanged.
                double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;

                foreach (AcwFixtureLocation location in cachedGroup.Locations)
                {
                    if (this.FixturePositionOverlay_SelectedFixtureIds.Contains(location.Id))
                    {
                        selectedLocations.Add(location);

                        if (location.XPosition < minX)
                        {
                            minX = location.XPosition;
                        }
                        if (location.YPosition < minY)
                        {
                            minY = location.YPosition;
                        }
                        if (location.XPosition > maxX)
                        {
                            maxX = location.XPosition;
                        }
                        if (location.YPosition > maxY)
                        {
                            maxY = location.YPosition;
                        }
                    }
                    else if (updateUnselected)
                    {
                        // Unselected points are collected only when they are going to be sent.
                        unselectedLocations.Add(location);
                    }
                }

                fido.MediaServer.UpdateSelectedPoints(minX, minY, maxX, maxY);

                if (updateUnselected)
                {
                    fido.MediaServer.UpdateUnselectedPoints(unselectedLocations);
                }
            }
        }
    }

    public Task SetLayerSpeedSource(int layerId, AcwMaster master)
    {
        // Uses the base WrapWriteFaults rather than mediaLock. An unknown layer id is ignored.
        return this.WrapWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                var layer = this.GetLayer(layerId);
                if (layer == null)
                {
                    return;
                }

                layer.SpeedSource = master;
            }
        }, false);
    }

    /// <summary>
    /// The local directory where thumbnails are stored.
    /// </summary>
    private readonly string ThumbnailDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TitanThumbnails");

    private AiSwatchInformation CreateSwatchInfoWithMetadata(int bankIndex, int fileIndex)
    {
        // Returns null when the metadata cannot be read or the file has a negative channel. Those
        // entries are then left out by the callers.
        var bankName = string.Empty;
        var fileArtNetChannel = -1;
        var filename = string.Empty;
        var swatchState = 0;

        if (!this.fido.MediaServer.GetFileMetadata(bankIndex, fileIndex, ref bankName, ref fileArtNetChannel, ref filename,
            ref swatchState))
        {
            return null;
        }

        // If channel is negative this file is not loaded.
        if (fileArtNetChannel < 0)
        {
            return null;
        }

        // An empty bank name falls back to the bank index, and an empty filename falls back to the
        // channel number. A path is reduced to its file name.
        if (string.IsNullOrEmpty(bankName))
        {
            bankName = bankIndex.ToString();
        }

        if (string.IsNullOrEmpty(filename))
        {
            filename = fileArtNetChannel.ToString();
        }
        else
        {
            filename = Path.GetFileName(filename);
        }

        var information = new AiSwatchInformation
        {
            BankIndex = bankIndex,
            BankName = bankName,
            FileArtNetChannel = fileArtNetChannel,
            Filename = filename,
            SwatchState = (AcwSwatchState)swatchState
        };

        // Ignore invalid media.
        if (information.SwatchState != AcwSwatchState.Ready)
        {
            // Media that is not Ready is returned with its metadata but without a swatch graphic.
            return information;
        }

        // Try get sample data for the given bank and file.
        string thumbnailPath = null;
        // Prism reports the thumbnail path itself. The other media server only writes the file, so
        // the path is built below.
        if (this.fido.MediaServer is ITitanMediaPrismNegotiator prism)
        {
            if (!prism.GenerateThumbnail(bankIndex, fileIndex, 100, 100, out thumbnailPath))
            {
                ExceptionHelper.LogError(new InvalidOperationException($"Failed to generate thumbnail for file {information.Filename} in bank {bankIndex}. " +
                    "Prism returned with an error."));
                return information;
            }
        }
        else
        {
            if (!this.fido.MediaServer.GenerateThumbnail(bankIndex, fileIndex, 100, 100))
            {
                ExceptionHelper.LogError(new InvalidOperationException($"Failed to generate thumbnail for file {information.Filename} in bank {bankIndex}. " +
                    "Ai returned with an error."));
                return information;
            }
        }

        // Default name based on convention.
        if (string.IsNullOrEmpty(thumbnailPath))
        {
            // Example: bank 2, channel 15 gives "2_15.png" in ThumbnailDirectory. If the path does
            // not exist, the information is returned without a swatch.
            thumbnailPath = Path.Combine(this.ThumbnailDirectory, $"{bankIndex}_{information.FileArtNetChannel}.png");
        }

        if (!File.Exists(thumbnailPath))
        {
            return information;
        }

        AcwGraphic swatch = new();
        using (MemoryStream destination = new())
        {
            // The whole thumbnail is read into a byte array for swatch.Data.
            using (FileStream stream = new(thumbnailPath, FileMode.Open, FileAccess.Read))
            {
                stream.CopyTo(destination);
                swatch.Data = destination.ToArray();
            }
        }

        // Write an approximate GUID.
        int i = swatch.Data.Length / 2;
        // The id is derived from the data rather than stored. It packs the bank index, the low and
        // high 16 bits of the channel, the four bytes of the data length, and the four bytes
        // starting at the middle of the data. Example: bank 2, channel 15 and 1000 bytes give
        // fields 2, 15 and 0, then length bytes 0xE8, 0x03, 0, 0, then Data[500..503].
        string guid = new Guid(
            (int)information.BankIndex,
            (short)information.FileArtNetChannel,
            (short)(information.FileArtNetChannel >> 16),
            (byte)swatch.Data.Length,
            (byte)(swatch.Data.Length >> 8),
            (byte)(swatch.Data.Length >> 16),
            (byte)(swatch.Data.Length >> 24),
            swatch.Data[i++],
            swatch.Data[i++],
            swatch.Data[i++],
            swatch.Data[i++]).ToString();

        // Assign the mock id.
        swatch.Id = new AcwGraphicId(guid);

        // Assign the graphic to the information.
        information.Swatch = swatch;

        return information;
    }

    public Task<AiSwatchInformationCollection> GetAllSwatchInformation()
    {
        // Runs on mediaTaskQueue under a read lock. Each bank gives either one entry per loaded
        // file or a single "No Media" placeholder. If the bank count fails, Swatches is an empty
        // list.
        return this.WrapMediaReadFaults(() =>
        {
            var infoCollection = new AiSwatchInformationCollection();
            infoCollection.NodeId = this.fido.FactorySettings.DeviceId;
            var information = new List<AiSwatchInformation>();

            if (this.fido != null && this.fido.MediaServer != null)
            {
                var bankCount = 0;

                if (this.fido.MediaServer.GetBankCount(ref bankCount))
                {
                    for (var i = 0; i < bankCount; i++)
                    {
                        var fileCount = 0;
                        if (this.fido.MediaServer.GetFileCount(i, ref fileCount))
                        {
                            if (fileCount > 0)
                            {
                                for (var j = 0; j < fileCount; j++)
                                {
                                    var info = this.CreateSwatchInfoWithMetadata(i, j);
                                    if (info != null)
                                    {
                                        information.Add(info);
                                    }
                                }
                            }
                            else if (fileCount == 0)
                            {
                                // Empty banks still get an entry with channel 0, so they appear in
                                // the bank listing.
                                var bankName = string.Empty;
                                if (!this.fido.MediaServer.GetBankName(i, ref bankName) || string.IsNullOrEmpty(bankName))
                                {
                                    bankName = i.ToString();
                                }

                                information.Add(new AiSwatchInformation
                                {
                                    BankIndex = i,
                                    BankName = bankName,
                                    FileArtNetChannel = 0,
                                    Filename = "No Media",
                                });
                            }
                            else
                            {
                                // A negative file count is logged, and the bank gets no entry at
                                // all.
                                ExceptionHelper.LogError(new InvalidOperationException($"Failed to get number of files in bank {i}. Ai returned a negative count."));
                            }
                        }
                        else
                        {
                            ExceptionHelper.LogError(new InvalidOperationException($"Failed to get number of files in bank {i}. Ai returned with an error."));
                        }
                    }
                }
                else
                {
                    ExceptionHelper.LogError(new InvalidOperationException($"Failed to get number of banks. Ai returned with an error."));
                }
            }

            infoCollection.Swatches = information;
            return infoCollection;
        });
    }

    public IEnumerable<AiSwatchInformation> GetSwatchInformation(int bankIndex, int mediaIndex)
    {
        // A negative mediaIndex lists the whole bank in the same way as GetAllSwatchInformation.
        // Any other value returns at most one entry, which is empty when that file is not loaded.
        return this.WrapMediaSynchronousReadFaults(() =>
        {
            var information = new List<AiSwatchInformation>();

            if (this.fido != null && this.fido.MediaServer != null)
            {
                if (mediaIndex < 0)
                {
                    var fileCount = 0;

                    if (this.fido.MediaServer.GetFileCount(bankIndex, ref fileCount))
                    {
                        if (fileCount > 0)
                        {
                            for (var j = 0; j < fileCount; j++)
                            {
                                var info = this.CreateSwatchInfoWithMetadata(bankIndex, j);
                                if (info != null)
                                {
                                    information.Add(info);
                                }
                            }
                        }
                        else if (fileCount == 0)
                        {
                            var bankName = string.Empty;
                            if (!this.fido.MediaServer.GetBankName(bankIndex, ref bankName) || string.IsNullOrEmpty(bankName))
                            {
                                bankName = bankIndex.ToString();
                            }

                            information.Add(new AiSwatchInformation
                            {
                                BankIndex = bankIndex,
                                BankName = bankName,
                                FileArtNetChannel = 0,
                                Filename = "No Media",
                            });
                        }
                        else
                        {
                            ExceptionHelper.LogError(new InvalidOperationException($"Failed to get number of files in bank {bankIndex}. Ai returned a negative count."));
                        }
                    }
                    else
                    {
                        ExceptionHelper.LogError(new InvalidOperationException($"Failed to get number of files in bank {bankIndex}. Ai returned with an error."));
                    }
                }
                else
                {
                    var info = this.CreateSwatchInfoWithMetadata(bankIndex, mediaIndex);
                    if (info != null)
                    {
                        information.Add(info);
                    }
                }
            }

            return information;
        });
    }

    /// <summary>
    /// Updates the lookups for control legends used by all layers which are indirect to the swatch libraries.
    /// </summary>
    /// <param name="libraryLookup"></param>
    /// <returns></returns>
    public Task UpdateLibraryControlFunctionLegendLookup(Dictionary<string, Dictionary<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>>> libraryLookup)
    {
        return this.WrapWriteFaults(() =>
        {
            // Only the part of libraryLookup keyed by this node's device id is applied. If the key
            // is absent, the mappings are left as they are, but the live updates below are still
            // sent.
            if (libraryLookup.TryGetValue(this.fido.FactorySettings.DeviceId, out Dictionary<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>> lookup))
            {
                // Clear all cached library lookups in Ai to ensure they stay in sync.
                this.fido.LayerControlFunctionLegendMapper.RemoveLookupMapping(CommandControlIds.SwatchLibraryColours, -1, -1);
                // Removal is called with -1 for both remaining arguments before the new mappings
                // for library key and layer key are added.
                this.fido.LayerControlFunctionLegendMapper.RemoveLookupMapping(CommandControlIds.SwatchLibrary, -1, -1);

                // Iterate the new library keys and re-add lookup mapping.
                foreach (KeyValuePair<ulong, Dictionary<int, AcwFixtureControlFunctionLookupValue>> lib in lookup)
                {
                    foreach (KeyValuePair<int, AcwFixtureControlFunctionLookupValue> layer in lib.Value)
                    {
                        this.fido.LayerControlFunctionLegendMapper.AddLookupMapping(lib.Key, layer.Key, layer.Value);
                    }
                }
            }

            // Iterate all fixtures which map library lookups and send live update.
            foreach (Fixture layer in this.FixtureStore.Where(l => !l.IsDummyFix && !l.SurfaceLayerKey.IsEmpty))
            {
                FixtureControl control = layer.GetControl(CommandControlIds.SwatchLibraryColours);
                if (control != null)
                {
                    control.SendNotification(ControlNotificationType.LiveUpdate);
                }

                control = layer.GetControl(CommandControlIds.SwatchLibrary);
                if (control != null)
                {
                    control.SendNotification(ControlNotificationType.LiveUpdate);
                }
            }
        }, false);
    }

    /// <summary>
    /// Updates the lookups for control legends used by all layers which are indirect to layer effect library for resource columns.
    /// </summary>
    /// <returns></returns>
    public Task UpdateLayerEffectControlFunctionLegendLookup()
    {
        // Does nothing if the effect list cannot be read. If there are no patched fixtures that
        // are not dummies, the legend lookups are not updated either.
        return this.WrapWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                List<AiLayerFXInformation> resources = new();

                if (this.fido.MediaServer.FillEffectCollection(ref resources))
                {
                    // Note that they are all the same values because they are shared resource columns.
                    // For now just lookup on the first member and use the same values for all.
                    var resourceLookupRequired = true;
                    IEnumerable<int> columnOneResourceControls = null;
                    IEnumerable<int> columnTwoResourceControls = null;

                    foreach (Fixture layer in this.FixtureStore.Where(l => !l.IsDummyFix && !l.SurfaceLayerKey.IsEmpty))
                    {
                        if (resourceLookupRequired)
                        {
                            // The related control ids are read once from the first qualifying
                            // fixture and then reused for every fixture in the loop.
                            layer.GetRelatedControls(CommandControlIds.LayerResourceOne, out columnOneResourceControls);
                            this.fido.LayerControlFunctionLegendMapper.UpdateLayerEffectControlFunctionLookups(resources, CommandControlIds.LayerResourceOne, columnOneResourceControls.ToList());
                            layer.GetRelatedControls(CommandControlIds.LayerResourceTwo, out columnTwoResourceControls);
                            this.fido.LayerControlFunctionLegendMapper.UpdateLayerEffectControlFunctionLookups(resources, CommandControlIds.LayerResourceTwo, columnTwoResourceControls.ToList());
                            resourceLookupRequired = false;
                        }

                        FixtureControl control = layer.GetControl(CommandControlIds.LayerResourceOne);
                        if (control != null)
                        {
                            control.SendNotification(ControlNotificationType.LiveUpdate);
                        }

                        // Each fixture's related controls for resource column one and two get a
                        // live update as well as the column controls themselves.
                        foreach (var relatedControl in columnOneResourceControls)
                        {
                            control = layer.GetControl(relatedControl);
                            if (control != null)
                            {
                                control.SendNotification(ControlNotificationType.LiveUpdate);
                            }
                        }

                        control = layer.GetControl(CommandControlIds.LayerResourceTwo);
                        if (control != null)
                        {
                            control.SendNotification(ControlNotificationType.LiveUpdate);
                        }

                        foreach (var relatedControl in columnTwoResourceControls)
                        {
                            control = layer.GetControl(relatedControl);
                            if (control != null)
                            {
                                control.SendNotification(ControlNotificationType.LiveUpdate);
                            }
                        }
                    }
                }
                else
                {
                    ExceptionHelper.LogError(new InvalidOperationException("Failed to get effects. Ai returned with an error."));
                }
            }
        }, false);
    }
    #endregion IMediaEngine Members

    #region FadeEngineSink
    /// <summary>
    /// Reused by every AcquirePixelSamples call under pixelSampleLock. ToStream gets it by ref, and
    /// the returned MemoryStream wraps this array.
    /// </summary>
    private byte[] pixelSampleBuffer = new byte[0];
    private readonly object pixelSampleLock = new();

    public override Stream AcquirePixelSamples()
    {
        // pixelSampleLock serialises use of the shared buffer among concurrent readers, which the
        // read lock alone allows in together.
        return this.WrapMediaSynchronousReadFaults(() =>
        {
            lock (this.pixelSampleLock)
            {
                // Keyed by fixture id, with the stack position of the effect that produced each
                // clock.
                Dictionary<int, (EffectFixtureClock clock, int stackPosition)> clocks = new();

                if (this.groupInformation != null)
                {
                    if (this.fido?.MediaServer != null)
                    {
                        var prism = this.fido.MediaServer as ITitanMediaPrismNegotiator;
                        if (prism != null)
                        {
                            this.FillEffectClocks_Prism(prism, ref clocks);
                        }
                        else
                        {
                            this.FillEffectClocks(ref clocks);
                        }
                    }
                }

                // Serialisation happens before the clocks go back to the pool, so the returned
                // stream no longer depends on the pooled objects.
                clocks.Values.Select(c => c.clock).ToStream(ref this.pixelSampleBuffer);

                // Return the pool objects
                foreach (EffectFixtureClock c in clocks.Values.Select(c => c.clock))
                {
                    ObjectPools.EffectFixtureClocks.Return(c);
                }

                clocks.Clear();

                return new MemoryStream(this.pixelSampleBuffer);
            }
        });
    }

    /// <summary>
    /// Fill the clocks from the Ai server directly.
    /// </summary>
    /// <param name="clocks"></param>
    private void FillEffectClocks(ref Dictionary<int, (EffectFixtureClock clock, int stackPosition)> clocks)
    {
        // Only groups whose active surface resolves to an index are sampled. Pixel sample p
        // belongs to location p of the group's locations.
        foreach (GroupMediaInformation info in this.groupInformation.Values)
        {
            if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(info.ActiveSurfaceEffect.SurfaceId, out var surfaceIndex))
            {
                MediaServerPixelData pixelData = new(info.Locations);
                if (this.fido.MediaServer.GetPixelDataFromSurface(surfaceIndex, ref pixelData))
                {
                    // Convert to clocks       
                    for (var p = 0; p < pixelData.Locations.Count; p++)
                    {
                        var fixtureId = pixelData.Locations[p].Id;
                        if (clocks.ContainsKey(fixtureId))
                        {
                            // Only update clocks with higher stack positions.
                            if (clocks[fixtureId].stackPosition >= info.ActiveSurfaceEffect.StackPosition)
                            {
                                continue;
                            }
                        }

                        var clock = ObjectPools.EffectFixtureClocks.Get();
                        clock.FixtureId = fixtureId;
                        clock.Master = new AcwMaster(AcwMasterType.Surface, info.ActiveSurfaceEffect.SurfaceId);
                        clock.EffectId = info.ActiveSurfaceEffect.EffectId;
                        // The clock stores the sample as an ARGB value, the effect id, and the
                        // surface as its master.
                        clock.Colour = pixelData.PixelSamples[p].GetArgbValue();
                        clocks[fixtureId] = (clock, info.ActiveSurfaceEffect.StackPosition);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fill the clocks from the Prism server implementation.
    /// </summary>
    /// <param name="clocks"></param>
    private void FillEffectClocks_Prism(ITitanMediaPrismNegotiator prism, ref Dictionary<int, (EffectFixtureClock clock, int stackPosition)> clocks)
    {
        foreach (GroupMediaInformation info in this.groupInformation.Values)
        {
            // Groups whose effect is empty are skipped. Prism fills the same clock dictionary from
            // its cached samples.
            if (!info.ActiveSurfaceEffect.IsEmpty)
            {
                prism.FillCachedPixelSamples(info, ref clocks);
            }
        }
    }

    /// <summary>
    /// Not available for media server, do not use.
    /// </summary>
    /// <param name="clockSource"></param>
    /// <returns></returns>
    public override Task PublishEffectClock(Stream clockSource)
    {
        // Returns a completed task and ignores clockSource.
        return Task.Delay(0);
    }
    #endregion FadeEngineSink

    #region IMediaEngine
    public Task<MediaServerNdiPreviewInformation> GetNdiPreviewInfo()
    {
        // Returns null without a media server. Streams and AutoNdiPreviews are set only when their
        // queries succeed, and otherwise keep the defaults of the new response object.
        return this.WrapMediaReadFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                MediaServerNdiPreviewInformation response = new();
                response.ComputerName = this.fido.FactorySettings.DeviceLegend;

                List<MediaServerNdiStreamInformation> streams = new();

                if (this.fido.MediaServer.GetNdiPreviewStreams(ref streams))
                {
                    response.Streams = streams;
                }

                var autoNdiPreviews = false;
                if (this.fido.MediaServer.GetAutoNdiPreviewState(ref autoNdiPreviews))
                {
                    response.AutoNdiPreviews = autoNdiPreviews;
                }

                return response;
            }

            return null;
        });
    }

    /// <summary>
    /// Sets whether Ai should automatically create NDI preview previews for surfaces on this media server.
    /// </summary>
    /// <param name="autoNdiPreviews"></param>
    public void SetAutoNdiPreviews(bool autoNdiPreviews)
    {
        this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // A failure is logged and not returned.
                if (!this.fido.MediaServer.SetAutoNdiPreviewState(autoNdiPreviews))
                {
                    ExceptionHelper.LogError(new InvalidOperationException("Failed to set the automatic NDI preview streams."));
                }
            }
        });
    }

    /// <summary>
    /// Returns false if it cannot get the state.
    /// </summary>
    /// <returns></returns>
    public bool GetAutoNdiPreviewState()
    {
        return this.WrapMediaSynchronousReadFaults(() =>
        {
            var response = false;

            if (this.fido != null && this.fido.MediaServer != null)
            {
                if (!this.fido.MediaServer.GetAutoNdiPreviewState(ref response))
                {
                    // A failure is logged once as a warning, and the caller gets false, the same
                    // value as a disabled state.
                    new ApplicationException("Failed to get the automatic NDI preview state.").LogOnce(TraceEventType.Warning);
                }
            }

            return response;
        });
    }

    public Task<MediaServerInformation> GetMediaServerInfo()
    {
        return this.WrapMediaReadFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                var response = new MediaServerInformation();
                if (this.fido.MediaServer.FillMediaInfo(ref response))
                {
                    response.Id = this.fido.FactorySettings.DeviceId;
                    response.Name = this.fido.FactorySettings.DeviceLegend;
                    // AddBanks is set to true only when the server is not the Prism negotiator.
                    if (!(this.fido.MediaServer is ITitanMediaPrismNegotiator))
                    {
                        response.AddBanks = true;
                    }

                    // Returns null when FillMediaInfo fails, even if the media server exists.
                    return response;
                }
            }

            return null;
        });
    }

    public Task AddMediaBank(string bankName)
    {
        return this.WrapMediaWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                if (!this.fido.MediaServer.AddMediaBank(bankName))
                {
                    ExceptionHelper.LogError(new InvalidOperationException("Failed add new bank. Ai returned with an error."));
                }
            }
        });
    }

    #region Upload
    /// <summary>
    /// Used to associate the client id and the write stream.
    /// </summary>
    private Dictionary<AcwClientId, FileStream> MediaUploadWriteStreams = new();

    private void CleanUpMediaWriteStreamForClient(AcwClientId clientId)
    {
        // Closes, disposes and removes the client's stream. Does nothing when the client has no
        // stream or a null entry. Callers already hold the write lock.
        if (this.MediaUploadWriteStreams.ContainsKey(clientId) && this.MediaUploadWriteStreams[clientId] != null)
        {
            this.MediaUploadWriteStreams[clientId].Close();
            this.MediaUploadWriteStreams[clientId].Dispose();
            this.MediaUploadWriteStreams.Remove(clientId);
        }
    }

    public bool StartMediaUpload(string filename, string bank, AcwClientId clientId)
    {
        // Each client id has at most one open stream, and starting again closes the earlier one
        // without deleting its file. FileMode.Create truncates an existing file. The sharing flags
        // let other handles read, write or delete it while the upload is open.
        return this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                try
                {
                    // If this client id already exists on a stream, delete the stream first.
                    if (this.MediaUploadWriteStreams.ContainsKey(clientId))
                    {
                        this.CleanUpMediaWriteStreamForClient(clientId);
                    }

                    var path = string.Empty;
                    if (this.fido.MediaServer.GetPathForIncomingFile(filename, bank, clientId.ClientId, ref path) && !string.IsNullOrEmpty(path))
                    {
                        // Creates the target directory first, because FileStream does not create
                        // directories.
                        var directory = Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }

                        this.MediaUploadWriteStreams[clientId] = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);

                        return true;
                    }
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                    // Any exception drops the client's stream, so later SendMediaUploadData calls
                    // return false until a new upload is started.
                    this.CleanUpMediaWriteStreamForClient(clientId);
                }
            }

            return false;
        });
    }

    public bool SendMediaUploadData(byte[] buffer, int bytesRead, AcwClientId clientId)
    {
        return this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.MediaUploadWriteStreams.ContainsKey(clientId))
            {
                try
                {
                    // Writes the first bytesRead bytes of buffer and appends them at the stream's
                    // current position.
                    this.MediaUploadWriteStreams[clientId].Write(buffer, 0, bytesRead);
                    return true;
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                    this.CleanUpMediaWriteStreamForClient(clientId);
                }
            }

            return false;
        });
    }

    public bool FinishMediaUpload(bool transcode, AcwClientId clientId)
    {
        return this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                try
                {
                    // The stream is closed before EndMediaUpload, so the file is complete when the
                    // media server takes it. EndMediaUpload is called even when the client had no
                    // open stream.
                    this.CleanUpMediaWriteStreamForClient(clientId);
                    if (this.fido.MediaServer.EndMediaUpload(transcode, clientId.ClientId))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    ExceptionManager.LogException(e, TraceEventType.Error);
                    this.CleanUpMediaWriteStreamForClient(clientId);
                }
            }

            return false;
        });
    }

    public void CleanUpFailedUpload(string filename, string bank, AcwClientId clientId)
    {
        this.WrapMediaSynchronousWriteFaults(() =>
        {
            if (this.fido != null && this.fido.MediaServer != null)
            {
                // Closes any open stream, then deletes the file at the path the media server
                // returns for the same file, bank and client.
                this.CleanUpMediaWriteStreamForClient(clientId);

                var path = string.Empty;
                if (this.fido.MediaServer.GetPathForIncomingFile(filename, bank, clientId.ClientId, ref path) && !string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
        });
    }
    #endregion Upload

    internal void CallbackUpdate(AcwMediaEngineChangeType updateType, int surfaceId, int surfaceIndex, int layerIndex, int bankIndex, int mediaIndex)
    {
        // layerId stays 0 when surfaceId is 0, layerIndex is negative, or no fixture has that
        // surface layer key.
        var layerId = 0;

        if (surfaceId != 0 && layerIndex >= 0)
        {
            Fixture layer = this.GetLayer(new SurfaceLayerKey(surfaceId, layerIndex, true));

            if (layer != null)
            {
                layerId = layer.Id;
            }
        }

        // Changes to the surface structure clear the surface caches before listeners are notified,
        // so any lookup they make rebuilds from the media server. Other change types leave the
        // caches as they are.
        if (updateType == AcwMediaEngineChangeType.SurfaceAdded ||
            updateType == AcwMediaEngineChangeType.SurfaceDeleted ||
            updateType == AcwMediaEngineChangeType.SurfaceLayerAdded ||
            updateType == AcwMediaEngineChangeType.SurfaceLayerDeleted ||
            updateType == AcwMediaEngineChangeType.SurfaceChanged)
        {
            this.fido.SurfaceCacheManager.ClearAiSurfaceCaches();
        }

        ((IDfeNodeFido)this.fido).Notifications.OnMediaNotification(updateType, surfaceId, layerId, bankIndex, mediaIndex, this.fido.FactorySettings.DeviceId);
    }
    #endregion IMediaEngine

    protected override void PostLoadDatabase()
    {
        if (this.fido != null && this.fido.MediaServer != null)
        {
            // Collects every fixture that is not a dummy and has a surface layer key, together
            // with the surface indices they resolve to.
            HashSet<int> activeFixtures = new();
            HashSet<int> activeSurfaces = new();

            foreach (Fixture f in this.fido.FixtureStore)
            {
                if (f != null)
                {
                    if (!f.SurfaceLayerKey.IsEmpty && !f.IsDummyFix)
                    {
                        activeFixtures.Add(f.Id);

                        if (this.fido.SurfaceCacheManager.TryGetSurfaceIndex(f.SurfaceLayerKey.SurfaceId, out var surfaceIndex))
                        {
                            activeSurfaces.Add(surfaceIndex);
                        }
                    }
                }
            }

            // Control is released for -1 and then re-enabled only on surfaces that have patched
            // layers. For example, layers on TitanIds 3 and 5 mapped to indices 0 and 2 enable 0
            // and 2 only.
            this.fido.MediaServer.SetSurfaceControlState(-1, false);

            foreach (var index in activeSurfaces)
            {
                this.fido.MediaServer.SetSurfaceControlState(index, true);
            }

            foreach (var aiSink in this.sinkOutputs.Where(o => o is AI.AIFadeOutputSink))
            {
                (aiSink as AI.AIFadeOutputSink).ClearMissingLayersFromCache(activeFixtures);
            }
        }
    }

    public bool IsPrismConnected()
    {
        // Returns false when the media server is not the Prism negotiator.
        var prism = this.fido.MediaServer as ITitanMediaPrismNegotiator;
        return prism != null && prism.IsConnected();
    }

    /// <summary>
    /// Holds the id of the group which is supposed to be receiving the helper overlay.
    /// </summary>
    private int FixturePositionOverlay_GroupId = 0;

    /// <summary>
    /// UpdateFixturePositionOverlay replaces this set as a whole and does not modify it in place.
    /// An empty set means no point is selected.
    /// </summary>
    private HashSet<int> FixturePositionOverlay_SelectedFixtureIds = new ();
}
