using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace VelteTix.Utils
{
    /// <summary>
    /// This is a blocking queue, where Dequeue waits until an item is present. Only Enqueue and
    /// Dequeue are guarded; the other inherited Queue members are not locked.
    /// </summary>
    public class WaitingQueue<T> : Queue<T>, IDisposable
    {
        // allow appends and gets to be guarded separately, lock on separate objects.
        private object _guard = new object();

        // number of items waiting
        private Semaphore _count = new Semaphore(0, Int32.MaxValue);

        #region Queue operations

        /// <summary>
        /// This method hides Queue.Enqueue without the new keyword. A call made through a
        /// Queue&lt;T&gt; reference skips the semaphore, and Dequeue then never sees that item.
        /// </summary>
        public void Enqueue(T elem)
        {
            lock (_guard)
            {
                base.Enqueue(elem);
            }

            // increment the item count
            _count.Release();
        }

        public new T Dequeue()
        {
            // wait for an item to be available
            _count.WaitOne();

            lock (_guard)
            {
                return base.Dequeue();
            }
        }

        #endregion

        #region Management

        public void Dispose()
        {
            if (_count != null) {
                _count.Close();
                _count = null;
            }
        }

        #endregion
    }
}
