/*
 * A stack that records each push in AddedItems and each removal, with a reason, in RemovedItems,
 * for other code to drain. It also counts how many copies of each item it holds and when the first
 * copy arrived. Items can be taken from the middle, moved to the top or moved to the bottom; moves
 * leave the queues and counts unchanged. The tracking members hide those of Stack<T> with new, so
 * calls through a Stack<T> reference skip the tracking. Every change runs under one lock.
 */
using Weltezo.General.ExceptionHandling;
using Weltezo.General.Utilities;
using System;
using System.Collections.Generic;

namespace Weltezo.Menus
{
    public class TrackingStack<T, TRemovalReason> : Stack<T>
    {
        private readonly object queueLock = new object();

        /// <summary>
        /// Nothing here dequeues. Items build up until a consumer reads them.
        /// </summary>
        private Queue<(TRemovalReason, T)> removedItems = new Queue<(TRemovalReason, T)>();
        public Queue<(TRemovalReason reason, T item)> RemovedItems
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
                removedItems = value;
            }
        }

        private Queue<T> addedItems = new Queue<T>();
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
                addedItems = value;
            }
        }

        /// <summary>
        /// The number of copies of each item on the stack; the entry is removed when its last copy
        /// leaves.
        /// </summary>
        protected readonly Dictionary<T, int> keyCount = new Dictionary<T, int>();
        public IReadOnlyDictionary<T, int> ItemCounts => keyCount;

        /// <summary>
        /// The UTC time of the push that took an item's count from zero to one; later pushes of the
        /// same item leave it unchanged.
        /// </summary>
        protected readonly Dictionary<T, DateTime> addedAt = new Dictionary<T, DateTime>();
        public IReadOnlyDictionary<T, DateTime> AddedAt => addedAt;

        public new void Clear()
        {
            lock (queueLock)
            {
                // Stack enumeration goes from top to bottom, so removals are recorded in that
                // order, each with the default reason.
                foreach (var item in this)
                {
                    RemovedItems.Enqueue((default, item));
                }
                addedAt.Clear();
                keyCount.Clear();
                base.Clear();
            }
        }

        public new T Pop()
        {
            // Records the removal with the default reason.
            return Pop(default);
        }

        public T Pop(TRemovalReason reason)
        {
            lock (queueLock)
            {
                // On an empty stack this throws before anything is recorded.
                var res = base.Pop();

                RemovedItems.Enqueue((reason, res));

                var count = keyCount[res];

                if (count == 1)
                {
                    addedAt.Remove(res);
                    keyCount.Remove(res);
                }
                else
                {
                    keyCount[res] = count - 1;
                }

                return res;
            }
        }

        /// <summary>
        /// Pushing A twice leaves two A entries, a count of 2 for A, the time of the first push,
        /// and A queued twice in AddedItems.
        /// </summary>
        public new void Push(T item)
        {
            lock (queueLock)
            {
                base.Push(item);

                if (!addedAt.ContainsKey(item))
                {
                    addedAt[item] = DateTime.UtcNow;
                    keyCount[item] = 1;
                }
                else
                {
                    keyCount[item] = keyCount[item] + 1;
                }

                AddedItems.Enqueue(item);
            }
        }

        /// <summary>
        /// Moves the topmost equal copy to the top. Nothing is queued and no count changes.
        /// </summary>
        public void Raise(T item)
        {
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

        public void ToBottom(T item)
        {
            lock (queueLock)
            {
                if (!Contains(item))
                {
                    throw new InvalidOperationException("Can't raise an item that isn't in the stack - " + item.ToString());
                }

                // The rest of the stack is emptied into temp and pushed back, which keeps the
                // original order above the moved item.
                var temp = new Stack<T>();
                // Only the top-most equal copy is moved to the bottom, so the counts are not changed.
                _Remove(item);
                while (Count > 0)
                {
                    var i = base.Pop();
                    temp.Push(i);
                }

                base.Push(item);

                while (temp.Count > 0)
                {
                    base.Push(temp.Pop());
                }
            }
        }

        /// <summary>
        /// Takes out the topmost copy equal to the item, lowers its count and records the given
        /// reason.
        /// </summary>
        public void Remove(T item, TRemovalReason reason)
        {
            lock (queueLock)
            {
                if (!Contains(item))
                {
                    throw new InvalidOperationException("Can't remove an item that isn't in the stack - " + item.ToString());
                }

                _Remove(item);

                var count = keyCount[item];

                if (count == 1)
                {
                    addedAt.Remove(item);
                    keyCount.Remove(item);
                }
                else
                {
                    keyCount[item] = count - 1;
                }

                RemovedItems.Enqueue((reason, item));
            }
        }

        /// <summary>
        /// Pops items into temp until the top Equals the item, pops that one and pushes the others
        /// back in their old order. With C, B, A from top to bottom, removing B leaves C, A.
        /// Callers check Contains first, because Peek throws once the stack runs empty.
        /// </summary>
        private void _Remove(T item)
        {
            var temp = new Stack<T>();

            while (!Peek().Equals(item))
            {
                temp.Push(base.Pop());
            }

            base.Pop();

            while (temp.Count > 0)
            {
                base.Push(temp.Pop());
            }
        }
    }
}
