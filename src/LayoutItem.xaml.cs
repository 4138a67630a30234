/*
 * A WPF control that places one shape icon on a layout canvas and is also a LINQ to SQL row of
 * dbo.MM_C_LayoutItems. Each column setter raises PropertyChanging and PropertyChanged only when
 * the value differs. The control listens to its own PropertyChanged in LayoutItemPropertyChanged,
 * so setting a coordinate, ShapeId or MonitorScale moves, reloads or resizes the icon.
 * Context-menu handlers work on the selection lists held statically in MainWindow. Serialization
 * writes the eight column values, and DeepCopy uses it to build a detached copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace LayoutManager
{
    [Serializable]
    [Table(Name = "dbo.MM_C_LayoutItems")]
    public partial class LayoutItem : UserControl, INotifyPropertyChanging, INotifyPropertyChanged, ISerializable
    {
        /// <summary>
        /// One shared instance with an empty property name, reused by every SendPropertyChanging
        /// call instead of allocating new args per change.
        /// </summary>
        private static readonly PropertyChangingEventArgs EmptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

        /// <summary>
        /// Popup created once per item; ShowInfo adds it to the parent canvas and SmallInfo removes
        /// itself on mouse leave.
        /// </summary>
        private readonly SmallInfo _info = new SmallInfo();

        private readonly Mutex _infoMutex = new Mutex();

        /// <summary>
        /// Cleared whenever Wrkctrid changes, so an edited work-centre id counts as unvalidated.
        /// </summary>
        private bool _valid;

        private string _shapeName;

        private int _id;

        private int _layoutId;

        /// <summary>
        /// Starts as an empty string rather than null because the column is declared NOT NULL.
        /// </summary>
        private string _wrkctrid = "";

        private int _shapeId;

        private int _onlineX;

        private int _onlineY;

        private decimal _lcdScale;

        private decimal _monitorScale;

        private EntityRef<LayoutClass> _layout;

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        public LayoutItem()
        {
            this.InitializeComponent();

            WRKCTRID_Label.DataContext = this;
            this._layout = default(EntityRef<LayoutClass>);

            PropertyChanged += LayoutItemPropertyChanged;

            MouseDoubleClick += ControlDoubleClick;

        }

        public LayoutItem(int shapeId, double x, double y)
        {
            this.InitializeComponent();


            // ShapeId is set to -1 before the handler is attached, so no event fires here. The
            // later ShapeId = shapeId then differs from the stored value and raises the change
            // that loads the icon, even when shapeId is 0, the field's default.
            ShapeId = -1;

            PropertyChanged += LayoutItemPropertyChanged;

            MouseDoubleClick += ControlDoubleClick;


            // These are set after the handler is attached, so each assignment updates Margin;
            // fractional pixels are truncated by the int cast.
            OnlineX = (int)x;
            OnlineY = (int)y;
            ShapeId = shapeId;

            // MonitorScale is set after ShapeId. While the icon loads, the scale is still 0 and
            // the size comes out as 0; this assignment then raises Monitor_Scale and resizes the
            // icon to its real size.
            MonitorScale = (decimal)((MainWindow)Application.Current.MainWindow).ItemScale;

            WRKCTRID_Label.DataContext = this;
        }

        protected LayoutItem(SerializationInfo info, StreamingContext context)
        {
            this.InitializeComponent();

            WRKCTRID_Label.DataContext = this;
            this._layout = default(EntityRef<LayoutClass>);

            PropertyChanged += LayoutItemPropertyChanged;

            MouseDoubleClick += ControlDoubleClick;

            // Values are applied through the property setters after the handler is attached, so
            // the icon, position and size are rebuilt. ShapeId comes before Monitor_Scale for the
            // same reason as in the shape constructor.
            Id = info.GetInt32("Id");
            LayoutId = info.GetInt32("LayoutId");
            Wrkctrid = info.GetString("WRKCTRID");
            ShapeId = info.GetInt32("ShapeId");
            OnlineX = info.GetInt32("Online_X");
            OnlineY = info.GetInt32("Online_Y");
            LcdScale = info.GetDecimal("LCD_Scale");
            MonitorScale = info.GetDecimal("Monitor_Scale");
        }

        private void ItemCopy(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, or the right-clicked item is not in the selection, the
            // selection is replaced by this item alone; otherwise the whole selection is used.
            if ((MainWindow.MdevDragDevice.Count == 0) ||
                (!MainWindow.MdevDragDevice.Contains(this)))
            {
                MainWindow.Deselect();
                MainWindow.Select(this);
            }

            // Both selected devices and selected texts are handed over together with the canvas
            // they sit on.
            Clipboard.InsertItems(MainWindow.MdevDragDevice, (Canvas)Parent);
            Clipboard.InsertItems(MainWindow.MdevDragTexts, (Canvas)Parent);
        }

        private void ItemCut(object sender, RoutedEventArgs e)
        {
            // Copy must run first, because ItemDelete clears the selection lists it reads.
            ItemCopy(sender, e);

            ItemDelete(sender, e);
        }

        /// <summary>
        /// Deletes every selected device and text, or only this item if it is outside the
        /// selection.
        /// </summary>
        private void ItemDelete(object sender, RoutedEventArgs e)
        {
            //save change for undo/redo
            ((MainWindow)Application.Current.MainWindow).UpdateUndoBuffer();

            if ((MainWindow.MdevDragDevice.Count == 0) ||
                (!MainWindow.MdevDragDevice.Contains(this)))
            {
                MainWindow.Deselect();
                MainWindow.Select(this);
            }

            foreach (var dev in MainWindow.MdevDragDevice)
            {
                dev.Delete();
            }
            foreach (var text in MainWindow.MdevDragTexts)
            {
                text.Delete();
            }

            // The lists are cleared after the loops rather than inside them, because changing a
            // list while a foreach walks it throws.
            MainWindow.MdevDragDevice.Clear();
            MainWindow.MdevDragTexts.Clear();
        }

        private void IconProperties(object sender, RoutedEventArgs e)
        {
            var properties = new LayoutItemMngr(this);
            properties.ShowDialog();
        }

        /// <summary>
        /// Opens the item's property dialog modally. Once the dialog closes, the main window
        /// revalidates items, since the dialog may have changed them.
        /// </summary>
        private void ControlDoubleClick(object sender, RoutedEventArgs e)
        {
            var properties = new LayoutItemMngr(this);
            properties.ShowDialog();
            // Marks the double-click handled so it does not bubble further.
            e.Handled = true;

            ((MainWindow)Application.Current.MainWindow).ItemValidate();
        }

        /// <summary>
        /// Meant to run off the UI thread. It waits 1.5 s and then, unless the thread was aborted,
        /// marshals adding the popup onto the parent's dispatcher, because only the owning thread
        /// may change Children.
        /// </summary>
        public void ShowInfo()
        {
            Thread.Sleep(1500);
            if (Thread.CurrentThread.ThreadState != ThreadState.Aborted)
            {
                Parent.Dispatcher.Invoke(
                                 DispatcherPriority.Normal,
                                 (ThreadStart)delegate
                                     {
                                         ((Canvas)Parent).Children.Add(_info);
                                     });
            }
        }

        /// <summary>
        /// Brings the visual state in line with the stored column values, e.g. after the values
        /// were filled without going through the constructors. It positions the item, loads the
        /// icon only if none is set, and raises Monitor_Scale to recompute the size.
        /// </summary>
        public void Initialize()
        {
            Margin = new Thickness(OnlineX, OnlineY, 0, 0);

            if (img_icon.Source == null)
            {
                img_icon.Source = MainWindow.MlstImageLibrary
                    .Where(img => img.id == ShapeId)
                    .Select(img => img.ShapeBitmap)
                    .FirstOrDefault();
            }

            SendPropertyChanged("Monitor_Scale");
        }

        public void Select()
        {
            Opacity = 0.7;
            BorderBrush = Brushes.MediumBlue;
        }

        public void Deselect()
        {
            Opacity = 1;
            BorderBrush = Brushes.Transparent;
        }

        /// <summary>
        /// Parent must be a Canvas, or the cast throws; the item is also dropped from the main
        /// device list.
        /// </summary>
        public void Delete()
        {
            ((Canvas)Parent).Children.Remove(this);

            MainWindow.MlstDeviceList.Remove(this);
        }

        public bool Valid
        {
            get
            {
                return _valid;
            }
            set
            {
                _valid = value;
            }
        }

        /// <summary>
        /// The getter returns the name cached by the ShapeId handler. The setter looks up the id of
        /// the first library shape with that name and assigns it, which fires the ShapeId handler
        /// that sets _shapeName. An unknown name yields id 0.
        /// </summary>
        public string ShapeName
        {
            get { return _shapeName; }
            set
            {
                ShapeId = MainWindow.MlstImageLibrary
                    .Where(shape => shape.Name == value)
                    .Select(shape => shape.id)
                    .FirstOrDefault();

            }
        }

        public static List<ShapeClass> ShapeList
        {
            get
            {
                return ((MainWindow)Application.Current.MainWindow).MlstImageList;
            }

        }

        /// <summary>
        /// Reacts to this item's own property changes; the case labels must match the strings
        /// passed to SendPropertyChanged by the setters.
        /// </summary>
        void LayoutItemPropertyChanged(object sender, EventArgs arg)
        {
            switch (((PropertyChangedEventArgs)arg).PropertyName)
            {
                case "Online_X":
                    Margin = new Thickness(OnlineX, OnlineY, 0, 0);
                    break;

                case "Online_Y":
                    Margin = new Thickness(OnlineX, OnlineY, 0, 0);
                    break;

                case "ShapeId":
                    try
                    {
                        // The lookup is by id; if no shape matches, the icon keeps whatever the
                        // second lookup returns and _shapeName keeps its old value.
                        ShapeClass shape = MainWindow.MlstImageLibrary
                            .Where(x => x.id == ShapeId)
                            .FirstOrDefault();

                        if (shape != null)
                        {
                            img_icon.Source = shape.ShapeBitmap;
                            _shapeName = shape.Name;
                        }
                        else
                        {
                            img_icon.Source = MainWindow.MlstImageLibrary
                                .Where(x => x.id == ShapeId)
                                .Select(y => y.ShapeBitmap)
                                .FirstOrDefault();
                        }

                    }
                    catch (Exception)
                    {
                        // On failure, the id is wrapped into the range of the library size, e.g.
                        // 12 with 10 shapes becomes 2. If the new value differs, the setter
                        // re-enters this handler.
                        ShapeId %= MainWindow.MlstImageLibrary.Count;
                    }
                    if (img_icon.Source != null)
                    {
                        // The size scales with MonitorScale as a percentage truncated to int, with
                        // height stretched by 1.2. For a 200x100 icon at scale 150: Width =
                        // 200/100*150 = 300, Height = 100*1.8 = 180.
                        Height = img_icon.Source.Height * (1.2 * (int)MonitorScale / 100);
                        Width = (img_icon.Source.Width / 100) * (int)MonitorScale;
                    }
                    break;

                case "Monitor_Scale":
                    if (img_icon.Source != null)
                    {
                        Height = img_icon.Source.Height * (1.2 * (int)MonitorScale / 100);
                        Width = (img_icon.Source.Width / 100) * (int)MonitorScale;
                    }
                    break;

                case "Wrkctrid":
                    Valid = false;
                    break;
            }
        }

        [Column(Name = "Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    SendPropertyChanging();
                    _id = value;
                    SendPropertyChanged("Id");
                }
            }
        }

        [Column(Name = "LayoutId", DbType = "Int NOT NULL")]
        public int LayoutId
        {
            get { return _layoutId; }
            set
            {
                if (_layoutId != value)
                {
                    SendPropertyChanging();
                    _layoutId = value;
                    SendPropertyChanged("LayoutId");
                }
            }
        }

        [Column(Name = "WRKCTRID", DbType = "VarChar(14) NOT NULL", CanBeNull = false)]
        public string Wrkctrid
        {
            get { return _wrkctrid; }
            set
            {
                if (_wrkctrid != value)
                {
                    SendPropertyChanging();
                    _wrkctrid = value;
                    SendPropertyChanged("Wrkctrid");
                }
            }
        }

        [Column(Name = "ShapeId", DbType = "Int NOT NULL")]
        public int ShapeId
        {
            get { return _shapeId; }
            set
            {
                if (_shapeId != value)
                {
                    SendPropertyChanging();
                    _shapeId = value;
                    SendPropertyChanged("ShapeId");
                }
            }
        }

        [Column(Name = "Online_X", DbType = "Int NOT NULL")]
        public int OnlineX
        {
            get { return _onlineX; }
            set
            {
                if (_onlineX != value)
                {
                    SendPropertyChanging();
                    _onlineX = value;
                    SendPropertyChanged("Online_X");
                }
            }
        }

        [Column(Name = "Online_Y", DbType = "Int NOT NULL")]
        public int OnlineY
        {
            get { return _onlineY; }
            set
            {
                if (_onlineY != value)
                {
                    SendPropertyChanging();
                    _onlineY = value;
                    SendPropertyChanged("Online_Y");
                }
            }
        }

        [Column(Name = "LCD_Scale", DbType = "Decimal(18,0) NULL")]
        public decimal LcdScale
        {
            get { return _lcdScale; }
            set
            {
                if (_lcdScale != value)
                {
                    SendPropertyChanging();
                    _lcdScale = value;
                    SendPropertyChanged("LCD_Scale");
                }
            }
        }

        [Column(Name = "Monitor_Scale", DbType = "Decimal(18,0) NULL")]
        public decimal MonitorScale
        {
            get { return _monitorScale; }
            set
            {
                if (_monitorScale != value)
                {
                    SendPropertyChanging();
                    _monitorScale = value;
                    SendPropertyChanged("Monitor_Scale");
                }
            }
        }

        [Association(Name = "MM_C_Layout_MM_C_LayoutItem", Storage = "_layout", ThisKey = "LayoutId", OtherKey = "Id", IsForeignKey = true)]
        public LayoutClass MainLayout
        {
            // Standard association sync: the item is unlinked from the previous layout's item
            // collection before being added to the new one.
            get { return _layout.Entity; }
            set
            {
                LayoutClass previous = _layout.Entity;
                // HasLoadedOrAssignedValue lets the first assignment run even when both old and
                // new values are null.
                if (previous != value || !_layout.HasLoadedOrAssignedValue)
                {
                    SendPropertyChanging();
                    if (previous != null)
                    {
                        _layout.Entity = null;
                        previous.MM_C_LayoutItems.Remove(this);
                    }
                    _layout.Entity = value;
                    if (value != null)
                    {
                        value.MM_C_LayoutItems.Add(this);
                        // The key field is written directly, so no LayoutId change event fires. A
                        // null layout resets the key to 0.
                        _layoutId = value.Id;
                    }
                    else
                    {
                        _layoutId = 0;
                    }
                    SendPropertyChanged("MainLayout");
                }
            }
        }

        /// <summary>
        /// Round-trips the item through GetObjectData and the serialization constructor, so the
        /// copy gets a fresh control with the same eight column values, Id included. It has no
        /// layout entity attached and is not on any canvas.
        /// </summary>
        public LayoutItem DeepCopy()
        {
            var context = new StreamingContext(StreamingContextStates.Clone);
            var info = new SerializationInfo(typeof(LayoutItem), new FormatterConverter());
            GetObjectData(info, context);
            return new LayoutItem(info, context);
        }

        protected virtual void SendPropertyChanging()
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, EmptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The key names must match those read by the serialization constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", Id);
            info.AddValue("LayoutId", LayoutId);
            info.AddValue("LCD_Scale", LcdScale);
            info.AddValue("Monitor_Scale", MonitorScale);
            info.AddValue("Online_X", OnlineX);
            info.AddValue("Online_Y", OnlineY);
            info.AddValue("ShapeId", ShapeId);
            info.AddValue("WRKCTRID", Wrkctrid);
        }
    }
}
