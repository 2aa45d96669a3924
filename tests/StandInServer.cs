using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelsaRen.BackupUtility.Tests
{
    /// <summary>
    /// Puts App.config's databases on a fresh stand-in server (stubs/SqlServer) for the whole run.
    /// </summary>
    public class StandInServer : IDisposable
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "BackupUtilityTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The stand-in keeps the server .\SQLEXPRESS in this folder.
        /// </summary>
        public static readonly string ServerFolder = Path.Combine(Root, "._SQLEXPRESS");

        public static readonly string BackupFolder = Path.Combine(Root, "Backups");

        public StandInServer()
        {
            Environment.SetEnvironmentVariable("SQLSERVER_STANDIN_ROOT", Root);
            Directory.CreateDirectory(ServerFolder);
            File.WriteAllText(DatabaseFile("VelsaRen"), "VelsaRen data 1");
            File.WriteAllText(DatabaseFile("VelsaRenTest"), "VelsaRenTest data 1");
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        public static string DatabaseFile(string database)
        {
            return Path.Combine(ServerFolder, database + ".mdf");
        }

        /// <summary>
        /// Polls until the condition holds, for ten seconds at most, handling the test thread's
        /// messages meanwhile as the program's UI thread does: the settings editor's folder dialog
        /// makes it a Windows Forms thread, and awaited work resumes there.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 1000 && !condition(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }
    }

    [CollectionDefinition("Stand-in server")]
    public class StandInServerCollection : ICollectionFixture<StandInServer>
    {
    }
}
