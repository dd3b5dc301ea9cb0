using System;
using System.Collections.Generic;

namespace BriroVio.Middleware.Misc
{
    /// <summary>
    /// This class only implements the methods used by 
    /// Publisher/Subscriber communication substrate.
    /// </summary>
    public class Deque<T> : LinkedList<T> 
    {
        /// <summary>
        /// Indexer added to the link list so it can mimic a Vector.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public T this[int index]
        {
            get
            {
                // Throws for an index outside 0 to Count - 1, including any index on an empty
                // list.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("Index: " + index + ", Size: " + Count);

                LinkedListNode<T> node;

                // Walks from whichever end is nearer, so access costs O(min(index, Count - index))
                // and never O(1).
                if (index < (Count >> 1))
                {
                    node = First;
                    for (int i = 0; i < index; i++)
                    {
                        node = node.Next;
                    }
                }
                else
                {
                    node = Last;
                    for (int i = (Count - 1); i > index; i--)
                    {
                        node = node.Previous;
                    }
                }

                return node.Value;
            }
        }
    }
}
