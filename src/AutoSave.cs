/*
 * Hands out temp file names from a shared list in round-robin order, and provides a linked list
 * used as a stack that drops its oldest entries once it grows past a limit.
 */
using System;
using System.Collections.Generic;

namespace LayoutManager
{
    public static class AutoSave 
    {
        public static List<string> mlst_tempfiles = new List<string>();
        
        /// <summary>
        /// Index that GetFile will read next. It runs 0, 1, 2, 3, 4 and then wraps to 0, so
        /// mlst_tempfiles must hold at least five names before the fifth call.
        /// </summary>
        private static int pointer = 0;

        public static string GetFile()
        {
            string s = mlst_tempfiles[pointer];
            if (pointer == 4)
            {
                pointer = 0;
            }
            else
            {
                pointer++;
            }
            return s;
        }
    }


    [Serializable]
    public class LimitedStack<T> : LinkedList<T>
    {
        private int _maxItems;
        /// <summary>
        /// The setter drops items from the front, the oldest end, until Count fits the new limit.
        /// Lowering the limit from 5 to 3 on a full stack removes the two oldest items.
        /// </summary>
        public int MaxItems
        {
            get { return _maxItems; }
            set 
            {
                //Dequeue if needed
                while (Count > value)
                {
                    this.RemoveFirst();
                }
                _maxItems = value; 
            }
        }

        public LimitedStack(int num)
        {
            _maxItems = num;
        }

        /// <summary>
        /// On an empty stack Last is null, so both Peek and Pop throw NullReferenceException.
        /// </summary>
        public T Peek()
        {
            return this.Last.Value;
        }

        public T Pop()
        {
            T retValue = this.Last.Value;
            this.RemoveLast();
            return retValue;
        }

        public void Push(T value)
        {
            LinkedListNode<T> node = new LinkedListNode<T>(value);
            this.AddLast(node);
            //Dequeue if needed
            if (this.Count > _maxItems)
            {
                this.RemoveFirst();
            }
        }
    }
}
