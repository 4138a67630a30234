/*
 * Keeps deep copies of copied layout items and texts in static lists, along with the mouse
 * position at the moment of copying. Every read hands out a fresh set of deep copies, so one copy
 * can be pasted many times without the pasted instances sharing state.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace LayoutManager
{
    public static class Clipboard
    {
        private static List<LayoutItem> _mlst_copyItems = new List<LayoutItem>();
        private static List<LayoutTexts> _mlst_copyTexts = new List<LayoutTexts>(); 
        private static Point _startPoint = new Point();

        //copy and cut
        public static void InsertItems(List<LayoutItem> lst, UIElement elem )
        {
            _mlst_copyItems.Clear();
            // The position is relative to elem and is later read back through startPoint.
            _startPoint = Mouse.GetPosition(elem);
            foreach (LayoutItem cont in lst)
            {
                _mlst_copyItems.Add(cont.DeepCopy());
            }
        }
        public static void InsertItems(List<LayoutTexts> lst, UIElement elem)
        {
            _mlst_copyTexts.Clear();
            _startPoint = Mouse.GetPosition(elem);
            foreach (LayoutTexts txt in lst)
            {
                _mlst_copyTexts.Add(txt.DeepCopy());
            }
        }

        //data copy
        public static void InsertItems(List<LayoutTexts> lst)
        {
            _mlst_copyTexts.Clear();
            foreach (LayoutTexts txt in lst)
            {
                _mlst_copyTexts.Add(txt.DeepCopy());
            }
        }
        public static void InsertItems(List<LayoutItem> lst) 
        {
            _mlst_copyItems.Clear();
            foreach (LayoutItem cont in lst)
            {
                _mlst_copyItems.Add(cont.DeepCopy());
            }
        }

        public static List<LayoutItem> GetItemsData()
        {
            List<LayoutItem> retCont = new List<LayoutItem>();
            foreach(LayoutItem it in _mlst_copyItems)
            {
                retCont.Add(it.DeepCopy());
            }
            return retCont;
        }

        public static List<LayoutTexts> GetTextsData()
        {
            List<LayoutTexts> retText = new List<LayoutTexts>();
            foreach (LayoutTexts it in _mlst_copyTexts)
            {
                retText.Add(it.DeepCopy());
            }
            return retText;     
        }

        public static Point startPoint 
        {
            get { return _startPoint; }
            set { _startPoint = value; }
        }

        /// <summary>
        /// True only when both lists are empty. Copied items alone, or texts alone, count as
        /// content.
        /// </summary>
        public static bool IsEmpty { get { return _mlst_copyItems.Count == 0 && _mlst_copyTexts.Count == 0; } }
    }
}
