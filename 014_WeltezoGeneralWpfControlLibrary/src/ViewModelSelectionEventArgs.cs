using System;
using System.Collections.Generic;
using System.Windows;

namespace Weltezo.General.WpfControlLibrary
{
	/// <summary>
   /// Event arguments for the <see cref="ViewModelSelectionArea.SelectionChanged"/> attached event.
   /// </summary>
   public class ViewModelSelectionEventArgs
      : RoutedEventArgs
   {
      #region Public Properties.

      /// <summary>
      /// Gets/Sets whether this event is for a changing selection, with value false, or for a potential selection, with value true.
      /// </summary>
      public Boolean Preview { get; set; }
      /// <summary>
      /// Gets/Sets the current collection of selected items.
      /// </summary>
      public IEnumerable<Object> Selection { get; set; }

      #endregion
   }
}
