/*
 * Wraps a Queue<T> and raises Enqueued synchronously on the adding thread after each item is
 * already stored, so a listener can drain items with Dequeue while Count is above zero. Dequeue on
 * an empty queue throws InvalidOperationException from Queue<T>.
 */
namespace LantaVan
{
    using System;
    using System.Collections.Generic;

    public class EventQueue<T>
    {
        public event EventHandler Enqueued;

        protected virtual void OnEnqueued()
        {
            if (Enqueued != null)
                Enqueued(this, new EventArgs());
        }

        private readonly Queue<T> queue = new Queue<T>();
        
        public virtual void Enqueue(T item)
        {
            this.queue.Enqueue(item);
            OnEnqueued();
        }

        public int Count
        {
            get { return this.queue.Count; }
        }

        public virtual T Dequeue()
        {
            return this.queue.Dequeue();
        }

    }

}
