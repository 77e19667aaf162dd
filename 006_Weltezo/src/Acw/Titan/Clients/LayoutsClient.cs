using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Weltezo.Acw;
using Weltezo.Acw.Titan;

namespace Weltezo.Acw.Titan.Clients
{
    /// <summary>
    /// Client for the layouts service.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.CallbackBehaviorAttribute(ConcurrencyMode=System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext=false)]
    public class LayoutsClient : Weltezo.Acw.AcwSessionClientBase<Weltezo.Acw.Titan.ILayouts>, Weltezo.Acw.Titan.ILayouts, Weltezo.Acw.Titan.IAcwUserNumber
    {
        
        /// <summary>
        /// Both values are stored before any call. The channel is built from them later by the base
        /// class, so setting them after the first call may have no effect.
        /// </summary>
        public LayoutsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress endpoint)
        {
            // The binding must match the one the service endpoint exposes, or the first call fails
            // when the channel opens.
            this.ChannelBinding = binding;
            this.Endpoint = endpoint;
        }
        
        /// <summary>
        /// Leaves the binding and endpoint unset, so the base class or the caller must supply them
        /// before the first call.
        /// </summary>
        public LayoutsClient()
        {
        }
        
        /// <summary>
        /// Creates a new layout.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="userNumber">
        /// the userNumber to assign to the layout
        /// </param>
        /// <param name="legend">
        /// The legend
        /// </param>
        /// <param name="initialElements">
        /// items to add to the initial layout
        /// </param>
        /// <returns>
        /// Returns the id of the new layout
        /// </returns>
        public virtual int CreateLayout(AcwTransactionToken token, AcwUserNumber userNumber, string legend, System.Collections.Generic.List<LayoutElementInformation> initialElements)
        {
            // The returned id is what DeleteLayout, CopyLayout and the other calls here take as
            // layoutId. The user number passed in is a separate value and is not returned.
            return base.Channel.CreateLayout(token, userNumber, legend, initialElements);
        }
        
        /// <summary>
        /// Deletes a layout.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutId">
        /// layout to delete
        /// </param>
        public virtual void DeleteLayout(AcwTransactionToken token, int layoutId)
        {
            // Every write in this client carries the transaction token, while the reads
            // (GetLayoutInformation, GetAllLayouts, DoesLayoutExist) take none.
            base.Channel.DeleteLayout(token, layoutId);
        }
        
        /// <summary>
        /// Returns layout information.
        /// </summary>
        /// <param name="layoutId">
        /// Gets information about a layout.
        /// </param>
        /// <returns>
        /// Returns layout information.
        /// </returns>
        public virtual LayoutInformation GetLayoutInformation(int layoutId)
        {
            return base.Channel.GetLayoutInformation(layoutId);
        }
        
        /// <summary>
        /// Returns whatever enumerable the channel produced. Callers that enumerate it more than
        /// once should copy it first.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<LayoutInformation> GetAllLayouts()
        {
            return base.Channel.GetAllLayouts();
        }
        
        /// <summary>
        /// Sets values in a layout object.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutId">
        /// The id of the layout
        /// </param>
        /// <param name="value">
        /// Layout object values to set
        /// </param>
        public virtual void SetLayoutPropertyValue(AcwTransactionToken token, int layoutId, TitanProperty<LayoutProperties> value)
        {
            base.Channel.SetLayoutPropertyValue(token, layoutId, value);
        }

        /// <summary>
        /// Sets values in a layout element object.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="elementId">
        /// The id of the layout element
        /// </param>
        /// <param name="value">
        /// Layout element object values to set
        /// </param>
        public virtual void SetLayoutElementPropertyValue(AcwTransactionToken token, int elementId, TitanProperty<LayoutElementProperties> value)
        {
            base.Channel.SetLayoutElementPropertyValue(token, elementId, value);
        }

        /// <summary>
        /// Does a particular layout exist.
        /// </summary>
        /// <param name="layoutId">
        /// The id of the layout.
        /// </param>
        /// <returns>
        /// True if the layout exists, false if not.
        /// </returns>
        public virtual bool DoesLayoutExist(int layoutId)
        {
            // The answer can be out of date by the next call, because another client may create or
            // delete the layout in between.
            return base.Channel.DoesLayoutExist(layoutId);
        }

