/*
 * Exercises DataSourceClass's file and connection handling: the XML round trip of the shape
 * library, building SQL Server connection strings from server, user and password, and reading the
 * saved config. The constructor makes a unique temp folder and assigns it to the static
 * _APPDATA_FOLDER, and Dispose deletes it with its contents, so every test starts from an empty
 * folder. Because that state is static, these tests depend on the assembly-wide attribute that
 * turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace LayoutManager.Tests
{
    /// <summary>
    /// DataSourceClass keeps its folder, connection string and flag in static fields:
    /// each test points it at a fresh temp folder.
    /// </summary>
    public class DataSourceTests : IDisposable
    {
        /// <summary>
        /// The N format gives 32 hex digits without hyphens. xUnit builds a new class instance per
        /// test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "LayoutManagerTests_" + Guid.NewGuid().ToString("N"));

        public DataSourceTests()
        {
            Directory.CreateDirectory(_folder);
            DataSourceClass._APPDATA_FOLDER = _folder;
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds a shape with every field the round trip compares, leaving InsUser and InsDate
        /// unset.
        /// </summary>
        private static ShapeClass Shape(int id, string name, byte[] image, string description, DateTime from, DateTime? to)
        {
            return new ShapeClass { id = id, Name = name, ShapeImage = image, Description = description, DateFrom = from, DateTo = to };
        }

        [Fact]
        public void OfflineShapeLibraryRoundTripsThroughTheXmlCopy()
        {
            string file = Path.Combine(_folder, DataSourceClass.IMAGELIST_FILE_NAME);
            var shapes = new List<ShapeClass>
            {
                Shape(3, "Lathe", new byte[] { 1, 2, 3 }, "CNC lathe", new DateTime(2024, 1, 1), new DateTime(2025, 6, 30)),
                Shape(7, "Press", new byte[] { 9, 8 }, "", new DateTime(2023, 3, 15), new DateTime(2030, 1, 1)),
            };

            // Saves and then reloads from the same path; the lists are compared in order, element
            // by element.
            DataSourceClass.SaveResourceXML(file, shapes);
            List<ShapeClass> loaded = DataSourceClass.LoadResourceXML(file);

            Assert.Equal(2, loaded.Count);
            for (int i = 0; i < shapes.Count; i++)
            {
                Assert.Equal(shapes[i].id, loaded[i].id);
                Assert.Equal(shapes[i].Name, loaded[i].Name);
                // ShapeImage is a Binary, and ToArray turns it into plain byte arrays, which
                // Assert.Equal compares by content.
                Assert.Equal(shapes[i].ShapeImage.ToArray(), loaded[i].ShapeImage.ToArray());
                Assert.Equal(shapes[i].Description, loaded[i].Description);
                Assert.Equal(shapes[i].DateFrom, loaded[i].DateFrom);
                Assert.Equal(shapes[i].DateTo, loaded[i].DateTo);
                // Shape never sets InsUser or InsDate, so the save or load is expected to stamp
                // the current Windows user and today's date.
                Assert.Equal(Environment.UserName, loaded[i].InsUser);
                Assert.Equal(DateTime.Today, loaded[i].InsDate);
            }
        }

        [Fact]
        public void BuildConnectionStringUsesWindowsLoginUnlessUserAndPasswordAreGiven()
        {
            // The array holds server, user and password, in that order. With an empty user and
            // password, the builder is expected to use Windows login against the
            // Machine_Monitoring catalog.
            var integrated = new SqlConnectionStringBuilder(DataSourceClass.BuildConnectionString(new[] { @"plant\SQLEXPRESS", "", "" }));
            Assert.Equal(@"plant\SQLEXPRESS", integrated.DataSource);
            Assert.Equal("Machine_Monitoring", integrated.InitialCatalog);
            Assert.True(integrated.IntegratedSecurity);

            // The spaces around the user and password are expected to be trimmed, and SQL login is
            // used instead of Integrated Security.
            var login = new SqlConnectionStringBuilder(DataSourceClass.BuildConnectionString(new[] { "plant", " designer ", " secret " }));
            Assert.Equal("Machine_Monitoring", login.InitialCatalog);
            Assert.False(login.IntegratedSecurity);
            Assert.Equal("designer", login.UserID);
            Assert.Equal("secret", login.Password);

            // A user without a password still falls back to Windows login, and the user name is
            // dropped.
            var userOnly = new SqlConnectionStringBuilder(DataSourceClass.BuildConnectionString(new[] { "plant", "designer", "" }));
            Assert.True(userOnly.IntegratedSecurity);
            Assert.Equal("", userOnly.UserID);
        }

        /// <summary>
        /// The LayoutDesigner subfolder is created first because File.WriteAllText does not create
        /// missing folders.
        /// </summary>
        private void WriteConfig(string connectionString, string stringOnly)
        {
            // the form that SaveConfigXML writes
            Directory.CreateDirectory(Path.Combine(_folder, "LayoutDesigner"));
            // The values are pasted into the attributes without escaping, so callers pass strings
            // free of quotes, < and &.
            File.WriteAllText(Path.Combine(_folder, DataSourceClass.CONFIG_FILE_NAME),
                "<Root><ConnectionString string=\"" + connectionString + "\" stringonly=\"" + stringOnly + "\" /></Root>");
        }

        [Fact]
        public void LoadConfigXmlReadsTheConnectionStringAndFlag()
        {
            WriteConfig("Data Source=plant;Initial Catalog=Machine_Monitoring;Integrated Security=True", "True");
            // The flag starts as false, so the assertion below shows that LoadConfigXML set it
            // from the file's "True".
            DataSourceClass.DB_CONNECTION_STRING_ONLY = false;

            DataSourceClass.LoadConfigXML();

            Assert.Equal("Data Source=plant;Initial Catalog=Machine_Monitoring;Integrated Security=True", DataSourceClass.DB_CONNECTION_STRING);
            Assert.True(DataSourceClass.DB_CONNECTION_STRING_ONLY);
        }

        [Fact]
        public void LoadConfigXmlLogsABadFlagAndKeepsTheConnectionString()
        {
            // "maybe" is not a Boolean, so reading the flag fails. The test expects the connection
            // string to be kept anyway and the parse error, whose message mentions Boolean, to be
            // written to the error log.
            WriteConfig("Data Source=other", "maybe");

            DataSourceClass.LoadConfigXML();

            Assert.Equal("Data Source=other", DataSourceClass.DB_CONNECTION_STRING);
            string log = File.ReadAllText(Path.Combine(_folder, DataSourceClass.ERRORLOG_FILE_NAME));
            Assert.Contains("Boolean", log);
        }

        [Fact]
        public void FirstStartWithoutAppDataFolderFindsNoConfigAndStillWritesTheLog()
        {
            // The fresh folder has no config file, so loading throws. ThrowsAny accepts any
            // IOException subtype, such as a missing file or a missing folder.
            Assert.ThrowsAny<IOException>(() => DataSourceClass.LoadConfigXML());

            // Logging must still work in a folder that was never given a config, creating the log
            // file there.
            DataSourceClass.WriteLog("No saved config file found");

            Assert.Contains("No saved config file found", File.ReadAllText(Path.Combine(_folder, DataSourceClass.ERRORLOG_FILE_NAME)));
        }
    }
}
