using System;
using System.Collections.Generic;
using System.Linq;

namespace Weltezo.Titan.PixelMapper
{
    /// <summary>
    /// A pool of reusable objects, allows the efficient reuse of complex object types without garbage collection.
    /// 
    /// Ideally we'd have like 20 object pools but thats to many juggle between threads.
    /// 
    /// </summary>
    internal class ReusePool<T> where T : new()
    {
        /// <summary>
        /// Objects come back in last-released-first order, and the pool is never trimmed, so it
        /// keeps every object ever released.
        /// </summary>
        private Stack<T> reusePool = new Stack<T>();

        public T New()
        {
            // An empty pool falls back to constructing a new instance, so New never fails for lack
            // of stock.
            if (reusePool.Count <= 0)
                return new T();

            return reusePool.Pop();
        }

        public void Release(T obj)
        {
            // Releasing the same object twice pushes it twice, and two later New calls would then
            // hand out the same instance.
            reusePool.Push(obj);
        }
    }

    internal class ReuseDictionary
    {
        /// <summary>
        /// One stack per exact runtime type. Release keys on GetType(), so a derived object lands
        /// in its own pool and is never returned by New of its base type.
        /// </summary>
        private Dictionary<Type, Stack<object>> reusePools = new Dictionary<Type, Stack<object>>();

        private Stack<object> GetPool<T>() where T : new()
        {
            Type t = typeof(T);

            return GetPool( t );
        }
        private Stack<object> GetPool(Type type)
        {
            Stack<object> pool = null;

            if (reusePools.TryGetValue(type, out pool) == false)
            {
                pool = new Stack<object>();
                reusePools[type] = pool;
            }
            return pool;
        }

        public T New<T>() where T : new()
        {
            Stack<object> pool = GetPool<T>();

            if (pool.Count <= 0)
                return new T();

            // The cast only holds because Release files each object under its exact runtime type.
            return (T)pool.Pop();
        }

        public void Release(object obj)
        {
            // A null argument throws here, since GetType is called on it.
            var pool = GetPool(obj.GetType());
            pool.Push(obj);

        }
    }
}
