#pragma warning disable 1591

namespace LayoutManager {
    using System.Collections.Generic;
    
    
    /// <summary>
    /// PreferencesDialog
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class PreferencesDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        #line 50 "..\..\PreferencesDialog.xaml"
        internal System.Windows.Controls.ComboBox Server;
        
        #line default
        #line hidden
        
        #line 55 "..\..\PreferencesDialog.xaml"
        internal System.Windows.Controls.TextBox User;
        
        #line default
        #line hidden
        
        #line 56 "..\..\PreferencesDialog.xaml"
        internal System.Windows.Controls.TextBox Password;
        
        #line default
        #line hidden
        
        #line 64 "..\..\PreferencesDialog.xaml"
        internal System.Windows.Controls.CheckBox CStringCheckBox;
        
        #line default
        #line hidden
        
        #line 66 "..\..\PreferencesDialog.xaml"
        internal System.Windows.Controls.TextBox ConnectionString;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// PreferencesDialog Constructor
        /// </summary>
        public PreferencesDialog() {
            
            #line 40 "..\..\PreferencesDialog.xaml"
            InitializeComponent();
            
            #line default
            #line hidden
            
            // Loading informations from preferences
            System.Data.SqlClient.SqlConnectionStringBuilder builder = new System.Data.SqlClient.SqlConnectionStringBuilder(DataSourceClass.DB_CONNECTION_STRING);
            
            Server.Text = builder.DataSource;
            User.Text = builder.UserID;
            Password.Text = builder.Password;
            ConnectionString.Text = builder.ConnectionString;
            CStringCheckBox.IsChecked = DataSourceClass.DB_CONNECTION_STRING_ONLY;
        }
        
        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Saving settings to Preferences
            
            if (this.Server.IsEnabled)
            {
                string[] _buffer = { Server.Text, User.Text, Password.Text };
                
                DataSourceClass.DB_CONNECTION_STRING = DataSourceClass.BuildConnectionString(_buffer);
            }
            else
            {
                DataSourceClass.DB_CONNECTION_STRING = ConnectionString.Text.Trim();
            }
            
            this.DialogResult = true;
            
            this.Close();
        }
        
        private void OnDropDownOpened(object sender, System.EventArgs e) {
            System.Data.DataTable instances = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();
            List<string> _buffer = new List<string>();
            
            foreach (System.Data.DataRow row in instances.Rows)
            {
                _buffer.Add(row[1].ToString().Length > 0 ? row[0].ToString() + "\\" + row[1].ToString() : row[0].ToString());
            }
            
            Server.ItemsSource = _buffer;
        }
        
        private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.DialogResult = false;
            
            this.Close();
        }
        
        private void CStringCheckBoxChecked(object sender, System.Windows.RoutedEventArgs e) {
            if (CStringCheckBox.IsChecked.HasValue) DataSourceClass.DB_CONNECTION_STRING_ONLY = CStringCheckBox.IsChecked.Value;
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
            System.Uri resourceLocater = new System.Uri("/LayoutManager;component/preferencesdialog.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\PreferencesDialog.xaml"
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
            this.Server = ((System.Windows.Controls.ComboBox)(target));
            
            #line 50 "..\..\PreferencesDialog.xaml"
            this.Server.DropDownOpened += new System.EventHandler(this.OnDropDownOpened);
            
            #line default
            #line hidden
            return;
            case 2:
            this.User = ((System.Windows.Controls.TextBox)(target));
            return;
            case 3:
            this.Password = ((System.Windows.Controls.TextBox)(target));
            return;
            case 4:
            this.CStringCheckBox = ((System.Windows.Controls.CheckBox)(target));
            
            #line 64 "..\..\PreferencesDialog.xaml"
            this.CStringCheckBox.Checked += new System.Windows.RoutedEventHandler(this.CStringCheckBoxChecked);
            
            #line default
            #line hidden
            
            #line 64 "..\..\PreferencesDialog.xaml"
            this.CStringCheckBox.Unchecked += new System.Windows.RoutedEventHandler(this.CStringCheckBoxChecked);
            
            #line default
            #line hidden
            return;
            case 5:
            this.ConnectionString = ((System.Windows.Controls.TextBox)(target));
            return;
            case 6:
            
            #line 68 "..\..\PreferencesDialog.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.CancelButton_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 69 "..\..\PreferencesDialog.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.SaveButton_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
