/*
 * Runs the layout editor window, where devices taken from a shape library and free text labels are
 * placed on a canvas, then selected, dragged, copied and pasted, with a grid view for editing
 * devices by WRKCTRID. The static lists MlstDeviceList and MlstTextsList hold the current layout's
 * content, and MdevDragDevice and MdevDragTexts hold the selection. Editing handlers such as drop,
 * paste and background change push a snapshot with UpdateUndoBuffer, change the lists, then call
 * MainCanvasRefresh, which rebuilds the canvas and reruns validation. Layouts are written to and
 * read from XML files or a database through LINQ to SQL, and a timer autosaves every 15 minutes to
 * temp files. Editing stays disabled until LayoutEnable(true) runs from New or from a successful
 * file or database load.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Shapes;
using System;
using System.Data.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Printing;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using IO = System.IO;

namespace LayoutManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Devices of the current layout, shared statically with the selection helpers. Deserialize
        /// and SqlDeserialize replace the list instance rather than clearing it, so bindings such
        /// as RowView.ItemsSource must be set again after a load.
        /// </summary>
        public static List<LayoutItem> MlstDeviceList = new List<LayoutItem>();
        /// <summary>
        /// Text labels of the current layout. Like the device list, loading replaces the instance,
        /// while New and undo/redo clear and refill it.
        /// </summary>
        public static List<LayoutTexts> MlstTextsList = new List<LayoutTexts>();

        /// <summary>
        /// currently selected items --> selected by drag, select + drag multiple, ctrl+drag copy
        /// </summary>
        public static List<LayoutItem> MdevDragDevice = new List<LayoutItem>();

        /// <summary>
        /// Selected text labels, kept parallel to MdevDragDevice. Mouse move treats a non-empty
        /// selection in either list as a drag in progress.
        /// </summary>
        public static List<LayoutTexts> MdevDragTexts = new List<LayoutTexts>();


        /// <summary>
        /// Shapes shown in the left list box. They are reloaded from DataSourceClass whenever a
        /// shape or preference dialog closes, and the list box is rebound only if the result is not
        /// null.
        /// </summary>
        public static List<ShapeClass> MlstImageLibrary = new List<ShapeClass>();
        /// <summary>
        /// Metadata and background image bytes of the layout being edited. Undo snapshots also
        /// carry deep copies of the devices and texts in its child collections.
        /// </summary>
        public LayoutClass Layout;

        /// <summary> 
        /// undo/redo buffering
        /// </summary>
        private readonly LimitedStack<LayoutClass> _undoBuffer = new LimitedStack<LayoutClass>(10);

        /// <summary>
        /// Filled only by UndoRedoAction during an undo. UpdateUndoBuffer clears it, so any new
        /// edit discards the redo history.
        /// </summary>
        private readonly LimitedStack<LayoutClass> _redoBuffer = new LimitedStack<LayoutClass>(10);

        /// <summary>
        /// delay by 15 minutes
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        /// <summary>
        /// stores error with devices and screen dimensions
        /// </summary>
        private readonly List<ErrorItem> _mlstError = new List<ErrorItem>();

        /// <summary>
        /// Set only through DataBaseEnable and read when the window initializes and after the
        /// preferences dialog, to switch the database menu items and buttons.
        /// </summary>
        private static bool _databaseEnable;

        /// <summary>
        /// Set on the first mouse move of a Ctrl-drag, so the selection is copied only once per
        /// Ctrl press. MainCanvasKeyUp clears it when LeftCtrl is released.
        /// </summary>
        private static bool _ctrlPressed; // paste over selection = select new

        /// <summary>
        /// True once a layout is open for editing. It gates the save prompt, Save As, autosave and
        /// the wording of database validation errors.
        /// </summary>
        private static bool _editEnable;

        /// <summary>
        /// Result of the last Save or Save As. SaveCurrentLayoutCheck resets it before saving and
        /// reads it afterwards to decide whether to cancel.
        /// </summary>
        private bool _layoutSaved;

        /// <summary>
        /// Canvas position of the last left-button press. It is the anchor for drag offsets and one
        /// corner of the selection rectangle.
        /// </summary>
        private Point _startDrag;

        /// <summary>
        /// Multiple select
        /// </summary>
        private Rectangle _selectRectangle;

        /// <summary>
        /// Static so that the snapping state survives a refresh. When true, MainCanvasRefresh puts
        /// a SnapGrid under the items and drag offsets are truncated to multiples of 10.
        /// </summary>
        private static bool _snapGridenabled;

        /// <summary>
        /// Builds an empty layout and leaves the canvas disabled and dark gray until a layout is
        /// created or loaded.
        /// </summary>
        public MainWindow()
        {
            Layout = new LayoutClass();
            // The resource culture is chosen before InitializeComponent, so text resources read
            // while the window is built come from the Czech set.
            if (CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "cs")
                Properties.Texts.Culture = new CultureInfo("cs-CZ"); // or any culture that you need


            InitializeComponent();
            // Both stacks are empty here, so this disables the Undo and Redo buttons.
            CheckUndoRedoBuffer();
            LayoutEnable(false);
        }

        /// <summary>
        /// Writes the configuration first, then asks about unsaved work. If the user cancels the
        /// prompt or the save fails, the window stays open.
        /// </summary>
        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            DataSourceClass.SaveConfigXML();
            if (!SaveCurrentLayoutCheck())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Startup sequence behind a splash screen: locate AppData, load the configuration, load
        /// the shape library, prepare five autosave temp files and start the autosave timer.
        /// </summary>
        private void OnWindowInitialized(object sender, EventArgs e)
        {
            DataSourceClass._APPDATA_FOLDER = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var splash = new SplashScreen("Images/LayoutDesignerSplash.png");
            splash.Show(false);
            try
            {
                // If the configuration cannot be loaded, the user may open the preferences dialog.
                // Startup then goes on either way.
                DataSourceClass.LoadConfigXML();
            }
            catch
            {
                var res = MessageBox.Show(this, Properties.Texts.NoConfig, "No Config file", MessageBoxButton.YesNo);
                DataSourceClass.WriteLog("No saved config file found");
                //No Configfile
                if (res == MessageBoxResult.Yes)
                {
                    var diag = new PreferencesDialog();
                    diag.ShowDialog();
                }
            }

            // The shape library is loaded after the configuration, which may have been written by
            // the preferences dialog just above.
            MlstImageLibrary = DataSourceClass.LoadExternalResources();
            DatabaseOperationEnable(_databaseEnable);

            if (MlstImageLibrary != null)
                MainListBox.ItemsSource = MlstImageLibrary;

            // make temp patref
            try
            {
                // The timer is started inside this try block, after the temp files. If creating
                // the directory or a file fails, autosave is never scheduled and only an error
                // message is shown.
                IO.Directory.CreateDirectory(IO.Path.GetTempPath() + "LayoutManager");
                for (int i = 0; i < 5; i++)
                {
                    // Creates each temp file empty, or truncates an existing one, and disposes the
                    // returned stream at once so no handle stays open.
                    File.Create(IO.Path.GetTempPath() + "LayoutManager\\tmp" + i + ".xml").Dispose();

                    // Registers the five paths, tmp0.xml to tmp4.xml, with AutoSave.
                    // AutoSave.GetFile supplies the target path on each autosave.
                    AutoSave.mlst_tempfiles.Add(IO.Path.GetTempPath() + "LayoutManager\\tmp" + i + ".xml");
                }
                // A plain List does not notify the UI, so ItemValidate calls
                // ErrorListBox.Items.Refresh after each change to this list.
                ErrorListBox.ItemsSource = _mlstError;

                _timer.Interval = new TimeSpan(0, 15, 0);
                _timer.Tick += TimerTick;
                _timer.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Texts.TempCreateError);
                DataSourceClass.WriteLog(ex);
            }

            // TimeSpan(2) is two ticks, so the splash fades out almost at once.
            splash.Close(new TimeSpan(2));
        }



        /// <summary>
        /// Returns true when the caller may discard the current layout. With editing off it returns
        /// true without asking. "No" proceeds without saving, "Cancel" returns false, and "Yes"
        /// saves to the current file if one is set, otherwise to the database, and returns false if
        /// that save fails.
        /// </summary>
        private bool SaveCurrentLayoutCheck()
        {
            var cancel = false;
            if (_editEnable)
            {
                var res = MessageBox.Show(Properties.Texts.ShutdownMessage, Properties.Texts.Warning,
                    MessageBoxButton.YesNoCancel);
                if (res == MessageBoxResult.Cancel)
                {
                    cancel = true;
                }
                if (res == MessageBoxResult.Yes)
                {
                    if (DataSourceClass._CURRENT_FILE != null)
                    {
                        // Reset first because SaveExecuted can fall through to a Save As dialog
                        // that the user cancels, which leaves the flag untouched. Without this
                        // reset a stale true would count as a successful save.
                        _layoutSaved = false;
                        SaveExecuted(null, null);
                        cancel = !_layoutSaved;
                    }
                    else
                    {
                        // SqlSerialize returns false when validation fails, the lookup fails or
                        // the commit fails, and any of these blocks the close, new or open.
                        cancel = !SqlSerialize();
                    }
                }
            }
            return !cancel;
        }

        /// <summary>
        /// Autosave
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            // Queued at ApplicationIdle priority so the autosave runs on the UI thread only after
            // pending input and rendering work.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(AutoSerialize));
        }

        /// <summary>
        /// Returns a warning only when two or more devices share the given WRKCTRID. The error
        /// lists all of them, so selecting the error can highlight every duplicate.
        /// </summary>
        private ErrorItem DoValidate(string name)
        {
            List<LayoutItem> lst = MlstDeviceList.Where(item => item.Wrkctrid == name).ToList();
            return lst.Count > 1 ? new ErrorItem("! " + Properties.Texts.Warning_WRKCTRID + name, lst.ToArray()) : null;
        }

        /// <summary>
        /// Rebuilds the error list from scratch: the layout's own errors first, then one duplicate
        /// warning per WRKCTRID. For example, devices with ids A, A and B yield one warning for A
        /// that lists two devices.
        /// </summary>
        public void ItemValidate()
        {
            Layout.Validate();
            _mlstError.Clear();
            _mlstError.AddRange(Layout.Errors);

            // Distinct ids mean each duplicate group is reported once, not once per member.
            var lst = MlstDeviceList.Select(item => item.Wrkctrid).Distinct().ToList();
            for (int i = 0; i < lst.Count; i++)
            {
                ErrorItem ei = DoValidate(lst[i]);
                if (ei != null) _mlstError.Add(ei);
            }

            ErrorListBox.Items.Refresh();
        }

        /// <summary>
        /// Init progress
        /// </summary>
        /// <param name="s"></param>
        private void ProgressReset(string s)
        {
            // Shows the progress panel with a status text and starts at 0. ProgressUpdate adds
            // increments, and ProgressFinal sets 100 and hides the panel.
            StatusbarLabel.Content = s;
            ProgressBarPanel.Visibility = Visibility.Visible;
            ProgressBar.Value = 0;
        }

        /// <summary>
        /// add value to progress
        /// </summary>
        /// <param name="value"></param>
        private void ProgressUpdate(int value)
        {
            ProgressBar.Value += value;
        }

        /// <summary>
        /// final progress
        /// </summary>
        private void ProgressFinal()
        {
            ProgressBar.Value = 100;
            ProgressBarPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Drag shape from left menu
        /// </summary>
        private void MainListBoxMouseMove(object sender, MouseEventArgs e)
        {
            // The sender is cast to Image, so this handler only works on image elements. It starts
            // a copy drag of the selected ShapeClass, which MainCanvasDrop turns into a new
            // device.
            var image = (Image)sender;
            if (MainListBox.SelectedItem != null && e.LeftButton == MouseButtonState.Pressed)
            {
                DragDrop.DoDragDrop(image, (ShapeClass)MainListBox.SelectedItem, DragDropEffects.Copy);
            }
        }

        private void ContextAddShapeClick(object sender, RoutedEventArgs e)
        {
            // The shape manager dialog gets its own DataContext. The library is reloaded
            // afterwards so new or edited shapes appear in the list.
            var ds = new DataContext(DataSourceClass.DB_CONNECTION_STRING);
            var diag = new ShapeMngr(ds);
            diag.ShowDialog();
            MlstImageLibrary = DataSourceClass.LoadExternalResources();
            if (MlstImageLibrary != null)
                MainListBox.ItemsSource = MlstImageLibrary;
        }

        /// <summary>
        /// Handles three kinds of drop: a shape from the library creates a device at the drop
        /// point, an image file replaces the background, and an XML file loads a saved layout. An
        /// undo snapshot is pushed before the type is known, even if the drop changes nothing.
        /// </summary>
        private void MainCanvasDrop(object sender, DragEventArgs e)
        {
            UpdateUndoBuffer();
            string[] formats = e.Data.GetFormats();
            // A ShapeClass dragged from the list box is offered under its full type name, which is
            // what this format string matches.
            if (formats.Contains("LayoutManager.ShapeClass"))
            {
                var shape = (ShapeClass)e.Data.GetData(typeof(ShapeClass));

                // The drop position in canvas coordinates becomes the device's stored position.
                var newItem = new LayoutItem(shape.id, e.GetPosition(MainCanvas).X, e.GetPosition(MainCanvas).Y);
                MlstDeviceList.Add(newItem);
            }
            else
            {
                // Stays empty when the drop carries no file name, so neither regex matches and
                // only the refresh runs.
                var filename = "";
                //See if the item being dropped is a FileDrop
                if (formats.Contains("FileName"))
                {
                    filename = ((string[])e.Data.GetData("FileName"))[0];
                }


                // The match is case-sensitive and anchored only at the end of the name, so
                // "plan.png" matches while "plan.PNG" does not.
                if (new Regex("(jpg|png|bmp)$").IsMatch(filename))
                {
                    var files = (string[])e.Data.GetData("FileName");
                    // Only the first dropped file is used. MainCanvasBackgroundInit also resizes
                    // the canvas to the image.
                    Layout.Layout = DataSourceClass.FileToBytes(files[0]);
                    MainCanvasBackgroundInit();
                }
                else if (new Regex("(xml)$").IsMatch(filename))
                {
                    // Deserialize replaces the device and text lists and enables editing.
                    Deserialize(filename);
                }
            }

            MainCanvasRefresh();
        }

        private void MainCanvasKeyDown(object sender, KeyEventArgs e)
        {
            // Shows the ortho indicator while LeftShift is held. Mouse move then locks dragging to
            // the dominant axis.
            if (e.Key == Key.LeftShift)
                StatusBar_OrthoLabel.Visibility = Visibility.Visible;
        }

        private void MainCanvasKeyUp(object sender, KeyEventArgs e)
        {
            // Re-arms the Ctrl-drag copy, so the next drag with Ctrl copies again.
            if (e.Key == Key.LeftCtrl && _ctrlPressed)
                _ctrlPressed = false;

            if (e.Key == Key.LeftShift)
                StatusBar_OrthoLabel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Two modes. With a selection and the left button down it drags the selection. Otherwise,
        /// when a selection rectangle exists, it stretches the rectangle between _startDrag and the
        /// cursor.
        /// </summary>
        private void MainCanvasMouseMove(object sender, MouseEventArgs e)
        {
            if ((MdevDragDevice.Count > 0 || MdevDragTexts.Count > 0) &&
                e.LeftButton == MouseButtonState.Pressed)
            {
                // Ctrl at the start of a drag copies the selection through Clipboard, adds the
                // copies to the layout and selects them. The rest of this move then drags the
                // copies while the originals stay where they were.
                if ((Keyboard.IsKeyDown(Key.LeftCtrl)) && ! _ctrlPressed)
                {
                    // copy all old
                    Clipboard.InsertItems(MdevDragDevice);
                    Clipboard.InsertItems(MdevDragTexts);
                    List<LayoutItem> mlstAddDevice = Clipboard.GetItemsData();
                    List<LayoutTexts> mlstAddTexts = Clipboard.GetTextsData();

                    // add them
                    MlstDeviceList.AddRange(mlstAddDevice);
                    MlstTextsList.AddRange(mlstAddTexts);

                    // clear selct then
                    Deselect();
                    _ctrlPressed = true;
                    MainCanvasRefresh();
                    Select(mlstAddDevice, mlstAddTexts);
                }

                // The offset is always measured from the press point, not the previous move, so
                // each move recomputes the final position from the stored origin.
                double dx, dy;
                // Move multiple items
                if (_snapGridenabled)
                {
                    // With snapping, the offset is truncated toward zero to a multiple of 10. For
                    // example 37 gives 30 and -37 gives -30.
                    dx = (int)(e.GetPosition(MainCanvas).X - _startDrag.X) / 10 * 10;
                    dy = (int)(e.GetPosition(MainCanvas).Y - _startDrag.Y) / 10 * 10;
                }
                else
                {
                    dx = e.GetPosition(MainCanvas).X - _startDrag.X;
                    dy = e.GetPosition(MainCanvas).Y - _startDrag.Y;
                }
                // OnlineX and OnlineY keep the position from before the drag while only Margin
                // changes. MainCanvasMouseLeftButtonUp copies Margin back into them.
                foreach (LayoutItem el in MdevDragDevice)
                {
                    double emargin_top;
                    double emargin_left;
                    if (_snapGridenabled)
                    {
                        // Aligns the drag origin to the 10-unit grid as well, so snapped items
                        // land on grid lines.
                        emargin_left = el.OnlineX / 10 * 10;
                        emargin_top = el.OnlineY / 10 * 10;
                    }
                    else
                    {
                        emargin_left = el.OnlineX;
                        emargin_top =el.OnlineY;
                    }
                    if (Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        // With Shift held, only the larger component of the offset is applied. For
                        // example, dx 40 and dy 15 move the item horizontally by 40 only, and a
                        // tie moves it vertically.
                        if (Math.Abs(dx) > Math.Abs(dy))
                        {
                            el.Margin = new Thickness(emargin_left + dx, emargin_top , 0, 0);
                        }
                        else
                        {
                            el.Margin = new Thickness(emargin_left, emargin_top + dy, 0, 0);
                        }
                    }
                    else
                    {
                        el.Margin = new Thickness(emargin_left + dx, emargin_top + dy, 0, 0);
                    }
                }
                // Texts are moved by the same rules as devices so a mixed selection stays in
                // formation.
                foreach (LayoutTexts el in MdevDragTexts)
                {
                    double emargin_top;
                    double emargin_left;
                    if (_snapGridenabled)
                    {
                        emargin_left = el.OnlineX / 10 * 10;
                        emargin_top = el.OnlineY / 10 * 10;
                    }
                    else
                    {
                        emargin_left = el.OnlineX;
                        emargin_top = el.OnlineY;
                    }
                    if (Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        if (Math.Abs(dx) > Math.Abs(dy))
                        {
                            el.Margin = new Thickness(emargin_left + dx, emargin_top, 0, 0);
                        }
                        else
                        {
                            el.Margin = new Thickness(emargin_left, emargin_top + dy, 0, 0);
                        }
                    }
                    else
                    {
                        el.Margin = new Thickness(emargin_left + dx, emargin_top + dy, 0, 0);
                    }
                }
            }
            else
            // multiple rectangle selection
            if (_selectRectangle != null && e.LeftButton == MouseButtonState.Pressed)
            {
                var position = e.GetPosition(MainCanvas);

                // The rectangle's top-left is the smaller coordinate on each axis, so dragging up
                // or left also works.
                var dx = _startDrag.X < position.X ? _startDrag.X : position.X;
                var dy = _startDrag.Y < position.Y ? _startDrag.Y : position.Y;
                // The rectangle is created hidden on mouse down and shown only once the mouse
                // moves, so a plain click on empty canvas shows nothing.
                if (_selectRectangle.Visibility == Visibility.Hidden)
                    _selectRectangle.Visibility = Visibility.Visible;
                _selectRectangle.RenderTransform = new TranslateTransform(dx, dy);
                _selectRectangle.Width = Math.Abs(e.GetPosition(MainCanvas).X - _startDrag.X);
                _selectRectangle.Height = Math.Abs(e.GetPosition(MainCanvas).Y - _startDrag.Y);
            }
        }

        /// <summary>
        /// Decides what a press does by hit-testing: on empty canvas it starts a rectangle
        /// selection, on an item that is not selected it selects that item alone, and on an already
        /// selected item it leaves the selection as is so the whole group can be dragged.
        /// </summary>
        private void MainCanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startDrag = e.GetPosition(MainCanvas);

            var captured = false;
            var selected = false;
            FrameworkElement child;
            try
            {
                // Items are detected two levels up from the hit visual: the hit element's parent's
                // parent must be a LayoutItem or LayoutTexts. A miss or a failed cast throws and
                // is swallowed, which leaves both flags false.
                child = (FrameworkElement)VisualTreeHelper.HitTest(MainCanvas, _startDrag).VisualHit;
                FrameworkElement p = (FrameworkElement)((FrameworkElement)child.Parent).Parent;
                if (MdevDragDevice.Contains<FrameworkElement>(p) || MdevDragTexts.Contains<FrameworkElement>(p))
                    captured = true;
                if (((FrameworkElement)child.Parent).Parent.GetType() == typeof(LayoutItem) ||
                    ((FrameworkElement)child.Parent).Parent.GetType() == typeof(LayoutTexts))
                    selected = true;
            }
            catch
            {
                // ignored
            }

            // Empty canvas: the mouse is captured so the rectangle keeps growing when the cursor
            // leaves the canvas. Deselect also empties the selection lists, so mouse move takes
            // the rectangle branch.
            if (! selected && ! captured)
            {
                _selectRectangle = new Rectangle
                {
                    Visibility = Visibility.Hidden,
                    Fill = Brushes.Aqua,
                    Opacity = 0.2,
                    Stroke = Brushes.Blue,
                    StrokeThickness = 1,
                };
                MainCanvas.Children.Add(_selectRectangle);
                Deselect();
                if (! MainCanvas.IsMouseCaptured) MainCanvas.CaptureMouse();
                MainCanvas.Cursor = Cursors.Cross;
            }
            else if (! captured && selected)
            {
                // Each try block handles one item kind. A device hit makes the text cast fail and
                // a text hit makes the Image cast fail, so exactly one list ends up holding the
                // clicked item.
                Deselect();
                try
                {
                    // Add single
                    MdevDragDevice.Clear();
                    Image image = (Image)VisualTreeHelper.HitTest(MainCanvas, _startDrag).VisualHit;
                    MdevDragDevice.Add((LayoutItem)((Grid)image.Parent).Parent);
                }
                catch
                {
                }

                try
                {
                    MdevDragTexts.Clear();
                    child = (FrameworkElement)VisualTreeHelper.HitTest(MainCanvas, _startDrag).VisualHit;
                    MdevDragTexts.Add((LayoutTexts)((Grid)child.Parent).Parent);
                }
                catch
                {
                    // not clicked
                }
            }
        }

        /// <summary>
        /// Ends a drag or a rectangle selection. After a drag it commits each item's Margin to
        /// OnlineX/OnlineY, truncated to int. After a rectangle it selects the items whose stored
        /// position lies strictly inside it.
        /// </summary>
        private void MainCanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //check dieffernce with drag / selection
            if (MdevDragDevice.Count > 0 || MdevDragTexts.Count > 0)
            {
                // The snapshot is taken after the move, so it contains the new positions. It is
                // also taken on a plain click without movement.
                UpdateUndoBuffer();
                //Store online position
                foreach (var el in MdevDragDevice)
                {
                    el.OnlineX = (int)el.Margin.Left;
                    el.OnlineY = (int)el.Margin.Top;
                }
                foreach (var el in MdevDragTexts)
                {
                    el.OnlineX = (int)el.Margin.Left;
                    el.OnlineY = (int)el.Margin.Top;
                }
            }
            else if (_selectRectangle != null)
            {
                if (MainCanvas.IsMouseCaptured) MainCanvas.ReleaseMouseCapture();
                MainCanvas.Cursor = Cursors.Arrow;
                // The rectangle is placed by a RenderTransform, so its canvas position is read
                // back through TranslatePoint.
                var realPosition = _selectRectangle.TranslatePoint(new Point(0, 0), MainCanvas);
                // Remembered as the reference corner for menu pastes, which place clipboard
                // content relative to this point.
                Clipboard.startPoint = realPosition;
                var x = realPosition.X;
                var y = realPosition.Y;

                // Only the stored top-left position is tested, with strict comparisons, so an item
                // that sticks out of the rectangle is still taken and one exactly on its edge is
                // not.
                MdevDragDevice = MlstDeviceList.Where(it => it.OnlineX > x && it.OnlineY > y &&
                                                            it.OnlineX < x + _selectRectangle.ActualWidth &&
                                                            it.OnlineY < y + _selectRectangle.ActualHeight).ToList();
                foreach (LayoutItem el in MdevDragDevice)
                {
                    el.Select();
                }

                MdevDragTexts = MlstTextsList.Where(it => it.OnlineX > x && it.OnlineY > y &&
                                                          it.OnlineX < x + _selectRectangle.ActualWidth &&
                                                          it.OnlineY < y + _selectRectangle.ActualHeight).ToList();
                foreach (LayoutTexts el in MdevDragTexts)
                {
                    el.Select();
                }
                MainCanvas.Children.Remove(_selectRectangle);
            }
        }

        /// <summary>
        /// The undo snapshot comes before the dialog, so an undo entry is pushed even if the dialog
        /// is cancelled.
        /// </summary>
        private void MainCanvasContextChangeBgClick(object sender, RoutedEventArgs e)
        {
            UpdateUndoBuffer();
            var dlg = new OpenFileDialog { Filter = ("Image File|*.png;*.bmp;*.jpg") };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                // The image bytes become the layout's background. MainCanvasBackgroundInit also
                // sets the canvas size and the layout's online size from the image pixels.
                Layout.Layout = DataSourceClass.FileToBytes(dlg.FileName);
                MainCanvasBackgroundInit();
            }
            ItemValidate();
        }

        /// <summary>
        /// Pastes clipboard content into the layout. From the context menu the group is shifted by
        /// the offset between the cursor and the reference corner of the last rectangle selection,
        /// so that corner lands at the cursor. From any other sender it is shifted by 5 in both
        /// axes and selected.
        /// </summary>
        private void MainCanvasContextPasteClick(object sender, RoutedEventArgs e)
        {
            UpdateUndoBuffer();
            var devices = new List<LayoutItem>();
            var texts = new List<LayoutTexts>();



            // paste at cursor location

            if (sender.GetType() == typeof(MenuItem)) // clicked by menu)
            {
                // For example, a reference corner of (100,100) and a cursor at (300,250) shift
                // every pasted item by (200,150).
                var offsetY = (Mouse.GetPosition(MainCanvas).Y - Clipboard.startPoint.Y);
                var offsetX = (Mouse.GetPosition(MainCanvas).X - Clipboard.startPoint.X);

                 devices = Clipboard.GetItemsData();
                 texts = Clipboard.GetTextsData();
                if (devices != null)
                    foreach (LayoutItem el in devices)
                    {
                        el.OnlineY += (int)offsetY;
                        el.OnlineX += (int)offsetX;
                    }
                if (texts != null)
                    foreach (LayoutTexts el in texts)
                    {
                        el.OnlineY += (int)offsetY;
                        el.OnlineX += (int)offsetX;
                    }
            }
            else
            {

                 // The 5-unit offset keeps the pasted copies visibly apart from the items they
                 // were copied from.
                 devices = Clipboard.GetItemsData();
                 texts = Clipboard.GetTextsData();
                if (devices != null)
                    foreach (LayoutItem el in devices)
                    {
                        el.OnlineY += 5;
                        el.OnlineX += 5;
                    }
                if (texts != null)
                    foreach (LayoutTexts el in texts)
                    {
                        el.OnlineY += 5;
                        el.OnlineX += 5;
                    }

                Select(devices,texts);
            }

            // The pasted items join the layout lists. MainCanvasRefresh then puts them on the
            // canvas.
            MlstDeviceList.AddRange(devices);
            MlstTextsList.AddRange(texts);
            MainCanvasRefresh();
        }

        private void MainCanvasContextLayoutPropertiesClick(object sender, RoutedEventArgs e)
        {
            // Validation reruns only when the properties dialog is confirmed.
            var diag = new LayoutMngr();
            diag.ShowDialog();
            if (diag.DialogResult == true)
            {
                ItemValidate();
            }
        }

        private void MainCanvasContextAddTextClick(object sender, RoutedEventArgs e)
        {
            // The cursor position is read before the dialog opens, so the text is placed where the
            // context menu was used.
            var position = Mouse.GetPosition(MainCanvas);
            var diag = new TextMngr();
            diag.ShowDialog();
            if (diag.DialogResult == true)
            {
                diag.LayoutText.OnlineX = (int)position.X;
                diag.LayoutText.OnlineY = (int)position.Y;

                MlstTextsList.Add(diag.LayoutText);
            }
            MainCanvasRefresh();
        }

        /// <summary>
        /// Rebuilds the canvas from the lists: clears every child, including any selection
        /// rectangle, puts the grid first so items draw above it, adds all devices after Initialize
        /// and all texts, then revalidates. In row view it also rebinds the grid, because loading
        /// may have replaced the device list.
        /// </summary>
        private void MainCanvasRefresh()
        {
            if (RowViewButton.IsChecked != null && RowViewButton.IsChecked.Value)
            {
                RowView.ItemsSource = MlstDeviceList;
                RowView.Items.Refresh();
            }

            MainCanvas.Children.Clear();

            if (_snapGridenabled)
            {
                MainCanvas.Children.Add(new SnapGrid());
            }

            //Add devices
            for (int i = 0; i < MlstDeviceList.Count; i++)
            {
                LayoutItem p = MlstDeviceList[i];
                // Only devices are re-initialized here. Texts are added as they are.
                p.Initialize();
                MainCanvas.Children.Add(p);
            }

            //Add texts
            for (int i = 0; i < MlstTextsList.Count; i++)
            {
                LayoutTexts p = MlstTextsList[i];
                MainCanvas.Children.Add(p);
            }


            ItemValidate();
        }

        /// <summary>
        /// Enable paste when clipboard is not empty
        /// </summary>
        private void MainCanvasContextOpeningCheck(object sender, ContextMenuEventArgs e)
        {
            MainCanvas_Context_Paste.IsEnabled = !Clipboard.IsEmpty;
        }

        /// <summary>
        /// Decodes the layout's background bytes into an image brush and sizes the canvas and the
        /// layout's online dimensions to the image's pixels. With no bytes the background becomes
        /// transparent and the sizes stay as they were.
        /// </summary>
        public void MainCanvasBackgroundInit()
        {
            try
            {
                if (Layout.Layout != null && Layout.Layout.Length > 0)
                {
                    var bmimage = new BitmapImage();
                    bmimage.BeginInit();
                    // The bytes are copied into a new stream. CacheOption.OnLoad makes EndInit
                    // read the stream fully, so the bitmap does not depend on it afterwards.
                    bmimage.StreamSource = new MemoryStream(Layout.Layout.ToArray());
                    bmimage.CacheOption = BitmapCacheOption.OnLoad;
                    bmimage.EndInit();
                    var bground = new ImageBrush { ImageSource = bmimage };
                    MainCanvas.Width = bmimage.PixelWidth;
                    MainCanvas.Height = bmimage.PixelHeight;
                    Layout.OnlineHeight = bmimage.PixelHeight;
                    Layout.OnlineWidth = bmimage.PixelWidth;
                    MainCanvas.Background = bground;
                }
                else
                {
                    MainCanvas.Background = Brushes.Transparent;
                }
            }
            catch (Exception ex)
            {
                // Undecodable image data only triggers a message and a log entry. The previous
                // background and size remain.
                MessageBox.Show(Properties.Texts.File_FormatError);
                DataSourceClass.WriteLog(ex);
            }
        }

        /// <summary>
        /// Calls Delete on every selected device and text and empties the selection. It then
        /// reapplies the row-view filter and refreshes the grid so removed devices disappear there
        /// too.
        /// </summary>
        private void MainCanvasDeleteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var el in MdevDragDevice)
            {
                el.Delete();
            }
            foreach (var el in MdevDragTexts)
            {
                el.Delete();
            }
            MdevDragDevice.Clear();
            MdevDragTexts.Clear();
            ViewRowSearch_Handler(sender, e);
            RowView.Items.Refresh();
        }

        /// <summary>
        /// Both selection lists go to Clipboard. Paste and Ctrl-drag read them back through
        /// GetItemsData and GetTextsData.
        /// </summary>
        private void MainCanvasCopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Clipboard.InsertItems(MdevDragDevice);
            Clipboard.InsertItems(MdevDragTexts);
        }

        /// <summary>
        /// Cut is a copy followed by a delete of the same selection, in that order, so the
        /// clipboard is filled before the items are removed.
        /// </summary>
        private void MainCanvasContextCutClick(object sender, ExecutedRoutedEventArgs e)
        {
            MainCanvasCopyExecuted(sender, e);
            MainCanvasDeleteExecuted(sender, e);
        }

        /// <summary>
        /// Mirrors the grid's selected rows into the device selection. Deselect also empties the
        /// text selection, so only devices remain selected.
        /// </summary>
        private void RowViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Deselect();
            MdevDragDevice.Clear();
            foreach (LayoutItem el in RowView.SelectedItems)
            {
                MdevDragDevice.Add(el);
            }
            Select();
        }

        /// <summary>
        /// Active only in row view. Pending cell edits are committed first, then the device list's
        /// default view is filtered to devices whose WRKCTRID contains the search text, which is
        /// case-sensitive, and an empty text keeps all devices.
        /// </summary>
        private void ViewRowSearch_Handler(object sender, EventArgs e)
        {
            if (RowViewButton.IsChecked != null && RowViewButton.IsChecked.Value)
            {
                RowView.CommitEdit();

                try
                {
                    var collectionView = CollectionViewSource.GetDefaultView(MlstDeviceList);
                    collectionView.Filter = item => ((LayoutItem)item).Wrkctrid.Contains(SearchTextBox.Text);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void ViewRowSearchReset(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises the search handler while row view is active, which removes
            // the filter.
            SearchTextBox.Text = "";
        }

        /// <summary>
        /// A duplicate-id error selects its devices and searches for their shared WRKCTRID. An
        /// error without devices opens the layout properties dialog, where layout-level problems
        /// are edited.
        /// </summary>
        private void ErrorListBoxSelectionDoubleClick(object sender, EventArgs e)
        {
            if (ErrorListBox.SelectedItem != null)
            {
                Deselect();
                if (((ErrorItem)ErrorListBox.SelectedItem).ErrorItems != null)
                {
                    Select(((ErrorItem)ErrorListBox.SelectedItem).ErrorItems.ToList());

                    SearchTextBox.Text = ((ErrorItem)ErrorListBox.SelectedItem).ErrorItems[0].Wrkctrid;
                }
                else
                {
                    MainCanvasContextLayoutPropertiesClick(null, null);
                }
            }
        }

        #region Select device

        //check if device is already selected and if is not, then deselct all and select him

        public static void Deselect()
        {
            // Removes the highlight from every selected item and empties both selection lists. The
            // Select overloads that take items call this first.
            foreach (LayoutItem el in MdevDragDevice)
            {
                el.Deselect();
            }

            foreach (LayoutTexts el in MdevDragTexts)
            {
                el.Deselect();
            }
            MdevDragDevice.Clear();
            MdevDragTexts.Clear();
        }

        /// <summary>
        /// Replaces the selection with the given devices. The text selection ends up empty.
        /// </summary>
        public static void Select(List<LayoutItem> items)
        {
            Deselect();
            MdevDragDevice.AddRange(items);
            foreach (LayoutItem el in MdevDragDevice)
            {
                el.Select();
            }
        }

        /// <summary>
        /// Replaces the selection with the given devices and texts. Paste and the Ctrl-drag copy
        /// use it to select freshly added items.
        /// </summary>
        public static void Select(List<LayoutItem> items, List<LayoutTexts> texts)
        {
            Deselect();
            MdevDragDevice.AddRange(items);
            MdevDragTexts.AddRange(texts);
            foreach (LayoutItem el in MdevDragDevice)
            {
                el.Select();
            }
            foreach (LayoutTexts el in MdevDragTexts)
            {
                el.Select();
            }
        }

        /// <summary>
        /// Makes a single device the whole selection.
        /// </summary>
        public static void Select(LayoutItem item)
        {
            Deselect();
            MdevDragDevice.Add(item);
            foreach (LayoutItem el in MdevDragDevice)
            {
                el.Select();
            }
        }

        /// <summary>
        /// Makes a single text the whole selection.
        /// </summary>
        public static void Select(LayoutTexts item)
        {
            Deselect();
            MdevDragTexts.Add(item);
            foreach (LayoutTexts el in MdevDragTexts)
            {
                el.Select();
            }
        }

        /// <summary>
        /// Re-highlights the devices already in MdevDragDevice without clearing anything. Selected
        /// texts are not touched.
        /// </summary>
        public static void Select()
        {
            foreach (LayoutItem el in MdevDragDevice)
            {
                el.Select();
            }
        }

        #endregion Select device

        #region HIDER

        private void HiderMouseMove(object sender, MouseEventArgs e)
        {
            // Hover feedback for the strip that collapses the left shape menu.
            HiderLabel.Background = (GradientBrush)Resources["GreenGradient"];
        }

        private void HiderMouseLeave(object sender, MouseEventArgs e)
        {
            HiderLabel.Background = (GradientBrush)Resources["GrayGradient"];
        }

        private void HiderMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each left click toggles the shape menu between 0 and 80 units wide and flips the
            // arrow to match.
            if (e.LeftButton == MouseButtonState.Pressed && LeftSideMenu.Width.Value != 0)
            {
                HiderLabel.Content = ">";
                LeftSideMenu.Width = new GridLength(0);
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                HiderLabel.Content = "<";
                LeftSideMenu.Width = new GridLength(80);
            }
        }

        #endregion HIDER

        private void SnapToGridClick(object sender, RoutedEventArgs e)
        {
            // IsChecked can be null, and a null state counts as unchecked. The refresh adds or
            // removes the grid.
            _snapGridenabled = SnapToGridButton.IsChecked == true;
            MainCanvasRefresh();
        }

        private void ScaleComboBoxChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo items are ints. The chosen value becomes the MonitorScale of every device.
            foreach (LayoutItem item in MlstDeviceList)
                item.MonitorScale = Convert.ToDecimal((int)ScaleComboBox.SelectedItem);
        }

        private void SearchTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // Commits a pending grid edit before the search text changes and the filter is
            // reapplied.
            RowView.CommitEdit();
        }

        /// <summary>
        /// Starts an empty layout once the save prompt allows it. The lists are cleared and Layout
        /// is replaced, the background and canvas are rebuilt, editing is enabled and both undo
        /// stacks are emptied so earlier layouts cannot be restored.
        /// </summary>
        private void NewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (SaveCurrentLayoutCheck())
            {
                MainCanvas.Children.Clear();
                MlstDeviceList.Clear();
                MlstTextsList.Clear();
                Layout = new LayoutClass();
                MainCanvasBackgroundInit();
                MainCanvasRefresh();
                ItemValidate();
                // Clear current filename
                DataSourceClass.CURRENT_FILE = string.Empty;
                LayoutEnable(true);
                ResetUndoRedo();
            }
        }

        /// <summary>
        /// Close app
        /// </summary>
        private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Save to a specific file
        /// </summary>
        private void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Saving as requires an open layout. The dialog starts from the current file name, and
            // the chosen path becomes the current file before serializing.
            if (_editEnable)
            {
                var dlg = new SaveFileDialog { FileName = DataSourceClass.CURRENT_FILE, Filter = "XML File|*.xml" };
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    //Save document
                    DataSourceClass.CURRENT_FILE = dlg.FileName;
                    _layoutSaved = Serialize(dlg.FileName);
                    if (_layoutSaved)
                    {
                        MessageBox.Show(Properties.Texts.LayoutSaved, Properties.Texts.File,
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            else
            {
                MessageBox.Show(Properties.Texts.NoLayout, "Layout Validity failed", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Save to recent file
        /// </summary>
        private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // With no current file, Save behaves as Save As. Otherwise it overwrites the current
            // file and reports success.
            if (string.IsNullOrEmpty(DataSourceClass.CURRENT_FILE))
            {
                SaveAsExecuted(sender, e);
            }
            else
            {
                _layoutSaved = Serialize(DataSourceClass.CURRENT_FILE);
                if (_layoutSaved)
                {
                    MessageBox.Show(Properties.Texts.LayoutSaved, Properties.Texts.File, MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Open from file
        /// </summary>
        private void OpenExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // The save prompt runs before the file dialog, so cancelling it leaves the current
            // layout untouched.
            if (SaveCurrentLayoutCheck())
            {
                var dlg = new OpenFileDialog { Filter = "XML File|*.xml" };
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    Deserialize(dlg.FileName);
                    DataSourceClass.CURRENT_FILE = dlg.FileName;
                    //apply devices
                    RowView.ItemsSource = MlstDeviceList;
                    MainCanvasRefresh();
                }
            }
        }

        /// <summary>
        /// Print Layout
        /// </summary>
        private void PrintExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Prints a separate canvas of deep copies, because the live items are already children
            // of MainCanvas and a WPF element can have only one visual parent. The copy keeps the
            // canvas size and background.
            var print = new Canvas
            {
                Width = MainCanvas.Width,
                Height = MainCanvas.Height,
                Background = MainCanvas.Background
            };
            foreach (LayoutItem item in MlstDeviceList)
            {
                print.Children.Add(item.DeepCopy());
            }

            foreach (LayoutTexts item in MlstTextsList)
            {
                print.Children.Add(item.DeepCopy());
            }

            var pd = new PrintDialog();
            if (pd.ShowDialog() == true)
            {
                // The scale fits the whole canvas on one page without distortion by taking the
                // smaller ratio. For example, a 1600x1000 canvas on an 800x1000 imageable area
                // gives min(0.5, 1.0) = 0.5.
                PrintCapabilities capabilities = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket);
                //get scale of the print wrt drawing size
                double scale = Math.Min(capabilities.PageImageableArea.ExtentWidth / print.Width,
                    capabilities.PageImageableArea.ExtentHeight / print.Height);

                //Transform the Visual to scale
                print.LayoutTransform = new ScaleTransform(scale, scale);

                //get the size of the printer page
                var sz = new Size(capabilities.PageImageableArea.ExtentWidth,
                    capabilities.PageImageableArea.ExtentHeight);

                //update the layout of the visual to the printer page size.
                print.Measure(sz);
                // The canvas is measured and arranged to the page's imageable area, placed at that
                // area's origin, before PrintVisual. The job is named after the layout.
                print.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth,
                            capabilities.PageImageableArea.OriginHeight),
                        sz));

                //now print the visual to printer to fit on the one page.
                pd.PrintVisual(print, Layout.LayoutName);
            }
        }

        //Database
        private void SaveToDbClick(object sender, RoutedEventArgs e)
        {
            // The result is ignored here because SqlSerialize shows its own messages.
            SqlSerialize();
        }

        private void ImportFromDbClick(object sender, RoutedEventArgs e)
        {
            // The layout to import is chosen first. The unsaved-changes prompt follows, and
            // SqlDeserialize runs only if both succeed.
            var diag = new LayoutBrowserDialog();
            diag.ShowDialog();
            if (diag.DialogResult != null && diag.DialogResult.Value)
            {
                if (SaveCurrentLayoutCheck())
                {
                    SqlDeserialize(diag.SelectedRow);
                }
            }
        }

        private void DbMenuManageShapeClick(object sender, RoutedEventArgs e)
        {
            // The shape library is reloaded after the dialog because shapes may have been added,
            // changed or removed.
            var diag = new ShapeBrowserDialog();
            diag.ShowDialog();
            MlstImageLibrary = DataSourceClass.LoadExternalResources();
            if (MlstImageLibrary != null)
                MainListBox.ItemsSource = MlstImageLibrary;
        }

        private void DatabasePreferencesMenuClick(object sender, RoutedEventArgs e)
        {
            // Only a confirmed preferences dialog reloads the library and reapplies the
            // database-enabled state, which may have changed.
            var diag = new PreferencesDialog();
            diag.ShowDialog();
            if (diag.DialogResult != null && diag.DialogResult.Value)
            {
                MlstImageLibrary = DataSourceClass.LoadExternalResources();
                DatabaseOperationEnable(_databaseEnable);
                if (MlstImageLibrary != null)
                    MainListBox.ItemsSource = MlstImageLibrary;
            }
        }

        private void DatabaseOperationEnable(bool enabled)
        {
            // Every database-dependent menu item and toolbar button is switched together.
            OpenFromDbMenuItem.IsEnabled = enabled;
            SaveToDbMenuItem.IsEnabled = enabled;
            ManageShapesMenuItem.IsEnabled = enabled;
            AddShapeMenu.IsEnabled = enabled;
            ListBoxShapeManagerMenuItem.IsEnabled = enabled;
            DbOpenButton.IsEnabled = enabled;
            DbSaveButton.IsEnabled = enabled;
        }

        //TOGGLE BUTTONS

        private void GraphicalViewButtonChecked(object sender, RoutedEventArgs e)
        {
            // Switching to the graphical view detaches the search handler, so typing no longer
            // filters, and hides the grid.
            SearchTextBox.TextChanged -= ViewRowSearch_Handler;
            RowViewButton.IsChecked = false;
            RowView.Visibility = Visibility.Hidden;
        }

        private void RowViewButtonChecked(object sender, RoutedEventArgs e)
        {
            // Switching to row view attaches the search handler, applies the current filter at
            // once and refreshes, which rebinds the grid.
            Mouse.SetCursor(Cursors.Wait);
            SearchTextBox.TextChanged += ViewRowSearch_Handler;
            GraphicalViewButton.IsChecked = false;
            RowView.Visibility = Visibility.Visible;
            ViewRowSearch_Handler(sender, e);

            MainCanvasRefresh();
            Mouse.SetCursor(Cursors.Arrow);
        }

        #region Undo/Redo

        /// <summary>
        /// Empties both history stacks and disables the buttons. New calls it so a fresh layout has
        /// no history.
        /// </summary>
        public void ResetUndoRedo()
        {
            _undoBuffer.Clear();
            _redoBuffer.Clear();
            CheckUndoRedoBuffer();
        }

        /// <summary>
        /// Universal update
        /// </summary>
        /// <param name="buffer"></param>
        private void UpdateBuffer(LimitedStack<LayoutClass> buffer)
        {
            // Snapshots the full editor state as one LayoutClass: a deep copy of the metadata plus
            // deep copies of every device and text in its child collections, so later edits do not
            // change the snapshot.
            LayoutClass temp = Layout.DeepCopy();
            for (int i = 0; i < MlstDeviceList.Count; i++)
            {
                temp.MM_C_LayoutItems.Add(MlstDeviceList[i].DeepCopy());
            }
            for (int i = 0; i < MlstTextsList.Count; i++)
            {
                temp.MM_C_LayoutTexts.Add(MlstTextsList[i].DeepCopy());
            }
            buffer.Push(temp);
            CheckUndoRedoBuffer();
        }

        /// <summary>
        /// Pushes current state to buffer
        /// </summary>
        public void UpdateUndoBuffer()
        {
            // Pushes the current state as an undo point. Redo history is dropped because it no
            // longer follows from the new state.
            UpdateBuffer(_undoBuffer);
            _redoBuffer.Clear();
            CheckUndoRedoBuffer();
        }

        private bool CanUndo
        {
            get
            {
                // True only when the undo stack holds at least one snapshot. CheckUndoRedoBuffer
                // turns this into the Undo button state.
                if (_undoBuffer.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        private bool CanRedo
        {
            get
            {
                if (_redoBuffer.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Moves one step in the history: the current state is pushed onto the second stack, the
        /// newest snapshot is popped from the first and becomes the current layout, lists included.
        /// Undo passes (undo, redo) and Redo passes (redo, undo). The button states keep an empty
        /// stack from being popped.
        /// </summary>
        private void UndoRedoAction(LimitedStack<LayoutClass> first, LimitedStack<LayoutClass> second)
        {
            //Push current Layout to Undo
            UpdateBuffer(second);
            // Clear current Layout
            MlstDeviceList.Clear();
            MlstTextsList.Clear();
            // Restore recent Layout
            LayoutClass temp = first.Pop();
            // The editor keeps its own LayoutClass built from the snapshot.
            Layout = new LayoutClass(temp);
            MlstDeviceList.AddRange(new List<LayoutItem>(temp.MM_C_LayoutItems.ToList()));
            MlstTextsList.AddRange(new List<LayoutTexts>(temp.MM_C_LayoutTexts.ToList()));
            //Check if background changed
            if (!Equals(second.Peek().Layout, Layout.Layout))
            {
                // The background is decoded again only when Equals reports that the restored image
                // differs from the one just pushed. Otherwise the canvas keeps its current brush.
                MainCanvasBackgroundInit();
            }
            MainCanvasRefresh();
        }

        private void UndoButtonClick(object sender, RoutedEventArgs e)
        {
            // Button states are updated again after the pop, since UpdateBuffer only updated them
            // after the push.
            UndoRedoAction(_undoBuffer, _redoBuffer);
            CheckUndoRedoBuffer();
        }

        private void RedoButtonClick(object sender, RoutedEventArgs e)
        {
            UndoRedoAction(_redoBuffer, _undoBuffer);
            CheckUndoRedoBuffer();
        }

        private void CheckUndoRedoBuffer()
        {
            Undo_Button.IsEnabled = CanUndo;
            Redo_Button.IsEnabled = CanRedo;
        }

        #endregion Undo/Redo

        #region Serialize

        /// <summary>
        /// Writes the layout as XML: a SaveContent root with a Devices element holding one
        /// LayoutItem per device, a Texts element holding one LayoutText per text, and a Layout
        /// element with the metadata and the background as Base64. Null values become defaults so
        /// every attribute exists: null dates become DateTime.MinValue, a null description becomes
        /// "", a null image becomes an empty Base64 string and a null IsWebLayout becomes false.
        /// </summary>
        private bool Serialize(string fileName)
        {
            //Devices serialize
            var devices = new List<XElement>();
            foreach (LayoutItem item in MlstDeviceList)
            {
                // The attribute names must match those Deserialize reads, for example "Online_X"
                // and "WRKCTRID".
                devices.Add(new XElement("LayoutItem",
                    new XAttribute("Id", item.Id),
                    new XAttribute("LayoutId", item.LayoutId),
                    new XAttribute("LCD_Scale", item.LcdScale),
                    new XAttribute("Monitor_Scale", item.MonitorScale),
                    new XAttribute("Online_X", item.OnlineX),
                    new XAttribute("Online_Y", item.OnlineY),
                    new XAttribute("ShapeId", item.ShapeId),
                    new XAttribute("WRKCTRID", item.Wrkctrid)));
            }

            //Texts serialize
            var texts = new List<XElement>();
            foreach (LayoutTexts item in MlstTextsList)
            {
                texts.Add(new XElement("LayoutText",
                    new XAttribute("Id", item.Id),
                    new XAttribute("LayoutId", item.LayoutId),
                    new XAttribute("Online_X", item.OnlineX),
                    new XAttribute("Online_Y", item.OnlineY),
                    new XAttribute("TextCz", item.TextCz),
                    new XAttribute("TextEn", item.TextEn),
                    new XAttribute("Number", item.Number)));
            }

            // Layout serialize
            var layout = new XElement("Layout",
                new XAttribute("Id", Layout.Id),
                new XAttribute("InsUser", Layout.InsUser),
                new XAttribute("InsDate", Layout.InsDate ?? DateTime.MinValue),
                new XAttribute("Name", Layout.LayoutName),
                new XAttribute("OnlineHeight", Layout.OnlineHeight),
                new XAttribute("OnlineWidth", Layout.OnlineWidth),
                new XAttribute("Description", Layout.Description ?? ""),
                new XAttribute("Layout", Convert.ToBase64String(Layout.Layout == null ? new byte[0] : Layout.Layout.ToArray())),
                new XAttribute("ValidFrom", Layout.DateFrom),
                new XAttribute("ValidTo", Layout.DateTo ?? DateTime.MinValue),
                new XAttribute("IsWebLayout", Layout.IsWebLayout ?? false));

            //Final
            var xdoc = new XDocument(
                new XDeclaration("1.0", "utf-8", "yes"),
                new XElement("SaveContent",
                    new XElement("Devices", devices),
                    new XElement("Texts", texts),
                    layout)
                );

            // Returns false after showing and logging the error when the file cannot be written.
            // Save and the close prompt rely on this result.
            try
            {
                xdoc.Save(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Texts.File_SaveError + "\n" + fileName);
                DataSourceClass.WriteLog(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// load layout (layoutitems and background) from file
        /// </summary>
        private void Deserialize(string fileName)
        {
            // Reads the XML written by Serialize, with DTD processing prohibited. A missing
            // attribute or malformed value throws, and the error is shown and logged. Any list
            // assigned before the failure stays assigned.
            try
            {
                XDocument xDoc;
                using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                    xDoc = XDocument.Load(reader);
                // Descendants finds LayoutItem elements anywhere in the document. The ids and
                // scales are parsed as Int32.
                MlstDeviceList = xDoc.Descendants("LayoutItem").Select(dev => new LayoutItem
                {
                    Id = Convert.ToInt32(dev.Attribute("Id").Value),
                    LayoutId = Convert.ToInt32(dev.Attribute("LayoutId").Value),
                    Wrkctrid = dev.Attribute("WRKCTRID").Value,
                    ShapeId = Convert.ToInt32(dev.Attribute("ShapeId").Value),
                    OnlineX = Convert.ToInt32(dev.Attribute("Online_X").Value),
                    OnlineY = Convert.ToInt32(dev.Attribute("Online_Y").Value),
                    LcdScale = Convert.ToInt32(dev.Attribute("LCD_Scale").Value),
                    MonitorScale = Convert.ToInt32(dev.Attribute("Monitor_Scale").Value),
                }).ToList();

                MlstTextsList = xDoc.Descendants("LayoutText").Select(dev => new LayoutTexts
                {
                    Id = Convert.ToInt32(dev.Attribute("Id").Value),
                    LayoutId = Convert.ToInt32(dev.Attribute("LayoutId").Value),
                    OnlineX = Convert.ToInt32(dev.Attribute("Online_X").Value),
                    OnlineY = Convert.ToInt32(dev.Attribute("Online_Y").Value),
                    TextCz = dev.Attribute("TextCz").Value,
                    TextEn = dev.Attribute("TextEn").Value,
                    Number = dev.Attribute("Number").Value
                }).ToList();

                // Only the element named exactly "Layout" matches, not LayoutItem or LayoutText. A
                // DateTime.MinValue read back for ValidTo or InsDate becomes null again, which
                // reverses the defaults Serialize writes.
                Layout = xDoc.Descendants("Layout").Select(
                    dev => new LayoutClass
                    {
                        Id = Convert.ToInt32(dev.Attribute("Id").Value),
                        LayoutName = dev.Attribute("Name").Value,
                        Layout = Convert.FromBase64String(dev.Attribute("Layout").Value),
                        OnlineHeight = Convert.ToInt32(dev.Attribute("OnlineHeight").Value),
                        OnlineWidth = Convert.ToInt32(dev.Attribute("OnlineWidth").Value),
                        Description = dev.Attribute("Description").Value,
                        DateFrom = DateTime.Parse(dev.Attribute("ValidFrom").Value),
                        DateTo = DateTime.Parse(dev.Attribute("ValidTo").Value) != DateTime.MinValue ? DateTime.Parse(dev.Attribute("ValidTo").Value) : (DateTime?)null,
                        InsDate = DateTime.Parse(dev.Attribute("InsDate").Value) != DateTime.MinValue ? DateTime.Parse(dev.Attribute("InsDate").Value) : (DateTime?)null,
                        IsWebLayout = bool.Parse(dev.Attribute("IsWebLayout").Value)
                    }).FirstOrDefault();

                // Sets the scale combo to the first device's MonitorScale when one of the int
                // items equals it. Otherwise the selection stays unchanged.
                if (MlstDeviceList.Count > 0)
                    foreach (int item in ScaleComboBox.Items)
                        if ((decimal)item == MlstDeviceList[0].MonitorScale)
                        {
                            ScaleComboBox.SelectedIndex = ScaleComboBox.Items.IndexOf(item);
                            break;
                        }
                foreach (LayoutItem item in MlstDeviceList)
                    item.Initialize();

                // Editing is enabled only after parsing succeeded. The background and canvas are
                // then rebuilt from the loaded data.
                LayoutEnable(true);
                MainCanvasBackgroundInit();
                MainCanvasRefresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Sorry cannot load selected layout\nFor details read log");
                DataSourceClass.WriteLog(ex);
            }
        }

        /// <summary>
        ///  Progress and save to tempfile
        /// </summary>
        public void AutoSerialize()
        {
            // Skipped while no layout is open. Each run writes to the temp path returned by
            // AutoSave.GetFile and then forces a garbage collection.
            if (_editEnable)
            {
                Serialize(AutoSave.GetFile());
                GC.Collect();
            }
        }

        #endregion Serialize

        #region Database

        //SERVER SERIALIZATION
        /// <summary>
        /// Store Layout to Database
        /// </summary>
        public bool SqlSerialize()
        {
            // Writes the layout to the database only if it is valid. An existing row with the same
            // Id is updated and its child devices and texts are replaced; with no such row the
            // layout is inserted. Invalid layouts only produce a message listing the errors, or a
            // no-layout message when editing is off.
            if (Layout.Valid)
            {
                var dc = new DataContext(DataSourceClass.DB_CONNECTION_STRING);
                // The layout's child collections are refilled from the editor lists so the
                // database receives the current devices and texts.
                Layout.MM_C_LayoutItems.Clear();
                Layout.MM_C_LayoutItems.AddRange(MlstDeviceList);
                Layout.MM_C_LayoutTexts.Clear();
                Layout.MM_C_LayoutTexts.AddRange(MlstTextsList);

                // The insert time is set just before saving. After the commit it serves, together
                // with the name, to look the saved row up again.
                Layout.InsDate = DateTime.Now;

                var result = default(LayoutClass);
                try
                {
                    // A failed lookup means the database cannot be read as expected. The save is
                    // abandoned and false is returned.
                    result = dc.GetTable<LayoutClass>()
                        .Where(lay => lay.Id == Layout.Id)
                        .FirstOrDefault();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Texts.DBUnconsistentError);
                    DataSourceClass.WriteLog(ex);
                    return false;
                }

                // Updating copies each metadata field onto the tracked row. Its existing children
                // are marked for deletion before the new collections are assigned, so old devices
                // and texts are removed.
                if (result != null) // update
                {
                    result.LayoutName = Layout.LayoutName;
                    result.Description = Layout.Description;
                    result.OnlineWidth = Layout.OnlineWidth;
                    result.OnlineHeight = Layout.OnlineHeight;
                    result.DateFrom = Layout.DateFrom;
                    result.DateTo = Layout.DateTo;
                    result.Layout = Layout.Layout;
                    result.InsDate = Layout.InsDate;
                    result.InsUser = Layout.InsUser;
                    result.IsWebLayout = Layout.IsWebLayout;
                    dc.GetTable<LayoutItem>().DeleteAllOnSubmit(result.MM_C_LayoutItems);
                    dc.GetTable<LayoutTexts>().DeleteAllOnSubmit(result.MM_C_LayoutTexts);
                    result.MM_C_LayoutItems.Assign(Layout.MM_C_LayoutItems);
                    result.MM_C_LayoutTexts.Assign(Layout.MM_C_LayoutTexts);
                }
                else // insert
                {
                    dc.GetTable<LayoutClass>().InsertOnSubmit(Layout);
                }

                try
                {
                    // After the commit the Id is read back by name and insert time, so a newly
                    // inserted layout gets its database id for later updates.
                    dc.SubmitChanges();
                    Layout.Id = dc.GetTable<LayoutClass>()
                        .Where(lay => lay.LayoutName == Layout.LayoutName && lay.InsDate == Layout.InsDate)
                        .Select(lay => lay.Id)
                        .FirstOrDefault();
                    MessageBox.Show(Properties.Texts.LayoutSaved, Properties.Texts.Database,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // A null current file sends the next close prompt to the database instead of a
                    // file, while Save opens Save As.
                    DataSourceClass.CURRENT_FILE = null;
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Properties.Texts.DBSaveError, Properties.Texts.DBError,
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    DataSourceClass.WriteLog(ex);
                    return false;
                }
                finally
                {
                    // The connection is closed on success and on failure.
                    dc.Connection.Close();
                }
            }
            else
            {
                if (_editEnable)
                {
                    // Concatenates every layout error, one per line, into the message.
                    string sMessageBoxText = "";
                    foreach (ErrorItem ei in Layout.Errors)
                    {
                        sMessageBoxText += ei.Error + "\n";
                    }
                    MessageBox.Show(Properties.Texts.DBSaveValidityError + "\n" + sMessageBoxText,
                        "Layout Validity failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show(Properties.Texts.NoLayout, "Layout Validity failed", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                }
                return false;
            }
        }

        /// <summary>
        /// Loads the layout with the given Id through LINQ to SQL. The devices and texts come from
        /// its child collections, and the scale combo, background, canvas and validation are
        /// brought up to date before editing is enabled. Any exception is shown and logged.
        /// </summary>
        public void SqlDeserialize(int id)
        {
            try
            {
                var dc = new DataContext(DataSourceClass.DB_CONNECTION_STRING);
                LayoutClass dev = dc.GetTable<LayoutClass>()
                    .Where(lay => lay.Id == id)
                    .FirstOrDefault();

                // Layout is replaced before the null check. The lists and canvas change only when
                // a row was found.
                Layout = new LayoutClass(dev);
                if (dev != null)
                {
                    DataSourceClass.CURRENT_FILE = null;
                    // New list instances are built, so earlier references to the device and text
                    // lists no longer match the current layout.
                    MlstDeviceList = new List<LayoutItem>(dev.MM_C_LayoutItems.ToList());
                    MlstTextsList = new List<LayoutTexts>(dev.MM_C_LayoutTexts.ToList());
                    foreach (int item in ScaleComboBox.Items)
                        if (MlstDeviceList.Count > 0 && (decimal)item == MlstDeviceList[0].MonitorScale)
                        {
                            ScaleComboBox.SelectedIndex = ScaleComboBox.Items.IndexOf(item);
                            break;
                        }
                    foreach (LayoutItem item in MlstDeviceList)
                        item.Initialize();
                    // The image bytes are copied into a plain array, and a missing image becomes
                    // an empty array, which MainCanvasBackgroundInit shows as a transparent
                    // background.
                    Layout.Layout = dev.Layout != null ? dev.Layout.ToArray() : new byte[0];
                    MainCanvasBackgroundInit();
                    MainCanvasRefresh();
                    dc.SubmitChanges();
                    ItemValidate();
                    LayoutEnable(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Sorry cannot load selected layout\nFor details read log");
                DataSourceClass.WriteLog(ex);
            }
        }

        /// <summary>
        /// The selected scale combo value as a double. The combo items are ints.
        /// </summary>
        public double ItemScale => Convert.ToDouble((int)ScaleComboBox.SelectedItem);

        /// <summary>
        /// Static setter for the flag that the database menus and buttons follow. It takes effect
        /// at window initialization or after the preferences dialog.
        /// </summary>
        public static void DataBaseEnable(bool value)
        {
            _databaseEnable = value;
        }

        /// <summary>
        /// Switches editing on or off: the flag that gates saving, plus the canvas and status bar.
        /// Disabling also paints the canvas dark gray, while enabling leaves the background to
        /// MainCanvasBackgroundInit.
        /// </summary>
        public void LayoutEnable(bool value)
        {
            _editEnable = value;
            MainCanvas.IsEnabled = value;
            MainStatusBar.IsEnabled = value;
            if (!value) MainCanvas.Background = Brushes.DarkGray;
        }

        /// <summary>
        /// Read-only access to the current shape library, for example for code that looks up shapes
        /// by id.
        /// </summary>
        public List<ShapeClass> MlstImageList => MlstImageLibrary;

        #endregion Database
    }
}
