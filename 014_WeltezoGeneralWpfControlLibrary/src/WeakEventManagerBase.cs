/*
 * Generic base for typed WeakEventManager subclasses. CurrentManager looks up the instance
 * registered for TManager, creating and registering one on first use, and the static AddListener
 * and RemoveListener route through it. The sealed object overloads called by WeakEventManager cast
 * the source to TEventSource, so subclasses implement only the typed StartListening and
 * StopListening.
 */
using System;
using System.Windows;

namespace Weltezo.General.WpfControlLibrary;

public abstract class WeakEventManagerBase<TManager, TEventSource> : WeakEventManager where TManager : WeakEventManagerBase<TManager, TEventSource>, new() where TEventSource : class
{
    protected static TManager CurrentManager
    {
        get
        {
            Type managerType = typeof(TManager);
            TManager? manager = (TManager?)GetCurrentManager(managerType);
            if (manager == null)
            {
                manager = new();
                SetCurrentManager(managerType, manager);
            }

            return manager;
        }
    }

    public static void AddListener(TEventSource source, IWeakEventListener listener)
    {
        CurrentManager.ProtectedAddListener(source, listener);
    }

    public static void RemoveListener(TEventSource source, IWeakEventListener listener)
    {
        CurrentManager.ProtectedRemoveListener(source, listener);
    }

    protected sealed override void StartListening(object source)
    {
        StartListening((TEventSource)source);
    }

    protected sealed override void StopListening(object source)
    {
        StopListening((TEventSource)source);
    }

    protected abstract void StartListening(TEventSource source);
    protected abstract void StopListening(TEventSource source);
}
