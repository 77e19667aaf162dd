/*
 * Show section events grouped by operation: New (before, during, after, error), loading (started,
 * load, finished, progress, show progress, error, warning) and saving (started, finished,
 * progress, error), plus client stream save finished, startup show failure and a streaming event.
 * BeforeNew, LoadStarted, Load and SaveStarted use plain EventHandler and carry no data; the other
 * fourteen pass typed arguments.
 */
namespace Weltezo.Acw.Titan.Clients {
    using System;

    public interface IShowSectionEvents {
        event EventHandler BeforeNew;
        event EventHandler<NewEventArgs> New;
        event EventHandler<AfterNewEventArgs> AfterNew;
        event EventHandler<NewErrorEventArgs> NewError;
        event EventHandler LoadStarted;
        event EventHandler Load;
        event EventHandler<LoadFinishedEventArgs> LoadFinished;
        event EventHandler<LoadProgressEventArgs> LoadProgress;
        event EventHandler<LoadShowProgressEventArgs> LoadShowProgress;
        event EventHandler<LoadErrorEventArgs> LoadError;
        event EventHandler<LoadWarningEventArgs> LoadWarning;
        event EventHandler SaveStarted;
        event EventHandler<SaveFinishedEventArgs> SaveFinished;
        event EventHandler<SaveProgressEventArgs> SaveProgress;
        event EventHandler<SaveErrorEventArgs> SaveError;
        event EventHandler<ClientStreamSaveFinishedEventArgs> ClientStreamSaveFinished;
        event EventHandler<StartupShowFailedEventArgs> StartupShowFailed;
        event EventHandler<StreamingEventEventArgs> StreamingEvent;
    }
}
