/*
 * Snapshot for undo and redo holding a copy of the layout item list and the background image
 * bytes.
 */
using System.Collections.Generic;

namespace LayoutManager
{
    public class UndoRedoItem
    {
        private List<LayoutItem> _lst;
        private byte[] _Background;

        public UndoRedoItem(List<LayoutItem> list, byte[] image)
        {
            // The list is copied, so later changes to the caller's list leave the snapshot
            // unchanged, though the LayoutItem objects themselves are shared.
            _lst = new List<LayoutItem>(list);
            _Background = image;
        }
        public byte[] Background
        {
            get { return _Background; }
            set { if (value != null) _Background = value; }
        }
        public List<LayoutItem> ItemList 
        {
            get { return _lst; } 
            set { if (value != null) _lst = value; } 
        }
    }
}
