/*
 * Holds shared constants and static helpers that load images from another assembly's embedded
 * resources and read a whole file into a byte array. LoadResourceXML loads the assembly at the
 * given path, decodes each manifest resource into a BitmapImage and returns them in manifest
 * order.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LayoutManager
{
    abstract class DataConstants
    {
        private const string CONFIG_FILE_NAME = "AppConfig.cfg";
        public const string DB_CONNECTION_STRING = "Data Source=localhost\\SQLEXPRESS;Initial Catalog=Machine_Monitoring;Integrated Security=True";
        public static int[] Ports = new[] { 80, 22, 21, 110, 443, 8080 };

        public static List<ImageSource> LoadResourceXML(string uri)
        {
            // The argument is a path to an assembly file; GetAssemblyName reads its identity and
            // Assembly.Load then loads it by that name, so a file that is not a managed assembly
            // throws here.
            AssemblyName aName = AssemblyName.GetAssemblyName(uri);
            Assembly asm = Assembly.Load(aName);

            string[] rNames = asm.GetManifestResourceNames();
            List<ImageSource> Icons = new List<ImageSource>();
            foreach (var name in rNames)
            {
                // Every manifest resource is treated as an image, so a resource that is not a
                // decodable image makes EndInit throw.
                BitmapImage img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = asm.GetManifestResourceStream(name);
                img.EndInit();
                Icons.Add(img);
            }
            return Icons;
        }
        public static List<ImageSource> LoadResourceSQL(string uri)
        {
            List<ImageSource> Results = new List<ImageSource>();
            return Results;
        }
        public static byte[] FileToBytes(string FilePath)
        {
            byte[] buff = null;
            // The file is opened read-only and the buffer is sized from its length, so the array
            // matches the file size; a missing file throws from the FileStream constructor.
            using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                buff = new byte[fs.Length];
                fs.Read(buff, 0, (int)fs.Length);
            }
            return buff;
        }
    }
}
