#pragma warning disable 1591

namespace LayoutManager {
    using System;
    using System.Linq;
    using System.Windows;
    
    
    /// <summary>
    /// ShapeMngr
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class ShapeMngr : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private ShapeClass _Current;
        
        private System.Data.Linq.DataContext con;
        
        #line 69 "..\..\ShapeMngr.xaml"
        internal System.Windows.Controls.GroupBox ImageBox;
        
        #line default
        #line hidden
        
        #line 75 "..\..\ShapeMngr.xaml"
        internal System.Windows.Controls.Image ShapeIcon;
        
        #line default
        #line hidden
        
        #line 87 "..\..\ShapeMngr.xaml"
        internal System.Windows.Controls.TextBox FilePathBox;
        
        #line default
        #line hidden
        
        #line 100 "..\..\ShapeMngr.xaml"
        internal System.Windows.Controls.Button BrowseButton;
        
        #line default
        #line hidden
        
        #line 125 "..\..\ShapeMngr.xaml"
        internal System.Windows.Controls.GroupBox PropertyBox;
        
        #line default
        #line hidden
        
        #line 155 "..\..\ShapeMngr.xaml"
        internal System.Windows.Controls.Calendar ValidFromCalendar;
        
        #line default
        #line hidden
        
        #line 173 "..\..\ShapeMngr.xaml"
        internal System.Windows.Controls.Calendar ValidToCalendar;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        public ShapeMngr(System.Data.Linq.DataContext con)
        {
            this.con = con;
            Current = new ShapeClass();
            
            #line 62 "..\..\ShapeMngr.xaml"
            this.InitializeComponent();
            
            #line default
            #line hidden
            Current.DateFrom = DateTime.Today;
            Current.DateTo = Current.DateFrom.AddYears(1);
        }
        
        public ShapeMngr(int shape_id, System.Data.Linq.DataContext con)
        {
            this.con = con;
            Current = con.GetTable<ShapeClass>().Where(dev => dev.id == shape_id).SingleOrDefault();
            
            #line 71 "..\..\ShapeMngr.xaml"
            this.InitializeComponent();
            
            #line default
            #line hidden
            ShapeIcon.Source = Current.ShapeBitmap;
        }
        
        public ShapeClass Current
        {
            get
            {
                return _Current;
            }
            set
            {
                _Current = value;
            }
        }
        
        private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if(Current.id!=0 && Current.Valid)
            {
                try
                {
                    con.SubmitChanges();
                }
                catch
                {
                    MessageBox.Show(Properties.Texts.DBOperationError, Properties.Texts.DBError, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                if (Current.Valid)
                {
                    try
                    {
                        con.GetTable<ShapeClass>().InsertOnSubmit(Current);
                        con.SubmitChanges();
                    }
                    catch
                    {
                        MessageBox.Show(Properties.Texts.DBOperationError, Properties.Texts.DBError, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    string alert = "";
                    if (string.IsNullOrEmpty(Current.Name)) alert += Properties.Texts.Shape_InvalidName + "\n";
                    if (Current.ShapeImage.Length == 0) alert += Properties.Texts.Shape_NoImage + "\n";
                    if (Current.DateFrom > Current.DateTo) alert += Properties.Texts.Shape_InvalidDate + "\n";
                    
                    MessageBox.Show(Properties.Texts.AtributeError + "\n" + alert, Properties.Texts.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }
        
        private void BrowseButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "Image File|*.png;*.bmp;*.jpg";

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(dlg.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        byte[] image_buffer = new byte[fs.Length];

                        fs.Read(image_buffer, 0, (int)fs.Length);

                        Current.ShapeImage = image_buffer;
                    }

                    ShapeIcon.Source = Current.ShapeBitmap;

                    
                    FilePathBox.Text = dlg.FileName;
                }
                catch (System.IO.FileNotFoundException) { MessageBox.Show(Properties.Texts.File_NotFound, "File Path Error", MessageBoxButton.OK, MessageBoxImage.Hand); }
                catch { MessageBox.Show(Properties.Texts.File_FormatError, "File Format Error", MessageBoxButton.OK, MessageBoxImage.Hand); }
            }
        }
        
        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }
        
        private void CalendarButtonFromClick(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                ((System.Windows.Controls.Primitives.Popup)ValidToCalendar.Parent).IsOpen = false;
                ValidFromCalendar.SelectedDate = Current.DateFrom;
            }
            catch { }
            
            ((System.Windows.Controls.Primitives.Popup)ValidFromCalendar.Parent).IsOpen = !((System.Windows.Controls.Primitives.Popup)ValidFromCalendar.Parent).IsOpen;
        }
        
        private void ValidFromCalendarChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            ((System.Windows.Controls.Primitives.Popup)ValidFromCalendar.Parent).IsOpen = false;
            if (ValidFromCalendar.SelectedDates.Count > 0) Current.DateFrom = ValidFromCalendar.SelectedDates[0].Date;
        }
        
