using System;
using System.Collections.Generic;
using System.Linq;
using Weltezo.General.WpfControlLibrary;

namespace Weltezo.Screens.Touch.Controls.PixelEffectEditor
{
    /// <summary>
    /// Keeps a flat list of tree view models in step with a source sequence. It matches reuse ids
    /// slot by slot and recycles displaced models instead of rebuilding the list.
    /// </summary>
    internal static class EffectEditorTreeExtensions
    {
        /// <summary>
        /// Synchronises the children of the <see cref="IList{IEffectEditorTreeItemViewModel}"/> extension with the given <paramref name="source"/> collection.
        /// The <see cref="IList{IEffectEditorTreeItemViewModel}"/> Type must implement <see cref="IEffectEditorTreeItemViewModel"/> and
        /// newly created <see cref="IEffectEditorTreeItemViewModel"/> must know how to instantiate itself based on a <typeparamref name="TSource"/>
        /// item and their <see cref="IEffectEditorTreeItemViewModel.ReuseId"/>.  This function is deliberately implemented in a very
        /// generic manner, but the intention is to sync a tree/list of view-models with an identical collection of
        /// <see cref="Weltezo.Titan.PixelMapper.Info"/> object properties.
        /// </summary>
        /// <typeparam name="TSource">The type of the element in source.</typeparam>
        /// <typeparam name="TReuseId">The type of the identifier.</typeparam>
        /// <param name="models">The models.</param>
        /// <param name="source">The source.</param>
        /// <param name="getReuseIdForItem">A function that gets an id for each new item in the <paramref name="source"/>.</param>
        /// <param name="getReuseIdForModel">A function that gets an id for each <paramref name="models"/> item.</param>
        /// <param name="createModelInstance">A function that can create a <see cref="IEffectEditorTreeItemViewModel"/> based on the source item and it's Id.</param>
        /// <param name="updateModelInstance">A function that can update a <see cref="IEffectEditorTreeItemViewModel"/> based on the source item and it's Id.</param>
        /// <param name="onModelRemoved">By default, the <paramref name="models"/> collection `Clears` after removing all old entries, with
        /// this value supplied, an Action is run on the model items if they are removed.  Useful for unregistering event handlers.</param>
        internal static void SyncTreeModels<TSource, TReuseId>(
            this IList<IEffectEditorTreeItemViewModel> models,
            IEnumerable<TSource> source,
            Func<TSource, TReuseId> getReuseIdForItem,
            Func<IEffectEditorTreeItemViewModel, TReuseId> getReuseIdForModel,
            Func<TReuseId, IEffectEditorTreeItemViewModel> createModelInstance,
            Action<TSource, IEffectEditorTreeItemViewModel> updateModelInstance,
            IEnumerable<Action<IEffectEditorTreeItemViewModel>> onModelRemoved)
        {
            /*  Recycling nodes:

             *  
             *  From the source collection we know:
             *      Item;
             *      Reuse Id per item.
             *      
             *  From the models collection, we know
             *      Model;
             *      ReuseId per Model.
             *      
             *  There are two scenarios in which a node needs to be recycled; removing at the end of the list or adding to the list,
             *  or in the middle of the list.
             *  
             *  The trick in recycling nodes is to keep the node in the same place in the Tree so that the child collection can synchronise at least a little
             *  bit quicker if possible.
             *  
             *  Scenario 1 - Removal from end of list:
             *  *Ignoring the model-recycling scenario (Scenario 1.2) because that is another problem:
             *   e.g.,
             *      S: [1, 2, 3, 4]
             *      M: [i1, i2, i3, i4, i5]
             *      I: * Iterator
             *      R: 4 Remove this Model i5, Clear, move onto a new model.
             *   First, the item iterator occurs in the source collection, retrieving an object and an identifier:
             *      obj1, 1
             *      
             *   With that identifier, the process checks the next model item for the same id:
             *      i1 Id = 1
             *      
             *   Id's match, update model i1 with obj1
             *      i1 = obj1
             *      [i1, i2, i3, i4, i5]
             *       ^
             *      * I
             *      
             *   Next item from Source list:
             *      [1, 2, 3, *4] S
             *      obj2, 2
             *      
             *   Next model is i2, Id = 2, Update model.
             *      i2 = obj2
             *      [i1, i2, i3, i4, i5]
             *                ^
             *               * I
             *               
             *  Next source item:
             *      [1, 2, 3, *4] S
             *      obj3, 3
             *      
             *  Next model is i3, Id = 3, Update model.
             *      i3 = obj3
             *      [i1, i2, i3, i4, i5]
             *                      ^
             *                     * I
             *  
             *  Next source item:
             *      [1, 2, *3, 4] S
             *      obj4, 4
             *  
             *  Next model is i4, Id = 4, Update model.
             *      i4 = obj4;
             *  
             *  Source is out of items, we have reached the end of the iteration.  But we still have an i5 object left.
             *  From the mechanism of the recycling, we already know how many items belong to the Source object so recycling
             *  the unused nodes at the end of the list is then really easy.
             *  
             *  No additional nodes need to be created and since the ending IEnumerable has the same number of parts as the Models list
             *  we know that no recycling occured.
             *  
             *  Scenario 2 - Recycling
             *  Re-using the previous Scenario, source list will change to:
             *      S: [1, 1, 3, 4]
             *      M: [i1, i2, i3, i4, i5]
             *      R: [i2]
             *      
             *  Model list starts the same and ends the same.
             *  The middle entry will contain a new Source Item.  First we use the source list to iterate, and input 1, 1
             *  as a source object and Id.
             *  
             *  Check first item M = i1;
             *  
             *  First version:
             *      i1 is the same Id as requested, update i1 and move on.
             *  
             *  New version:
             *      i1 is not the same Id as requested.  Store i1, 
             *      Create entry for second '1'.
             *      'Store' i2
             *      
             *  Iterate onto second item in Source list (which has same Id), update i1, move on.
             *  
             *  Third Source item obj3, 3.
             *  Check 'last' stored Model item.  i2 Id = 2;
             *  This does not match, start a new list for i2, this moves i2 to an index list.
             *  Store 'last' model as i3 and move on.
             *  
             *  Check for stored lists against new item 3.
             *  
             *  i3 Id = 3.
             *  Create a new i3, update with obj4, 4.
             *  
             *  However, we want to keep the DOM in the same place so that item updates are possibly the quickest way possible.
             *  Therefore we replace the old i3 Id = 2 node with obj3 and continue on.
             *  
             *  (This leaves the Collection of Models in the incorrect order.  We add a second queue of recycling so that the collection can be fixed after enumeration,
             *  or after source enumeration is complete in scenario 1).
             *  
             *  (Scenario 1.2) Repeat the above steps until the source collection has been exhausted.
             *  
             *  If the list of models has been recycled in the middle or end of the collection, we will have an unused queue
             *  of unused nodes.
             */

            var idComparer = EqualityComparer<TReuseId>.Default;
            // Models pushed out of their slot wait here in a queue per reuse id. CreateModel takes
            // from here before creating, so the first model displaced is the first reused.
            // Anything still queued after the pass is disposed at the end.
            var unusedReusableModels = new Dictionary<TReuseId, Queue<IEffectEditorTreeItemViewModel>>();
            var nodeIndex = 0;

            // Synchronise the tree items with the source properties.
            // If the number has increased, we need to create a new class of the appropriate type.
            if (source != null)
            {
                // Each source item settles exactly one slot, nodeIndex, so afterwards nodeIndex
                // equals the number of source items.
                foreach (var item in source)
                {
                    var addToCollection = false;
                    var setInCollection = false;
                    IEffectEditorTreeItemViewModel model;

                    // This slot is past the end of the current list. A queued model with the same
                    // id is reused if there is one, otherwise a new one is created, and the result
                    // is appended.
                    if (nodeIndex >= models.Count)
                    {
                        // Then we have a new property, so much create a new node per the parent class.
                        model = CreateModel(getReuseIdForItem, createModelInstance, item, unusedReusableModels);
                        addToCollection = true;
                    }
                    else
                    {
                        model = models[nodeIndex];

                        // We have an existing node, but this may have a different source item.  
                        var reuseIdRequired = getReuseIdForItem(item);
                        var reuseIdModel = getReuseIdForModel(model);

                        // We need a better way to evaluate object Equality in some cases; two objects of the same class are no defined
                        // uniquely enough by the Shallow Equal operator.
                        if (!idComparer.Equals(reuseIdModel, reuseIdRequired))
                        {
                            // Store the current (non-matching id) model; maybe it can be recycled soon.
                            if (!unusedReusableModels.TryGetValue(reuseIdModel, out Queue<IEffectEditorTreeItemViewModel> unusedItems))
                            {
                                unusedItems = new Queue<IEffectEditorTreeItemViewModel>();
                                unusedReusableModels[reuseIdModel] = unusedItems;
                            }

                            // The mismatched model is parked under its own id so a later item with
                            // that id can take it back. Example: source ids [A, B] over models [B,
                            // A]. At slot 0, B is parked and a new A is created. At slot 1, the
                            // old A is parked and the parked B is taken back. The list becomes
                            // [new A, old B] and the old A is disposed at the end.
                            unusedItems.Enqueue(model);
                            model = CreateModel(getReuseIdForItem, createModelInstance, item, unusedReusableModels);
                            // The replacement goes into the same slot, so a mismatch never changes
                            // the list length.
                            setInCollection = true;
                        }
                    }

                    // If we got this far, we more or less know that the model will have the correct Id as this property.
                    // Update the data.
                    updateModelInstance(item, model);

                    // Placement happens only after updateModelInstance, so the model already holds
                    // the item's data when it enters the list.
                    if (setInCollection)
                    {
                        models[nodeIndex] = model;
                    }

                    if (addToCollection)
                    {
                        models.Add(model);
                    }

                    nodeIndex++;
                }
            }

            // nodeIndex is zero only when the source was null or empty. That case takes the else
            // branch and clears everything.
            if (nodeIndex > 0)
            {
                // Remove leftover nodes from the tree if the number of properties has fallen
                while (models.Count > nodeIndex)
                {
                    // Trims from the end so the earlier indices stay valid. For example, 3 items
                    // over 5 models removes index 4, then index 3.
                    var removeIndex = models.Count - 1;

                    var model = models[removeIndex];
                    // Removal actions run while the model is still in the list and before it is
                    // disposed.
                    if (onModelRemoved != null)
                    {
                        foreach (var action in onModelRemoved)
                        {
                            action(model);
                        }
                    }

                    models.RemoveAt(removeIndex);
                    model.Dispose();
                }
            }
            else
            {
                // Every action runs over every model, action by action, before the list is
                // disposed and cleared.
                if (onModelRemoved != null)
                {
                    foreach (var action in onModelRemoved)
                    {
                        foreach (var model in models)
                        {
                            action(model);
                        }
                    }
                }

                // If there have been no items in the source collection, clear everything.
                models.DisposeAndClear();
            }

            // Models still parked were displaced and never taken back, so they are no longer in
            // the list. They get the removal actions and are disposed here.
            foreach (var unusedItem in unusedReusableModels.Values.SelectMany(q => q))
            {
                if (onModelRemoved != null)
                {
                    foreach (var action in onModelRemoved)
                    {
                        action(unusedItem);
                    }
                }

                unusedItem.Dispose();
            }
        }

        /// <summary>
        /// Returns a parked model with the item's reuse id if one is queued, otherwise asks
        /// createModelInstance for a new one. Either way the caller still runs updateModelInstance
        /// on the result.
        /// </summary>
        private static TModel CreateModel<TSource, TModel, TReuseId>(Func<TSource, TReuseId> getReuseIdForItem, Func<TReuseId, TModel> createModelInstance, TSource info, Dictionary<TReuseId, Queue<TModel>> reusePool)
            where TModel : IEffectEditorTreeItemViewModel
        {
            TModel item;
            var reuseIdRequired = getReuseIdForItem(info);

            // A queue can still exist but be empty after earlier dequeues, hence the Count check.
            if (reusePool.TryGetValue(reuseIdRequired, out var queue) && queue.Count > 0)
            {
                // If an item is in the reuse queue, use it.
                item = queue.Dequeue();
            }
            else
            {
                // Otherwise create a new instance.
                item = createModelInstance(reuseIdRequired);
            }

            return item;
        }
    }
}
