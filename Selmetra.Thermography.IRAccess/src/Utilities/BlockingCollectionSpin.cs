using System;
using System.Threading;
using System.Collections.Generic;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Blocking collection that uses a SpinLock instead of the WaitHandles that the BlockCollection class uses.
    /// Using this improve frame rates dramatically as it does not rely on the operating system for signaling
    /// </summary>
    /// <typeparam name="T">Type of items to store</typeparam>
    public class BlockingCollectionSpin<T>
    {
        /// <summary>
        /// Thread tracking is off, so re-entering on the same thread deadlocks instead of throwing.
        /// Every critical section only touches the queue, so none of them re-enter.
        /// </summary>
        private SpinLock _lock = new SpinLock(false);
        private Queue<T> _queue = new Queue<T>();

        /// <summary>
        /// Add item to the collection
        /// </summary>
        /// <param name="item">Item to add</param>
        public void Add(T item)
        {
            bool gotLock = false;
            try
            {
                _lock.Enter(ref gotLock);
                _queue.Enqueue(item);
            }
            finally
            {
                if (gotLock) _lock.Exit(false);
            }
        }

        /// <summary>
        /// Try to peek at an item.  This doesn't remove it from the queue.
        /// </summary>
        /// <param name="result">Item at head of queue if there is one (DEFAULT if there isn't one)</param>
        /// <returns>True if result was obtained from queue, false if nothing at head of queue</returns>
        public bool TryPeek(out T result)
        {
            bool gotLock = false;
            try
            {
                _lock.Enter(ref gotLock);

                if (_queue.Count > 0)
                {
                    result = _queue.Peek();
                    return true;
                }
                result = default(T);
                return false;
            }
            finally
            {
                if (gotLock) _lock.Exit(false);
            }
        }

        /// <summary>
        /// Take an item from the front of the collection, this method blocks if there is not item
        /// until an item is added or a timeout is reached
        /// </summary>
        /// <param name="timeout">Time to wait for an item</param>
        /// <returns>The item from the "front" of the collection</returns>
        public T Take(TimeSpan timeout)
        {
            // Integer division polls about 20 times per timeout. For example, 1 s gives 50 ms
            // sleeps. A timeout under 20 ms gives Sleep(0), which is a pure spin-yield.
            int sleepInMs = (int)timeout.TotalMilliseconds / 20;
            DateTime endTime = DateTime.Now + timeout;
            SpinWait sw = new SpinWait();
            do
            {
                bool gotLock = false;
                try
                {
                    _lock.Enter(ref gotLock);

                    if (_queue.Count > 0)
                        return _queue.Dequeue();
                }
                finally
                {
                    if (gotLock) _lock.Exit(false);
                }
                sw.SpinOnce();
                Thread.Sleep(sleepInMs); // critical - prevents massive CPU spikes!
            }
            while (endTime > DateTime.Now);

            // On a timeout this returns default(T), which callers cannot tell apart from a stored
            // default value.
            return default(T); // Timeout Reached - return default value
        }

        /// <summary>
        /// Take an item from the front of the collection, this method blocks if there is not item
        /// until an item is added
        /// </summary>
        /// <returns>The item from the "front" of the collection</returns>
        public T Take()
        {
            SpinWait sw = new SpinWait();
            while (true)
            {
                bool gotLock = false;
                try
                {
                    _lock.Enter(ref gotLock);

                    if (_queue.Count > 0)
                        return _queue.Dequeue();
                }
                finally
                {
                    if (gotLock) _lock.Exit(false);
                }
                sw.SpinOnce();
            }
        }

        /// <summary>
        /// Count of items in the BlockingCollection
        /// </summary>
        public int Count { get { return _queue.Count; } }
    }
}
