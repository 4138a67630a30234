#pragma warning disable 1591

namespace LayoutManager {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    
    
    /// <summary>
    /// LayoutBrowserDialog
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class LayoutBrowserDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        private readonly System.Data.Linq.DataContext _con;
        
        #line 22 "..\..\LayoutBrowserDialog.xaml"
        internal System.Windows.Controls.RowDefinition MainRowDef;
        
        #line default
        #line hidden
        
        #line 24 "..\..\LayoutBrowserDialog.xaml"
        internal System.Windows.Controls.RowDefinition BottomRowDef;
        
        #line default
        #line hidden
        
        #line 27 "..\..\LayoutBrowserDialog.xaml"
        internal System.Windows.Controls.DataGrid LayoutView_DataGrid;
        
        #line default
        #line hidden
        
        #line 77 "..\..\LayoutBrowserDialog.xaml"
        internal System.Windows.Controls.Button Import_button;
        
        #line default
        #line hidden
        
        #line 78 "..\..\LayoutBrowserDialog.xaml"
        internal System.Windows.Controls.Button Duplicate_button;
        
        #line default
        #line hidden
        
        #line 79 "..\..\LayoutBrowserDialog.xaml"
        internal System.Windows.Controls.Button Delete_button;
        
        #line default
        #line hidden
        
        #line 80 "..\..\LayoutBrowserDialog.xaml"
        internal System.Windows.Controls.Button Close_button;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        private int _selectedRow;
        
        /// <summary>
        /// LayoutBrowserDialog Constructor
        /// </summary>
        public LayoutBrowserDialog() {
            
            #line 15 "..\..\LayoutBrowserDialog.xaml"
            InitializeComponent();
            
            #line default
            #line hidden
            
            // Setup DataContext for binding
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(DataSourceClass.DB_CONNECTION_STRING);
            builder.ConnectTimeout = 5;
            _con = new System.Data.Linq.DataContext(builder.ConnectionString);
            
            // Setup main Grid
            try
            {
                LayoutView_DataGrid.ItemsSource = _con.GetTable<LayoutClass>();
            }
            catch(Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Texts.DBConnectionError, Properties.Texts.DBError, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                DataSourceClass.WriteLog(ex);
            }
        }
        
        private void ImportButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            if (LayoutView_DataGrid.SelectedItem == null) return;
            
            this.DialogResult = true;
            SelectedRow = ((LayoutClass)(LayoutView_DataGrid.SelectedItem)).Id;
            
            Close();
        }
        
        /// <summary>
        /// SelectedRow Property
        /// </summary>
        
        public int SelectedRow { get => _selectedRow; set => _selectedRow = value; }
        private void DuplicateButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            try
            {
                List<LayoutItem> items = new List<LayoutItem>();
                List<LayoutTexts> texts = new List<LayoutTexts>();
                LayoutClass new_layout = new LayoutClass((LayoutClass)LayoutView_DataGrid.SelectedItem);
                
                // Create detached copies of Items and Texts
                foreach (LayoutItem item in ((LayoutClass)LayoutView_DataGrid.SelectedItem).MM_C_LayoutItems)
                {
                    items.Add(item.DeepCopy());
                }
                
                foreach (LayoutTexts text in ((LayoutClass)LayoutView_DataGrid.SelectedItem).MM_C_LayoutTexts)
                {
                    texts.Add(text.DeepCopy());
                }
                
                // Cleaning off row for EntitySet assign master method
                new_layout.MM_C_LayoutItems.Clear();
                new_layout.MM_C_LayoutTexts.Clear();
                new_layout.MM_C_LayoutItems.Assign(items);
                new_layout.MM_C_LayoutTexts.Assign(texts);
                
                _con.GetTable<LayoutClass>().InsertOnSubmit(new_layout);
                
                _con.SubmitChanges();
                
                LayoutView_DataGrid.ItemsSource = _con.GetTable<LayoutClass>().ToList();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Texts.DBOperationError, Properties.Texts.DBError);
                DataSourceClass.WriteLog(ex);
            }
        }
        
        private void DeleteButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            if (LayoutView_DataGrid.SelectedItem != null)
            {
                MessageBoxResult r = MessageBox.Show(Properties.Texts.DatabaseManager_DeleteItemQuestion + "\n" + ((LayoutClass)LayoutView_DataGrid.SelectedItem).LayoutName, Properties.Texts.Warning, MessageBoxButton.YesNo);
                if (r == MessageBoxResult.Yes)
                {
                    try
                    {
                        _con.GetTable<LayoutClass>().DeleteOnSubmit((LayoutClass)LayoutView_DataGrid.SelectedItem);
                        
                        _con.SubmitChanges();
                        
                        // Refreshing Data Grid
                        LayoutView_DataGrid.ItemsSource = _con.GetTable<LayoutClass>().ToList();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(Properties.Texts.DBOperationError, Properties.Texts.DBError);
                        DataSourceClass.WriteLog(ex);
                    }
                }
            }
        }
        
        private void CloseButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            this.Close();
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
            System.Uri resourceLocater = new System.Uri("/LayoutManager;component/layoutbrowserdialog.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\LayoutBrowserDialog.xaml"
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
            this.MainRowDef = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 2:
            this.BottomRowDef = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 3:
            this.LayoutView_DataGrid = ((System.Windows.Controls.DataGrid)(target));
            return;
            case 4:
            this.Import_button = ((System.Windows.Controls.Button)(target));
            
            #line 77 "..\..\LayoutBrowserDialog.xaml"
            this.Import_button.Click += new System.Windows.RoutedEventHandler(this.ImportButtonClicked);
            
            #line default
            #line hidden
            return;
            case 5:
            this.Duplicate_button = ((System.Windows.Controls.Button)(target));
            
            #line 78 "..\..\LayoutBrowserDialog.xaml"
            this.Duplicate_button.Click += new System.Windows.RoutedEventHandler(this.DuplicateButtonClicked);
            
            #line default
            #line hidden
            return;
            case 6:
            this.Delete_button = ((System.Windows.Controls.Button)(target));
            
            #line 79 "..\..\LayoutBrowserDialog.xaml"
            this.Delete_button.Click += new System.Windows.RoutedEventHandler(this.DeleteButtonClicked);
            
            #line default
            #line hidden
            return;
            case 7:
            this.Close_button = ((System.Windows.Controls.Button)(target));
            
            #line 80 "..\..\LayoutBrowserDialog.xaml"
            this.Close_button.Click += new System.Windows.RoutedEventHandler(this.CloseButtonClicked);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
