/*
 * A WPF control for a text label on the layout canvas, which is also a LINQ to SQL entity for the
 * MM_C_LayoutTexts table and supports custom binary serialization. Its property setters raise Text
 * or Position change events, and the control's own handler turns these into label contents and a
 * canvas margin. The visuals therefore follow the data however it is set: through a constructor,
 * deserialization, a database load or DeepCopy. The context-menu handlers act on the shared
 * selection in MainWindow, either copying it to Clipboard or deleting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Data.Common;
using System.Data;
using System.Data.SqlClient;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization;
using System.Data.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Resources;

namespace LayoutManager
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.MM_C_LayoutTexts")]
    [Serializable]
    public partial class LayoutTexts : UserControl, INotifyPropertyChanged, ISerializable
    {
        #region Fields
        private int _id;
        private int _layoutId;
        private string _textCz;
        private string _textEn;
        private string _number;
        private int _onlineX;
        private int _onlineY;
        /// <summary>
        /// Holds the parent layout. Its HasLoadedOrAssignedValue flag tells the Layout setter
        /// whether the reference has ever been set.
        /// </summary>
        private EntityRef<LayoutClass> _layout;
        #endregion

        #region Constructor

        public LayoutTexts()
        {
            InitializeComponent();
            // Hooked in every constructor before any property is assigned, so the very first
            // assignment already updates the labels and margin.
            this.PropertyChanged += new PropertyChangedEventHandler(LayoutTextsPropertyChanged);
        }

        public LayoutTexts(string cz, string en, string num)
        {
            InitializeComponent();
            this.PropertyChanged += new PropertyChangedEventHandler(LayoutTextsPropertyChanged);
            TextCz = cz;
            TextEn = en;
            Number = num;
        }

        public LayoutTexts(string cz, string en, string num,Point p)
        {
            InitializeComponent();
            this.PropertyChanged += new PropertyChangedEventHandler(LayoutTextsPropertyChanged);
            TextCz = cz;
            TextEn = en;
            Number = num;
            // The coordinates are truncated to whole numbers, so 12.7 becomes 12, because the
            // columns are integers.
            OnlineX = (int)p.X;
            OnlineY = (int)p.Y;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The database fills this on insert, and AutoSync copies the generated value back into Id.
        /// </summary>
        [Column(Name = "Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [Column(Name = "LayoutId", DbType = "Int NULL")]
        public int LayoutId
        {
            get { return _layoutId; }
            set { _layoutId = value; }
        }

        [Column(Name = "TextCz", DbType = "VarChar(30) NULL")]
        public string TextCz
        {
            get { return _textCz; }
            set
            {
                _textCz = value;
                // Raises Text rather than TextCz, so the handler refreshes all three labels
                // together; TextEn and Number do the same.
                SendPropertyChanged("Text");
            }
        }

        [Column(Name = "TextEn", DbType = "VarChar(30) NULL")]
        public string TextEn
        {
            get { return _textEn; }
            set
            {
                _textEn = value;
                SendPropertyChanged("Text");
            }
        }

        [Column(Name = "Number", DbType = "VarChar(10) NULL")]
        public string Number
        {
            get { return _number; }
            set
            {
                _number = value;
                SendPropertyChanged("Text");
            }
        }

        [Column(Name = "Online_X", DbType = "Int NULL")]
        public int OnlineX
        {
            get { return _onlineX; }
            set
            {
                // Both coordinates raise Position, which rebuilds the whole margin from the two
                // values.
                _onlineX = value;
                SendPropertyChanged("Position");
            }
        }

        [Column(Name = "Online_Y", DbType = "Int NULL")]
        public int OnlineY
        {
            get { return _onlineY; }
            set
            {
                _onlineY = value;
                SendPropertyChanged("Position");
            }
        }

        [Association(Name = "MM_C_Layout_MM_C_LayoutTexts", Storage = "_layout", ThisKey = "LayoutId", OtherKey = "Id", IsForeignKey = true)]
        public LayoutClass Layout
        {
            get { return _layout.Entity; }
            set
            {
                LayoutClass previousValue = _layout.Entity;
                // Keeps both ends of the relation in step. It removes this text from the old
                // layout's MM_C_LayoutTexts, adds it to the new one, and copies the layout's Id
                // into LayoutId, or 0 when cleared. The HasLoadedOrAssignedValue check lets a
                // first assignment of null still run.
                if (previousValue != value || !_layout.HasLoadedOrAssignedValue)
                {
                    if (previousValue != null)
                    {
                        _layout.Entity = null;
                        previousValue.MM_C_LayoutTexts.Remove(this);
                    }
                    _layout.Entity = value;
                    if (value != null)
                    {
                        value.MM_C_LayoutTexts.Add(this);
                        _layoutId = value.Id;
                    }
                    else
                    {
                        _layoutId = 0;
                    }
                    SendPropertyChanged("Layout");
                }
            }
        }
        #endregion

        #region Implement ISerializable
        /// <summary>
        /// Custom serializer
        /// Deserialize
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected LayoutTexts(SerializationInfo info, StreamingContext context)
        {
            InitializeComponent();
            this.PropertyChanged += new PropertyChangedEventHandler(LayoutTextsPropertyChanged);
            // Deserialization restores LayoutId but not the Layout reference, so Layout reads as
            // null afterwards.
            this._layout = default(EntityRef<LayoutClass>);
            Id = info.GetInt32("Id");
            LayoutId = info.GetInt32("LayoutId");
            TextCz = info.GetString("TextCz");
            TextEn = info.GetString("TextEn");
            OnlineX = info.GetInt32("Online_X");
            OnlineY = info.GetInt32("Online_Y");
            Number = info.GetString("Number");
        }

        /// <summary>
        /// Custom serializer
        /// Serialize
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The keys must match those the deserializing constructor reads. The coordinates use
            // the column names Online_X and Online_Y, not the property names.
            info.AddValue("Id", this.Id);
            info.AddValue("LayoutId", this.LayoutId);
            info.AddValue("TextCz", this.TextCz);
            info.AddValue("TextEn", this.TextEn);
            info.AddValue("Online_X", this.OnlineX);
            info.AddValue("Online_Y", this.OnlineY);
            info.AddValue("Number", this.Number);
        }

        #endregion

        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// setting position or text changes requires update to current instance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void LayoutTextsPropertyChanged(object sender, EventArgs arg)
        {
            // Any other name, such as Layout, is ignored here.
            switch (((PropertyChangedEventArgs)arg).PropertyName)
            {
                case "Position":
                    Margin = new Thickness(OnlineX, OnlineY, 0, 0);
                    break;
                case "Text":
                    // Null texts are shown as empty strings.
                    LabelCz.Content = TextCz ?? String.Empty;
                    LabelEn.Content = TextEn ?? String.Empty;
                    LabelNumber.Content = Number ?? String.Empty;
                    break;
            }
        }

        #endregion

        #region EventHandling

        private void OnControlDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the text editor as a modal dialog on this instance. Setting Handled stops the
            // double click from bubbling up to the parent elements.
            TextMngr tm = new TextMngr(this);
            tm.ShowDialog();
            e.Handled = true;
        }

        public void Select()
        {
            // This only changes the look. Membership in the selection is kept in
            // MainWindow.MdevDragTexts.
            this.Opacity = 0.7;
            this.BorderBrush = Brushes.MediumBlue;
        }

        public void Deselect()
        {
            this.Opacity = 1;
            this.BorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// The parent must be a Canvas. Otherwise the cast yields null and the call throws.
        /// </summary>
        public void Delete()
        {
            (this.Parent as Canvas).Children.Remove(this);
            MainWindow.MlstTextsList.Remove(this);
        }

        /// <summary>
        /// Copies the column values into a new control but not the Layout reference. The copy's own
        /// handler updates its labels and margin as each property is set.
        /// </summary>
        public LayoutTexts DeepCopy()
        {
            LayoutTexts copy = new LayoutTexts();
            copy.Id = this.Id;
            copy.LayoutId = this.LayoutId;
            copy.TextCz = this.TextCz;
            copy.TextEn = this.TextEn;
            copy.OnlineX = this.OnlineX;
            copy.OnlineY = this.OnlineY;
            copy.Number = this.Number;
            return copy;
        }
        #endregion

        #region Context Menu EventHandling
        private void ItemCopy(object sender, RoutedEventArgs e)
        {
            // If this text is not in the current selection, the selection is replaced by this text
            // alone. Otherwise the whole selection, including any selected layout items, is
            // copied.
            if (MainWindow.MdevDragTexts.Count == 0 || !MainWindow.MdevDragTexts.Contains(this))
            {
                MainWindow.Deselect();
                MainWindow.Select(this);
            }
            // Both lists are recorded relative to the same canvas, so startPoint ends up as the
            // mouse position on it.
            Clipboard.InsertItems(MainWindow.MdevDragDevice, this.Parent as Canvas);
            Clipboard.InsertItems(MainWindow.MdevDragTexts, this.Parent as Canvas);
        }

        private void ItemCut(object sender, RoutedEventArgs e)
        {
            // Copy runs first, so the clipboard holds the selection before it is removed.
            ItemCopy(sender, e);
            ItemDelete(sender, e);
        }

        private void ItemDelete(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).UpdateUndoBuffer();
            if (MainWindow.MdevDragTexts.Count == 0 || !MainWindow.MdevDragTexts.Contains(this))
            {
                MainWindow.Deselect();
                MainWindow.Select(this);
            }
            foreach (LayoutItem dl in MainWindow.MdevDragDevice)
            {
                dl.Delete();
            }
            foreach (LayoutTexts l in MainWindow.MdevDragTexts)
            {
                l.Delete();
            }
            // The selection lists are emptied after the loops, so the deleted controls no longer
            // count as selected.
            MainWindow.MdevDragDevice.Clear();
            MainWindow.MdevDragTexts.Clear();
        }

        private void IconProperties(object sender, RoutedEventArgs e)
        {
            // Opens the same editor as a double click, this time from the context menu.
            TextMngr tm = new TextMngr(this);
            tm.ShowDialog();
        }
        #endregion
    }
}
