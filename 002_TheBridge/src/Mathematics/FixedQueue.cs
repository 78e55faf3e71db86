using System;

namespace TheBridge.Mathematics
{
    /// <summary>
    /// Ring buffer of fixed size: once full, each Push overwrites the oldest element.
    /// </summary>
    public class FixedQueue<T>
    {
        /// <summary>
        /// Contains a strong reference to the generic type T, so it is disposable if the generic type is disposable.
        /// </summary>
        private readonly T[] baseArray;
        public int Count;
        private int head;

        public FixedQueue(int length)
        {
            baseArray = new T[length];

            Clear();
        }

        public int MaxSize { get { return baseArray.Length; } }

        public T Max()
        {
            T ret = Count > 0 ? baseArray[0] : default(T);
            // Starts from the first stored element; an empty queue returns default.
            if (ret is IComparable) 
                for (int i = 0; i < Count; i++) 
                    if (((IComparable)ret).CompareTo(baseArray[i]) < 0) ret = baseArray[i];
            return ret;
        }

        public void Push(T value)
        {
            // Wraps the write position lazily, so head can equal the length between pushes.
            head = head % baseArray.Length;
            baseArray[head] = value;
            head++;

            if (Count < baseArray.Length) Count++;
        }

        public T ElementAt(int index)
        {
            // Index 0 is the oldest element kept. Example: length 4, after 6 pushes head is 2, so
            // index 0 maps to slot 2.
            index += head - Count;
            if (index < 0) index += baseArray.Length;
            else index %= baseArray.Length;

            return baseArray[index];
        }

        public void Clear()
        {
            Count = 0;
            head = 0;

            // Slots are cleared so old references are not kept.
            for (int i = 0; i < baseArray.Length; i++) baseArray[i] = default(T);
        }
    }
}
