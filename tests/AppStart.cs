using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

// Every test uses the one database file beside the test assembly, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pcmedibill.Tests
{
    /// <summary>
    /// Starts each test as App.OnStartup starts the program: a fresh medibill.db, InitializeDatabase,
    /// then VerifyLicense, which passes on the fresh trial.
    /// </summary>
    public abstract class AppStart
    {
        protected static readonly string DbPath = Path.Combine(System.AppContext.BaseDirectory, "medibill.db");

        protected AppStart()
        {
            StartFresh();
        }

        protected static void StartFresh()
        {
            DeleteDatabase();
            Start();
        }

        protected static void DeleteDatabase()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(DbPath);
        }

        protected static void Start()
        {
            DatabaseHelper.InitializeDatabase();
            Assert.True(LicenseManager.VerifyLicense(out string error), error);
        }
    }
}
