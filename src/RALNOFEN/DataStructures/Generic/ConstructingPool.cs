using System;
using System.Collections.Generic;

namespace RALNOFEN.DataStructures.Generic
{
    /// <summary>
    /// A pool of reusable objects: CheckOut hands out an idle object (building a new one when none is idle),
    /// CheckInAll returns every handed-out object to the idle set.
    /// </summary>
    public class ConstructingPool<T>
    {
        private readonly Func<T> constructor;
        private readonly Stack<T> idle = new Stack<T>();
        private readonly List<T> checkedOut = new List<T>();

        public ConstructingPool(Func<T> constructor)
        {
            this.constructor = constructor ?? throw new ArgumentNullException(nameof(constructor));
        }

        /// <summary>
        /// Called on each object as it is handed out.
        /// </summary>
        public Action<T> onCheckOut { get; set; }

        /// <summary>
        /// Called on each object as it returns to the pool.
        /// </summary>
        public Action<T> onCheckIn { get; set; }

        public T CheckOut()
        {
            T item = idle.Count > 0 ? idle.Pop() : constructor();
            checkedOut.Add(item);
            onCheckOut?.Invoke(item);
            return item;
        }

        public void CheckInAll()
        {
            foreach (T item in checkedOut)
            {
                onCheckIn?.Invoke(item);
                idle.Push(item);
            }

            checkedOut.Clear();
        }
    }
}