        /// <summary>
        /// Sets the size of a layout.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutId">
        /// The id of the layout
        /// </param>
        /// <param name="width">
        /// The width
        /// </param>
        /// <param name="height">
        /// Height of the.
        /// </param>
        public virtual void SetSize(AcwTransactionToken token, int layoutId, int width, int height)
        {
            base.Channel.SetSize(token, layoutId, width, height);
        }

        /// <summary>
        /// Create's new layout item(s) from existing fixtures, cues, etc.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutId">
        /// Id of the target layout
        /// </param>
        /// <param name="referencedItemIds">
        /// A set of Ids to create layout elements from.
        /// </param>
        /// <param name="location">
        /// the location at which the first new LayoutElement should be created 
        /// </param>
        /// <returns>
        /// Ids of the layout elements created
        /// </returns>
        public virtual System.Collections.Generic.IEnumerable<int> CreateLayoutElements(AcwTransactionToken token, int layoutId, System.Collections.Generic.IEnumerable<int> referencedItemIds, Weltezo.Acw.AcwLocation location)
        {
            // The location applies only to the first new element, as the parameter text says.
            // Placement of the rest is decided by the service.
            return base.Channel.CreateLayoutElements(token, layoutId, referencedItemIds, location);
        }

        /// <summary>
        /// Deletes the layout elements.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutElementSets">
        /// Layout (first) and element (second) ids to delete.
        /// </param>
        /// <param name="clientId">
        /// The clientId of the client requesting the deletion.
        /// </param>
        public virtual void DeleteLayoutElements(AcwTransactionToken token, System.Collections.Generic.IEnumerable<System.ValueTuple<int, int>> layoutElementSets, AcwClientId clientId)
        {
            // Each tuple holds the layout id first and the element id second. Swapping them
            // targets different objects. The clientId is passed on as given.
            base.Channel.DeleteLayoutElements(token, layoutElementSets, clientId);
        }

        /// <summary>
        /// Updates the grid location of each element in a layout.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutId">
        /// The layoutId containing the elements.
        /// </param>
        /// <param name="elements">
        /// List of elements containing LayoutElementId and valid GridLocation.
        /// </param>
        public virtual void UpdateLayoutElementLocations(AcwTransactionToken token, int layoutId, System.Collections.Generic.IEnumerable<LayoutElementInformation> elements)
        {
            // Each element sent must carry its LayoutElementId and a valid GridLocation. Other
            // fields of the same object are passed along too.
            base.Channel.UpdateLayoutElementLocations(token, layoutId, elements);
        }

        /// <summary>
        /// Resizes a layout to element and/or optionally align fixtures to origin.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutId">
        /// The layoutId to resize.
        /// </param>
        /// <param name="shrinkToElements">
        /// True to shrink layout size to fit elements.
        /// </param>
        /// <param name="alignFixturesToOrigin">
        /// True to align fixture elements to the layout.
        /// </param>
        public virtual void ResizeLayoutToElements(AcwTransactionToken token, int layoutId, bool shrinkToElements, bool alignFixturesToOrigin)
        {
            // The two flags are independent. Passing false for both still sends a call to the
            // service.
            base.Channel.ResizeLayoutToElements(token, layoutId, shrinkToElements, alignFixturesToOrigin);
        }
        
        public virtual int CopyLayout(AcwTransactionToken token, int layoutId)
        {
            // Returns the id of the new copy. The layoutId passed in still refers to the source
            // layout.
            return base.Channel.CopyLayout(token, layoutId);
        }
        
        /// <summary>
        /// Sets the position of the view.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="layoutId">
        /// The id of the layout
        /// </param>
        /// <param name="horizontalScrollOffset">
        /// horizontal position of the scroll bar
        /// </param>
        /// <param name="verticalScrollOffset">
        /// Vertical position of the scroll bar.
        /// </param>
        /// <param name="scaleOffset">
        /// Scale factor position.
        /// </param>
        public virtual void SetViewPosition(AcwTransactionToken token, int layoutId, double horizontalScrollOffset, double verticalScrollOffset, double scaleOffset)
        {
            // The three offsets are sent as given, with no range check on this side.
            base.Channel.SetViewPosition(token, layoutId, horizontalScrollOffset, verticalScrollOffset, scaleOffset);
        }
        