        private void CalendarButtonToClick(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                ((System.Windows.Controls.Primitives.Popup)ValidFromCalendar.Parent).IsOpen = false;
                ValidToCalendar.SelectedDate = Current.DateTo;
            }
            catch { }

            ((System.Windows.Controls.Primitives.Popup)ValidToCalendar.Parent).IsOpen = !((System.Windows.Controls.Primitives.Popup)ValidToCalendar.Parent).IsOpen;
        }
        
        private void ValidToCalendarChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            ((System.Windows.Controls.Primitives.Popup)ValidToCalendar.Parent).IsOpen = false;
            if (ValidToCalendar.SelectedDates.Count > 0) Current.DateTo = ValidToCalendar.SelectedDates[0].Date;
        }
        
        private void CalendarLostFocus(object sender, System.Windows.RoutedEventArgs e) {
            ((System.Windows.Controls.Primitives.Popup)ValidToCalendar.Parent).IsOpen = false;
            ((System.Windows.Controls.Primitives.Popup)ValidFromCalendar.Parent).IsOpen = false;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/LayoutManager;component/shapemngr.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\ShapeMngr.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ImageBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 2:
            this.ShapeIcon = ((System.Windows.Controls.Image)(target));
            return;
            case 3:
            this.FilePathBox = ((System.Windows.Controls.TextBox)(target));
            
            #line 87 "..\..\ShapeMngr.xaml"
            this.FilePathBox.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.CalendarLostFocus);
            
            #line default
            #line hidden
            return;
            case 4:
            this.BrowseButton = ((System.Windows.Controls.Button)(target));
            
            #line 100 "..\..\ShapeMngr.xaml"
            this.BrowseButton.Click += new System.Windows.RoutedEventHandler(this.BrowseButton_Click);
            
            #line default
            #line hidden
            
            #line 100 "..\..\ShapeMngr.xaml"
            this.BrowseButton.GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.CalendarLostFocus);
            
            #line default
            #line hidden
            return;
            case 5:
            this.PropertyBox = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 6:
            
            #line 138 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.TextBox)(target)).GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.CalendarLostFocus);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 142 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.TextBox)(target)).GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.CalendarLostFocus);
            
            #line default
            #line hidden
            return;
            case 8:
            
            #line 146 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.TextBox)(target)).GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.CalendarLostFocus);
            
            #line default
            #line hidden
            return;
            case 9:
            
            #line 153 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CalendarButtonFromClick);
            
            #line default
            #line hidden
            return;
            case 10:
            this.ValidFromCalendar = ((System.Windows.Controls.Calendar)(target));
            
            #line 161 "..\..\ShapeMngr.xaml"
            this.ValidFromCalendar.SelectedDatesChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.ValidFromCalendarChanged);
            
            #line default
            #line hidden
            return;
            case 11:
            
            #line 170 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.TextBox)(target)).GotKeyboardFocus += new System.Windows.Input.KeyboardFocusChangedEventHandler(this.CalendarLostFocus);
            
            #line default
            #line hidden
            return;
            case 12:
            
            #line 177 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CalendarButtonToClick);
            
            #line default
            #line hidden
            return;
            case 13:
            this.ValidToCalendar = ((System.Windows.Controls.Calendar)(target));
            
            #line 185 "..\..\ShapeMngr.xaml"
            this.ValidToCalendar.SelectedDatesChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(this.ValidToCalendarChanged);
            
            #line default
            #line hidden
            return;
            case 14:
            
            #line 205 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Cancel_Click);
            
            #line default
            #line hidden
            return;
            case 15:
            
            #line 211 "..\..\ShapeMngr.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OKButton_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
