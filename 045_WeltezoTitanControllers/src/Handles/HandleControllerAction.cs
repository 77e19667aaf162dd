using System;


namespace Weltezo.Titan.Controllers.Handles {
  #region Handle events

  // To allow visual hints to be updated we implement a
  // number of events
  public class HandleEventArgs : EventArgs {
    private Handle handle;

    public HandleEventArgs (Handle handle) {
      this.Handle = handle;
    }

    public Handle Handle { get => handle; set => handle = value; }
  }

  // Used to allow HandleWorlds to know when to update their background image
  public class HandleReleasedEventArgs : HandleEventArgs {

    private bool isMove;
    /// <summary>
    /// IsMove lets listeners tell a release that ended a move from any other release.
    /// </summary>
    public HandleReleasedEventArgs (Handle handle, bool move) : base(handle) {
      IsMove = move;
    }

    public bool IsMove { get => isMove; set => isMove = value; }
  }

  // Used to allow HandleWorlds to know when to redraw after a handle world copy
  public class HandleWorldCopiedEventArgs : EventArgs {
    /// <summary>
    /// Both ids stay null until the raiser sets them, since no constructor requires them.
    /// </summary>
    public string SourceId { get; set; }
    public string DestinationId { get; set; }
  }
}

#endregion
