/*
 * Brings an ObservableCollection of view models in line with a source sequence while changing as
 * few entries as possible. The two-parameter SyncModels reuses models by position. The reuse-id
 * overload keeps a model in its slot only when its id matches the item's id. Otherwise it parks
 * the model in a per-id pool, which CreateModel draws from before creating a new model. Both
 * overloads update every kept or new model, remove surplus models from the end, and dispose the
 * models they remove.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Weltezo.General.WpfControlLibrary;

public static class ViewModelExtensions
{
    /// <summary>
    /// A null source counts as empty. New models come from the parameterless constructor and are
    /// added before updateModel runs.
    /// </summary>
    public static void SyncModels<TSource, TModel>(this ObservableCollection<TModel> models,
        IEnumerable<TSource> source,
        System.Action<TSource, TModel> updateModel)
    where TModel : ViewModelBase, new()
    {
        var modelIdx = 0;
        if (source != null)
        {
            foreach (var info in source)
            {
                TModel model;
                if (modelIdx >= models.Count)
                {
                    model = new TModel();
                    models.Add(model);
                }
                else
                {
                    model = models[modelIdx];
                }
                updateModel(info, model);
                modelIdx++;
            }
        }

        if (modelIdx > 0)
        {
            // trim off additional models if there are more than we need
            while (models.Count > modelIdx)
            {
                // Removing from the end avoids shifting the remaining items, and each model leaves
                // the collection before it is disposed.
                var extraModelIdx = models.Count - 1;
                var extraModel = models[extraModelIdx];
                models.RemoveAt(extraModelIdx);
                extraModel.Dispose();
            }
        }
        else
        {
            // No source item was seen, so every model is disposed and the collection emptied.
            DisposeAndClear(models);
        }
    }

    public static void DisposeAndClear<TModel>(this ICollection<TModel> models)
        where TModel : IDisposable
    {
        foreach (var extraModel in models)
        {
            extraModel.Dispose();
        }
        models.Clear();
    }

    /// <summary>
    /// Example: models [A with id 1, B with id 2] and items with ids [2, 1]. At slot 0, A is pooled
    /// under 1 and a new model is created for id 2. At slot 1, B is pooled under 2 and A is taken
    /// back from the pool for id 1. B is still in the pool at the end and is disposed.
    /// </summary>
    public static void SyncModels<TSource, TModel, TReuseId>(this ObservableCollection<TModel> models,
        IEnumerable<TSource> source,
        System.Func<TSource, TReuseId> getReuseIdForItem,
        System.Func<TModel, TReuseId> getReuseIdForModel,
        System.Func<TReuseId, TModel> createModelInstance,
        System.Action<TSource, TModel> updateModelInstance)
    where TModel : ViewModelBase, new()
    {
        var EqualityComparer = System.Collections.Generic.EqualityComparer<TReuseId>.Default;

        var reusePool = new Dictionary<TReuseId, Queue<TModel>>();
        var modelIdx = 0;
        if (source != null)
        {
            foreach (var info in source)
            {
                var shouldAddModel = false;
                var shouldReplaceModel = false;
                TModel model;
                if (modelIdx >= models.Count)
                {
                    model = CreateModel(getReuseIdForItem, createModelInstance, info, reusePool);
                    shouldAddModel = true;
                }
                else
                {
                    model = models[modelIdx];

                    var itemReuseId = getReuseIdForItem(info);
                    var modelReuseId = getReuseIdForModel(model);
                    if (!EqualityComparer.Equals(modelReuseId, itemReuseId))
                    {
                        var pooledModels = (false == reusePool.TryGetValue(modelReuseId, out var pool)) ? null : pool;
                        if (pooledModels == null)
                        {
                            pooledModels = new Queue<TModel>();
                            reusePool[modelReuseId] = pooledModels;
                        }
                        pooledModels.Enqueue(model);

                        model = CreateModel(getReuseIdForItem, createModelInstance, info, reusePool);
                        shouldReplaceModel = true;
                    }

                }
                // The model is filled in before it is placed in the collection, so observers of
                // the slot assignment or Add see it already updated.
                updateModelInstance(info, model);
                if (shouldReplaceModel)
                {
                    models[modelIdx] = model;
                }
                if (shouldAddModel)
                {
                    models.Add(model);
                }
                modelIdx++;
            }
        }

        if (modelIdx > 0)
        {
            // trim off additional models if there are more than we need
            while (models.Count > modelIdx)
            {
                var extraModelIdx = models.Count - 1;
                var extraModel = models[extraModelIdx];
                models.RemoveAt(extraModelIdx);
                extraModel.Dispose();
            }
        }
        else
        {
            DisposeAndClear(models);
        }

        // Trimmed tail models are disposed directly rather than pooled, so only models displaced
        // by an id mismatch can be reused.
        var unusedPooledModels = reusePool.Values.SelectMany(q => q);
        foreach (var unusedModel in unusedPooledModels)
        {
            unusedModel.Dispose();
        }
    }

    static TModel CreateModel<TSource, TModel, TReuseId>(
        System.Func<TSource, TReuseId> getReuseIdForItem,
        System.Func<TReuseId, TModel> createModelInstance,
        TSource info,
        Dictionary<TReuseId, Queue<TModel>> reusePool)
    where TModel : ViewModelBase, new()
    {
        TModel model;
        var reuseId = getReuseIdForItem(info);
        // Pooled models for one id are handed out in the order they were displaced.
        if (reusePool.TryGetValue(reuseId, out var pool) && pool.Count > 0)
        {
            model = pool.Dequeue();
        }
        else
        {
            model = createModelInstance(reuseId);
        }

        return model;
    }
}