        /// <summary>
        /// Looks up the titan ID for a given User Number.
        /// </summary>
        /// <param name="userNumber">
        /// The User Number to find in the system.
        /// </param>
        /// <returns>
        /// The Titan ID associated with User Number.
        /// </returns>
        public virtual int GetTitanIdFromUserNumber(AcwUserNumber userNumber)
        {
            // The user number calls go through the IAcwUserNumber contract. The channel is typed
            // as ILayouts, so it is cast to that interface first.
            return ((Weltezo.Acw.Titan.IAcwUserNumber)(base.Channel)).GetTitanIdFromUserNumber(userNumber);
        }
        
        /// <summary>
        /// Sets the user number for an item.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="titanId">
        /// The ID to set the User Number on.
        /// </param>
        /// <param name="userNumber">
        /// The User Number to set on the ID.
        /// </param>
        public virtual void SetUserNumber(AcwTransactionToken token, int titanId, AcwUserNumber userNumber)
        {
            ((Weltezo.Acw.Titan.IAcwUserNumber)(base.Channel)).SetUserNumber(token, titanId, userNumber);
        }
        
        /// <summary>
        /// Sets user numbers for more than one item.
        /// </summary>
        /// <param name="token">
        /// The token
        /// </param>
        /// <param name="idToUserNumber">
        /// Titan ID to User Number dictionary
        /// </param>
        public virtual void SetUserNumbers(AcwTransactionToken token, System.Collections.Generic.Dictionary<int, AcwUserNumber> idToUserNumber)
        {
            ((Weltezo.Acw.Titan.IAcwUserNumber)(base.Channel)).SetUserNumbers(token, idToUserNumber);
        }

        /// <summary>
        /// Gets a sequential mapping of user numbers for list of Ids.  Good for in place conversion.
        /// </summary>
        /// <param name="ids">
        /// The ids.
        /// </param>
        /// <param name="idsToIgnore">
        /// The ids to ignore.
        /// </param>
        /// <param name="start">
        /// The start 0 = start searching from first user number.
        /// </param>
        /// <param name="first">
        /// True to select first match otherwise fill in holes.
        /// </param>
        /// <returns>
        /// Dictionary Id, User Number pairs
        /// </returns>
        public virtual System.Collections.Generic.Dictionary<int, AcwUserNumber> GetSequentialUserNumberMapping(System.Collections.Generic.IEnumerable<int> ids, System.Collections.Generic.HashSet<int> idsToIgnore, ref AcwUserNumber start, bool first)
        {
            // start is passed by ref, so its value can be different after the call. Read it again
            // if further numbering should continue from the new value.
            return ((Weltezo.Acw.Titan.IAcwUserNumber)(base.Channel)).GetSequentialUserNumberMapping(ids, idsToIgnore, ref start, first);
        }

        /// <summary>
        /// Returns true/false if a user number exists in data
        /// </summary>
        /// <param name="userNumber">
        /// The user Number.
        /// </param>
        /// <returns>
        /// True = user number already exists
        /// </returns>
        public virtual bool DoesUserNumberExist(AcwUserNumber userNumber)
        {
            // This only checks for existence and reserves nothing. Another client can take the
            // number before SetUserNumber runs.
            return ((Weltezo.Acw.Titan.IAcwUserNumber)(base.Channel)).DoesUserNumberExist(userNumber);
        }
        
        /// <summary>
        /// Gets the next user Number that does not exist in data
        /// </summary>
        /// <param name="start">
        /// The number to start from
        /// </param>
        /// <param name="searchup">
        /// True = search up
        /// </param>
        /// <returns>
        /// User Number that does not exist
        /// </returns>
        public virtual AcwUserNumber GetNextFreeUserNumber(AcwUserNumber start, bool searchup)
        {
            // searchup chooses the direction of the search away from start.
            return ((Weltezo.Acw.Titan.IAcwUserNumber)(base.Channel)).GetNextFreeUserNumber(start, searchup);
        }
    }
}
