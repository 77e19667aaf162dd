#region Using
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Weltezo.Menus.MenuDecoder;
#endregion // Using

namespace Weltezo.Menus
{
    /// <summary>
    /// Generic tracking stack - the basic stack class but also keeps track of stuff being removed and added
    /// </summary>
    public class TrackingStack<T> : Stack<T>
    {
        public Queue<T> RemovedItems
        {
            get
            {
                lock (queueLock)
                {
                    return removedItems;
                }
            }
            protected set
            {
                // Just for serialisation
                removedItems = value;
            }
        }

        public Queue<T> AddedItems
        {
            get
            {
                lock (queueLock)
                {
                    return addedItems;
                }
            }
            protected set
            {
                // Just for serialisation
                addedItems = value;
            }
        }

        /// <summary>
        /// Clear the stack
        /// </summary>
        public new void Clear()
        {
            // Enumeration runs top to bottom, so RemovedItems receives the items in the order Pop
            // would have returned them.
            lock (queueLock)
            {
                foreach(var i in this)
                {
                    RemovedItems.Enqueue(i);
                }
                base.Clear();
            }
        }

        /// <summary>
        /// Pop the top element off the stack
        /// </summary>
        /// <returns>The top item on the stack</returns>
        public new T Pop()
        {
            // These methods hide rather than override Stack<T> members, so calls made through a
            // Stack<T> reference skip the tracking.
            lock (queueLock)
            {
                T t = base.Pop();
                RemovedItems.Enqueue(t);
                return t;
            }
        }

        /// <summary>
        /// Add a new item to the stack
        /// </summary>
        /// <param name="item">The new item to add</param>
        public new void Push(T item)
        {
            lock (queueLock)
            {
                base.Push(item);
                AddedItems.Enqueue(item);
            }
        }

        /// <summary>
        /// Guards both the stack contents and the two queues, so a change and its record happen
        /// together.
        /// </summary>
        object queueLock = new object();

        Queue<T> removedItems = new Queue<T>();
        Queue<T> addedItems = new Queue<T>();


        /// <summary>
        /// Moves an existing item to the top of the stack
        /// </summary>
        /// <param name="item">the item to raise to top</param>
        public void Raise(T item)
        {
            // A raise only reorders the stack, so nothing goes into AddedItems or RemovedItems.
            lock (queueLock)
            {
                if (!Contains(item))
                {
                    throw new InvalidOperationException("Can't raise an item that isn't in the stack - " + item.ToString());
                }
                _Remove(item);
                base.Push(item);
            }
        }

        /// <summary>
        /// Moves an existing item to the bottom of the stack
        /// </summary>
        /// <param name="item">the item to lower to the bottom</param>
        public void ToBottom(T item)
        {
            // A move to the bottom only reorders the stack and is not recorded in either queue.
            lock (queueLock)
            {
                if (!Contains(item))
                {
                    throw new InvalidOperationException("Can't raise an item that isn't in the stack - " + item.ToString());
                }

                // Every entry equal to item is dropped and a single copy is pushed at the bottom.
                // The others are restored in their original order: with A on top, then B, then C,
                // lowering A gives B, C, A.
                var tmp = new Stack<T>();
                while (Count > 0)
                {
                    var removedItem = base.Pop();
                    if (!removedItem.Equals(item))
                        tmp.Push(removedItem);
                }
                base.Push(item);

                while (tmp.Count > 0)
                {
                    base.Push(tmp.Pop());
                }
            }
        }

        /// <summary>
        /// Remove the given item from the stack - can be anywhere in the stack
        /// </summary>
        /// <param name="item">The item to remove</param>
        public void Remove(T item)
        {
            lock (queueLock)
            {
                // Checked first because _Remove would otherwise pop until the stack is empty and
                // Peek throws.
                if (!Contains(item))
                {
                    throw new InvalidOperationException("Can't remove an item that isn't in the stack - " + item.ToString());
                }
                _Remove(item);

                // Track it
                RemovedItems.Enqueue(item);
            }
        }

        /// <summary>
        /// Remove the given item from the stack - private function
        /// </summary>
        /// <param name="item">The item to remove</param>
        void _Remove(T item)
        {
            // The caller must have confirmed the item is present. Items above it are parked in tmp
            // and pushed back, which keeps their order: with A on top of B and C, removing B
            // leaves A on top of C.
            var tmp = new Stack<T>();
            while (!Peek().Equals(item))
            {
                tmp.Push(base.Pop());
            }
            // Remove the item
            base.Pop();
            // Replace everything
            while (tmp.Count > 0)
            {
                base.Push(tmp.Pop());
            }
        }
    }
}
