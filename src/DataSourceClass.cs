/*
 * Holds the application's paths and settings and handles its file and database access. It loads
 * the shape library from SQL Server through LINQ to SQL, falls back to an XML copy cached in the
 * app-data folder, reads and writes the connection settings in Config.xml, and appends errors to a
 * log file. Every file path is combined with _APPDATA_FOLDER, which starts empty, so it must be
 * set before these methods run. Setting CURRENT_FILE rewrites the main window title, so the main
 * window must already exist.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Data.OleDb;
using LayoutManager.Properties;
using System.Data.SqlClient;
using System.Xml.Linq;
using System.Data;
using System.Reflection;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace LayoutManager
{
    public static class DataSourceClass
    {
        public static string _APPDATA_FOLDER = "";

        public const string ERRORLOG_FILE_NAME = @"LayoutDesigner/ErrorLog.txt";
        public const string IMAGELIST_FILE_NAME = @"LayoutDesigner/ShapeList.xml";
        public const string CONFIG_FILE_NAME = @"LayoutDesigner/Config.xml";
        public static string _CURRENT_FILE = "";
        /// <summary>
        /// Saved to and loaded from Config.xml together with the connection string. Nothing else in
        /// this class reads it.
        /// </summary>
        public static bool DB_CONNECTION_STRING_ONLY = false;

        /// <summary>
        /// Default that stays in use until LoadConfigXML replaces it. LoadResourceSQL and
        /// SaveConfigXML both read it.
        /// </summary>
        public static string DB_CONNECTION_STRING = "Data Source=localhost\\SQLEXPRESS;Initial Catalog=Machine_Monitoring;Integrated Security=True";

        public static string CURRENT_FILE
        {
            get { return _CURRENT_FILE; }
            // Setting the property, not the field, is what keeps the window title in step with the
            // file.
            set 
            {
                _CURRENT_FILE = value;
                SetApplicationTitle();
            }
        }

        public static void SetApplicationTitle()
        {
            // With no file name, the title falls back to the layout's name. This requires the main
            // window to be a MainWindow with a Layout set.
            if (string.IsNullOrEmpty(_CURRENT_FILE))
            {
                Application.Current.MainWindow.Title = "Layout Designer - " + ((MainWindow)Application.Current.MainWindow).Layout.LayoutName;
            }
            else
            {
                Application.Current.MainWindow.Title = "Layout Designer - " + _CURRENT_FILE;
            }
        }

        /// <summary>
        /// Loads each manifest resource of the assembly at uri as a bitmap, so a resource that is
        /// not an image makes EndInit throw. Freeze makes each bitmap read-only, which lets it be
        /// shared across threads.
        /// </summary>
        public static List<ImageSource> LoadResourceDLL(string uri)
        {
            AssemblyName a = AssemblyName.GetAssemblyName(uri);
            Assembly assembly = Assembly.Load(a);
            string[] resourceNames = assembly.GetManifestResourceNames();
            List<ImageSource> lst = new List<ImageSource>();
            foreach (string resource in resourceNames)
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = assembly.GetManifestResourceStream(resource);
                bmp.EndInit();
                bmp.Freeze();
                lst.Add(bmp);
            }
            return lst;
        }

        /// <summary>
        /// Returns the SQL library when the database is reachable. Otherwise it returns the cached
        /// XML library if the user agrees and the file loads, and null in every other case. An
        /// exception while writing the cache also lands in the catch block, which then disables
        /// database features even though lst already holds the SQL result.
        /// </summary>
        public static List<ShapeClass> LoadExternalResources()
        {
            List<ShapeClass> lst = null;
            try
            {
                lst = DataSourceClass.LoadResourceSQL();
                MainWindow.DataBaseEnable(true);
                // A successful SQL load refreshes the offline copy that the fallback below reads.
                DataSourceClass.SaveResourceXML(Path.Combine(_APPDATA_FOLDER,IMAGELIST_FILE_NAME), lst);
            }
            catch (Exception ew)
            {
                MainWindow.DataBaseEnable(false);
                MessageBoxResult msgr = MessageBox.Show("Database unreachable\nFor details read log file\nLoad offline Shape library?", "Problem loading online source", MessageBoxButton.YesNo,MessageBoxImage.Asterisk);
                DataSourceClass.WriteLog(ew);
                if (msgr == MessageBoxResult.Yes)
                {
                    try
                    {
                        lst = DataSourceClass.LoadResourceXML(Path.Combine(_APPDATA_FOLDER,IMAGELIST_FILE_NAME));
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Offline Shape library not found.", "Problem loading external file", MessageBoxButton.OK, MessageBoxImage.Error);
                        DataSourceClass.WriteLog(e.Message);
                    }
                }
            }
            return lst;
        }

        public static void SaveConfigXML()
        {
            // Config.xml lives in the LayoutDesigner subfolder, which must exist before
            // File.Create can make the file.
            if (!Directory.Exists(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner")))
                Directory.CreateDirectory(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner"));

            XDocument xdoc = new XDocument();
            XElement xRoot = new XElement("Root");

            XElement xConnectionStr = new XElement("ConnectionString");
            xConnectionStr.Add(new XAttribute("string", DataSourceClass.DB_CONNECTION_STRING));
            // Written as True or False, which is the form bool.Parse in LoadConfigXML reads back.
            xConnectionStr.Add(new XAttribute("stringonly", DB_CONNECTION_STRING_ONLY));

            xRoot.Add(xConnectionStr);
            xdoc.Add(xRoot);
            try
            {
                if(File.Exists(Path.Combine(_APPDATA_FOLDER,CONFIG_FILE_NAME)))
                {
                    xdoc.Save(Path.Combine(_APPDATA_FOLDER,CONFIG_FILE_NAME));
                }
                else
                {
                    FileStream fs = File.Create(Path.Combine(_APPDATA_FOLDER, CONFIG_FILE_NAME));
                    xdoc.Save(fs);
                    fs.Close();
                }
            }
            catch(Exception e)
            {
                MessageBox.Show("Cannot write Config.xml\nDetails in log");
                WriteLog(e.Message);
            }
        }

        /// <summary>
        /// Throws to the caller if the file is missing or lacks a ConnectionString element or its
        /// string attribute. Only a missing or unparsable stringonly attribute is logged instead,
        /// and DB_CONNECTION_STRING_ONLY then keeps its previous value.
        /// </summary>
        public static void LoadConfigXML()
        {
            XDocument xdoc = XDocument.Load(Path.Combine(_APPDATA_FOLDER, CONFIG_FILE_NAME));
            XElement xConnectionStr = xdoc.Descendants("ConnectionString").First();
            DB_CONNECTION_STRING = xConnectionStr.Attribute("string").Value;

            try
            {
                DB_CONNECTION_STRING_ONLY = bool.Parse(xConnectionStr.Attribute("stringonly").Value);
            }
            catch(Exception e)
            {
                WriteLog(e);
            }
        }

        public static void SaveResourceXML(string FileName, List<ShapeClass> lst_input)
        {
            XDocument xdoc = new XDocument();
            List<XElement> lstxel = new List<XElement>();

            foreach (ShapeClass dev in lst_input)
            {
                XElement x = new XElement("Shape");
                x.Add(new XAttribute("Id", dev.id));
                x.Add(new XAttribute("Name", dev.Name));
                // Image bytes are stored as Base64 so they fit in an attribute. A null DateTo or
                // InsDate is written as the current time, so after a round trip through the file
                // these values are no longer null.
                x.Add(new XAttribute("Data", Convert.ToBase64String(dev.ShapeImage.ToArray())));
                x.Add(new XAttribute("Description", dev.Description ?? ""));
                x.Add(new XAttribute("DateFrom", dev.DateFrom));
                x.Add(new XAttribute("DateTo", dev.DateTo ?? DateTime.Now) );
                x.Add(new XAttribute("InsUser", dev.InsUser ?? ""));
                x.Add(new XAttribute("InsDate", dev.InsDate ?? DateTime.Now));

                lstxel.Add(x);
            }

            // Creates each parent folder by splitting the path on backslashes. For C:\a\b\f.xml it
            // checks C:, then C:/a, then C:/a/b. Only backslashes split the path, so for the
            // default list path, whose last part is LayoutDesigner/ShapeList.xml, the loop never
            // reaches that subfolder and the check below creates it.
            string[] xpath = FileName.Split('\\');
            string xtemppath = "";
            for (int i = 0; i < xpath.Length - 1; i++)
            {
                xtemppath += xpath[i];
                if (!System.IO.Directory.Exists(xtemppath))
                    System.IO.Directory.CreateDirectory(xtemppath);
                xtemppath += "/";
            }

            if (!Directory.Exists(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner")))
                Directory.CreateDirectory(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner"));

            XElement akt = new XElement("List");
            akt.Add(lstxel);
            xdoc.Add(akt);

            xdoc.Save(FileName);
        }

        /// <summary>
        /// Every attribute is required, and a missing one throws NullReferenceException. The dates
        /// were written by XAttribute in ISO 8601 form, which DateTime.Parse accepts.
        /// </summary>
        public static List<ShapeClass> LoadResourceXML(string FileName)
        {
            List<ShapeClass> lst = new List<ShapeClass>();
            XDocument xdoc = XDocument.Load(FileName);

            List<XElement> devlist = xdoc.Descendants("Shape").ToList();

            foreach (XElement x in devlist)
            {
                ShapeClass dev = new ShapeClass();
                dev.id = Convert.ToInt32(x.Attribute("Id").Value);
                dev.Name = x.Attribute("Name").Value;
                dev.ShapeImage = Convert.FromBase64String(x.Attribute("Data").Value);
                dev.Description = x.Attribute("Description").Value;
                dev.InsDate = DateTime.Parse(x.Attribute("InsDate").Value);
                dev.InsUser = x.Attribute("InsUser").Value;
                dev.DateFrom = DateTime.Parse(x.Attribute("DateFrom").Value);
                dev.DateTo = DateTime.Parse(x.Attribute("DateTo").Value);
      
                lst.Add(dev);
            }
            return lst;
        }

        /// <summary>
        /// Copies the configured connection string with a 10-second connect timeout. ToList runs
        /// the query while the DataContext is still open, so the returned list outlives the using
        /// block.
        /// </summary>
        public static List<ShapeClass> LoadResourceSQL()
        {
            List<ShapeClass> lst = new List<ShapeClass>();
            var connstr = new SqlConnectionStringBuilder(DataSourceClass.DB_CONNECTION_STRING);
            connstr.ConnectTimeout = 10;
            using(DataContext ctx = new DataContext(connstr.ConnectionString))
            {
                Table<ShapeClass> devx = ctx.GetTable<ShapeClass>();
                lst = devx.Select(dev => dev).ToList();
            }
            return lst;
        }
        
        /// <summary>
        /// Reads the whole file into an array sized to its length, using a single Read call.
        /// </summary>
        public static byte[] FileToBytes(string FilePath)
        {
            byte[] img = null;
            using(FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
            {
                img = new byte[fs.Length];
                fs.Read(img,0,(int)fs.Length);
            }
            return img;
        }

        /// <summary>
        /// param holds the server, user and password, in that order, and needs at least three
        /// entries. Windows authentication stays on unless both user and password are non-empty.
        /// For example, {server, "u", "p"} switches to a SQL login. Length is checked before
        /// trimming, so values made only of spaces also switch to a SQL login, with empty
        /// credentials.
        /// </summary>
        static public string BuildConnectionString(string[] param)
        {
            var builder = new SqlConnectionStringBuilder();

            builder.InitialCatalog = "Machine_Monitoring";
            builder.IntegratedSecurity = true;
            builder.DataSource = param[0];
            if (param[1].Length > 0 && param[2].Length > 0)
            {
                //LoginInformation
                builder.IntegratedSecurity = false;
                builder.UserID = param[1].Trim();
                builder.Password = param[2].Trim();
            }
            return builder.ConnectionString;
        }


        /// <summary>
        /// Encodes the embedded NoImage bitmap as BMP bytes on every read and returns a new array
        /// each time.
        /// </summary>
        public static byte[] DefaultByteImage
        {
            get
            {
                using (MemoryStream ms = new MemoryStream())
                using (System.Drawing.Bitmap b = Properties.Resources.NoImage)
                {
                    b.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    byte[] retVal = ms.ToArray();
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Both overloads create the LayoutDesigner folder first and then append a block to
        /// ErrorLog.txt. Failures while writing inside the block are swallowed, but a failure in
        /// File.Open reaches the caller.
        /// </summary>
        public static void WriteLog(Exception e)
        {
            if (!Directory.Exists(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner")))
                Directory.CreateDirectory(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner"));

            using (StreamWriter file = new StreamWriter(File.Open(Path.Combine(_APPDATA_FOLDER,ERRORLOG_FILE_NAME), FileMode.Append)))
            {
                try
                {
                    file.WriteLine("=================================================================================");
                    file.WriteLine(DateTime.Now);
                    file.WriteLine(e.InnerException);
                    file.WriteLine("=================================================================================");
                    file.WriteLine(e.StackTrace);
                    file.WriteLine();
                    file.WriteLine(e.Message);
                    file.WriteLine("=================================================================================");
                    file.Close();
                }
                catch { }
            }
        }

        public static void WriteLog(string s)
        {
            if (!Directory.Exists(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner")))
                Directory.CreateDirectory(Path.Combine(_APPDATA_FOLDER,"LayoutDesigner"));

            using (StreamWriter file = new StreamWriter(File.Open(Path.Combine(_APPDATA_FOLDER,ERRORLOG_FILE_NAME), FileMode.Append)))
            {
                try
                {
                    file.WriteLine("=================================================================================");
                    file.WriteLine(DateTime.Now);
                    file.WriteLine(s);
                    file.WriteLine("=================================================================================");
                    file.WriteLine();
                    file.WriteLine("=================================================================================");
                    file.Close();
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Pairs an error text with the layout items it concerns.
    /// </summary>
    public class ErrorItem
    {
        private string _s;
        private LayoutItem[] _errorItems;

        public ErrorItem() 
        {}
        public ErrorItem(string err)
        { _s = err; }
        public ErrorItem(string err, LayoutItem[] items)
        { _s = err; _errorItems = items; }

        public string Error { get { return _s; } set { _s = value; } }

        public LayoutItem[] ErrorItems
        {
            get { return _errorItems; }
            // The setter discards its value, so the items can only be set through the
            // three-argument constructor.
            set { }
        }
    }
}
