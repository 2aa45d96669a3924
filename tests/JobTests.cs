using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using VelsaRen.BackupUtility.Utilities.Enums;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.ViewModels;
using VelsaRen.BackupUtility.ViewModels.Helpers;
using VelsaRen.BackupUtility.ViewModels.Helpers.MollyGuards;
using VelsaRen.BackupUtility.ViewModels.SubViewModels;
using Xunit;
using static VelsaRen.BackupUtility.Tests.StandInServer;

namespace VelsaRen.BackupUtility.Tests
{
    /// <summary>
    /// Each job run as the window runs it: through ApplicationVm's pages, the shared top section and
    /// the commands that the buttons bind to.
    /// </summary>
    [Collection("Stand-in server")]
    public class JobTests
    {
        private const string version = "SQL2017 Express Edition (64-bit)";

        /// <summary>
        /// Static, so every ApplicationVm in every test sees the same top section.
        /// </summary>
        private static LogoTopSectionSubVm top => PageVm.TopSectionSubVm;

        [Fact]
        public void Start_ComesUpOnTheSelectionPage_AlsoWithTheServerUnreachable()
        {
            var app = new ApplicationVm();

            Assert.IsType<JobSelectionVm>(app.CurrentPageViewModel);
            Assert.Equal(new List<string> { "VelsaRen", "VelsaRenTest" }, top.AvailableDbs);
            Assert.Equal("VelsaRen", top.SelectedDb);
            Assert.Equal(version, top.SelectedDbVersion);

            // With the server folder gone the program still reaches the selection page, and the
            // version read fails to "unknown".
            serverDown(() =>
            {
                Assert.IsType<JobSelectionVm>(new ApplicationVm().CurrentPageViewModel);
                Assert.Equal("unknown", top.SelectedDbVersion);
            });

            // A new ApplicationVm must announce SelectedDbVersion on the shared top section, else
            // a bound label would keep the "unknown" left by the run above.
            bool versionShown = false;
            PropertyChangedEventHandler handler = (s, e) => versionShown |= e.PropertyName == "SelectedDbVersion";
            top.PropertyChanged += handler;
            new ApplicationVm();
            top.PropertyChanged -= handler;
            Assert.True(versionShown);
            Assert.Equal(version, top.SelectedDbVersion);
        }

        [Fact]
        public void ServerStatus_ShowsWhetherTheServerIsReachable()
        {
            var app = start();
            // One backup is made first so that a valid backup file exists and CanRestore can
            // become true.
            dismiss(app, backup(app));

            // Selecting a database again starts a new connection check; the pause lets the checks
            // from both switches finish before the flags are read.
            top.SelectedDb = "VelsaRenTest";
            top.SelectedDb = "VelsaRen";
            Thread.Sleep(500);
            Assert.True(top.ConnectionOk && !top.ConnectionFailed && !top.ConnectionTesting);
            Assert.True(app.CurrentPageViewModel.CanRestore);

            serverDown(() =>
            {
                top.SelectedDb = "VelsaRenTest";
                Assert.True(WaitFor(() => top.ConnectionFailed && !top.ConnectionOk));
                Assert.Equal("unknown", top.SelectedDbVersion);
                Assert.False(app.CurrentPageViewModel.CanRestore);
            });
            // Set back after the server folder has returned, so later tests start on VelsaRen with
            // a working connection.
            top.SelectedDb = "VelsaRen";
        }

        [Fact]
        public void SelectDb_ReadsItsVersionAndSelectsItsNewestBackup()
        {
            var app = start();
            // The backups are taken for VelsaRenTest; their names carry a 17-digit timestamp down
            // to milliseconds, so two backups in a row get two files and the newer one sorts
            // first.
            top.SelectedDb = "VelsaRenTest";
            dismiss(app, backup(app));
            dismiss(app, backup(app));
            string newest = BackupFileManager.LatestBackupFileName;
            top.SelectedDb = "VelsaRen";

            // Switching away and back must select that database's newest file, not the one shown
            // for VelsaRen.
            top.SelectedDb = "VelsaRenTest";

            Assert.Equal(newest, top.SelectedBackupFileInfo.FilePath);
            Assert.Equal("VelsaRenTest", top.SelectedBackupFileInfo.DbName);
            Assert.Equal(version, top.SelectedDbVersion);
            top.SelectedDb = "VelsaRen";
        }

        [Fact]
        public void Backup_WritesANewFileAndKeepsOnlyTheNewest()
        {
            var app = start(2);
            ((JobSelectionVm)app.CurrentPageViewModel).BackupCommand.Execute(null);
            // With a count of 2 kept, the third backup below must delete the first.
            var page = (JobExecutionVm)app.CurrentPageViewModel;
            Assert.Equal("Start backup", page.ActionDescription);

            page.OkCommand.Execute(null);

            // The progress popup is up right after Ok and gone once feedback shows.
            Assert.True(page.ShowProgressPopup);
            Assert.True(WaitFor(() => page.ShowFeedback));
            Assert.False(page.ShowProgressPopup);
            Assert.StartsWith("Backup was SUCCESSFUL!", page.FeedbackMsg);
            string file = BackupFileManager.LatestBackupFileName;
            Assert.Matches(@"VelsaRen_\d{17}\.bak$", file);
            Assert.Equal(File.ReadAllText(DatabaseFile("VelsaRen")), File.ReadAllText(file));
            dismiss(app, page);

            dismiss(app, backup(app));
            dismiss(app, backup(app));
            // Three backups with 2 kept: newest first they are third, second, first, and Skip(2)
            // deletes the first, which is the file checked next.
            Assert.Equal(2, Directory.GetFiles(BackupFolder, "VelsaRen_*.bak").Length);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void Backup_OfADatabaseMissingOnTheServer_Fails()
        {
            var app = start();
            File.Move(DatabaseFile("VelsaRen"), DatabaseFile("VelsaRen") + ".away");
            try
            {
                var page = backup(app);

                Assert.StartsWith("Backup has FAILED!", page.FeedbackMsg);
                Assert.Contains("does not exist", page.FeedbackMsg);
                Assert.True(page.JobFailed && page.ShowFeedbackOk);
                dismiss(app, page);
            }
            finally
            {
                File.Move(DatabaseFile("VelsaRen") + ".away", DatabaseFile("VelsaRen"));
            }
        }

        [Fact]
        public void Restore_PutsTheChosenBackupBackOnceTheKeywordIsTyped()
        {
            var app = start();
            // The two backups hold different texts, so the restore below can be told apart; the
            // older one is chosen.
            File.WriteAllText(DatabaseFile("VelsaRen"), "VelsaRen before");
            dismiss(app, backup(app));
            string chosen = BackupFileManager.LatestBackupFileName;
            File.WriteAllText(DatabaseFile("VelsaRen"), "VelsaRen after");
            dismiss(app, backup(app));

            var page = restore(app, chosen);

            Assert.Equal("VelsaRen before", File.ReadAllText(DatabaseFile("VelsaRen")));
            Assert.StartsWith("Restore was SUCCESSFUL!", page.FeedbackMsg);
            Assert.True(page.ShowDatabaseMigrationUtilityMsg);
            dismiss(app, page);

            // A restore with the server down must end in failure feedback, not an exception.
            serverDown(() => page = restore(app, chosen));
            Assert.StartsWith("Restore has FAILED!", page.FeedbackMsg);
            dismiss(app, page);

            // With no backup files left, the list holds only the placeholder entry with an empty
            // path, which restore(app, "") selects and which must fail.
            foreach (string file in Directory.GetFiles(BackupFolder))
            {
                File.Delete(file);
            }
            page = restore(app, "");
            Assert.StartsWith("Restore has FAILED!", page.FeedbackMsg);
            dismiss(app, page);
        }

        [Fact]
        public void LaunchDbMigrationUtility_AfterARestore_StartsIt()
        {
            var app = start();
            dismiss(app, backup(app));
            string trace = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DatabaseMigrationUtility.started");
            // Deleted first so a trace from an earlier run cannot pass the check.
            File.Delete(trace);
            var page = restore(app, BackupFileManager.LatestBackupFileName);

            page.LaunchDbMigrationUtilityCommand.Execute(null);

            Assert.True(WaitFor(() => File.Exists(trace)));
            Assert.True(WaitFor(() => app.CurrentPageViewModel is JobSelectionVm));
        }

        [Fact]
        public void Cancel_ReturnsToTheSelectionPageWithoutABackup()
        {
            var app = start();
            int backups = Directory.GetFiles(BackupFolder).Length;
            ((JobSelectionVm)app.CurrentPageViewModel).BackupCommand.Execute(null);
            var page = (JobExecutionVm)app.CurrentPageViewModel;

            page.CancelCommand.Execute(null);

            Assert.Equal(JobStatus.Cancelled, page.Job.Status);
            Assert.IsType<JobSelectionVm>(app.CurrentPageViewModel);
            // Gives a backup that was started by mistake time to write its file before the count
            // is compared.
            Thread.Sleep(300);
            Assert.Equal(backups, Directory.GetFiles(BackupFolder).Length);
        }

        [Fact]
        public void Settings_AreStoredPrunedAndSavedOnOk_AndDroppedOnCancel()
        {
            var app = start(5);
            dismiss(app, backup(app));
            dismiss(app, backup(app));
            var selection = (JobSelectionVm)app.CurrentPageViewModel;
            var editor = selection.UserSettingsEditorSubVm;

            selection.ChangeUserSettingsCommand.Execute(null);
            Assert.True(editor.ShowPopup);
            // Defaults come from App.config: the Backups folder under the program's folder and 5
            // files kept.
            editor.ResetToDefaultsCommand.Execute(null);
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backups"), editor.BackupFileLocation);
            Assert.Equal("5", editor.NumBackupFilesToKeep);
            // Cancel drops the defaults, so the editor shows the stored folder again.
            editor.CancelCommand.Execute(null);
            Assert.Equal(BackupFolder, editor.BackupFileLocation);

            selection.ChangeUserSettingsCommand.Execute(null);
            editor.NumBackupFilesToKeep = "1";
            // With 1 kept, Ok prunes the two VelsaRen backups to one: Skip(1) deletes the older.
            editor.OkCommand.Execute(null);
            Assert.False(editor.ShowPopup);
            Assert.Single(Directory.GetFiles(BackupFolder, "VelsaRen_*.bak"));
            // Read in a fresh application domain because BackupFileManager's static constructor
            // reads the settings file only once per domain.
            Assert.Equal(BackupFolder + "|1", readSettingsAfterARestart());

            // A count that is not a number is refused on Ok, and the stored count stays 1.
            editor.NumBackupFilesToKeep = "two";
            editor.OkCommand.Execute(null);
            Assert.Equal(1, BackupFileManager.GetNumBackupFilesToKeep());
        }

        [Fact]
        public void AdditiveMollyGuard_AcceptsTheSumOfItsQuestion()
        {
            var guard = new AdditiveMollyGuard();
            guard.Initialise();
            // The question holds two single digits, as "3 + 4 = ".
            Match numbers = Regex.Match(guard.Question, @"^(\d) \+ (\d) = $");

            guard.UserAnswer = "0";
            Assert.False(guard.Success);
            guard.UserAnswer = (int.Parse(numbers.Groups[1].Value) + int.Parse(numbers.Groups[2].Value)).ToString();
            Assert.True(guard.Success);
        }

        /// <summary>
        /// Starts the program with the test's backup folder, set through the settings editor.
        /// </summary>
        private static ApplicationVm start(int numBackupFilesToKeep = 5)
        {
            var app = new ApplicationVm();
            var editor = ((JobSelectionVm)app.CurrentPageViewModel).UserSettingsEditorSubVm;
            editor.BackupFileLocation = BackupFolder;
            editor.NumBackupFilesToKeep = numBackupFilesToKeep.ToString();
            // Ok also prunes to the given count and saves the settings, as the settings test
            // checks.
            editor.OkCommand.Execute(null);
            return app;
        }

        private static JobExecutionVm backup(ApplicationVm app)
        {
            ((JobSelectionVm)app.CurrentPageViewModel).BackupCommand.Execute(null);
            var page = (JobExecutionVm)app.CurrentPageViewModel;
            page.OkCommand.Execute(null);
            // The page is left showing its feedback; callers dismiss it.
            Assert.True(WaitFor(() => page.ShowFeedback));
            return page;
        }

        /// <summary>
        /// Chooses the backup file on the execution page and passes the keyword guard, a wrong answer
        /// first.
        /// </summary>
        private static JobExecutionVm restore(ApplicationVm app, string backupFile)
        {
            ((JobSelectionVm)app.CurrentPageViewModel).RestoreCommand.Execute(null);
            var page = (JobExecutionVm)app.CurrentPageViewModel;
            Assert.True(page.AllowBackupFileSelection);
            // Single throws unless exactly one listed entry has that path; an empty path picks the
            // placeholder entry.
            top.SelectedBackupFileInfo = top.BackupFileInfos.Single(x => x.FilePath == backupFile);

            page.OkCommand.Execute(null);
            Assert.True(page.ShowMollyGuard);
            string keyword = ConfigurationManager.AppSettings["mollyGuardKeyword"];
            Assert.Contains("'" + keyword + "'", page.MollyGuard.Question);
            // The guard needs the exact keyword: one extra character must fail.
            page.MollyGuard.UserAnswer = keyword + "?";
            Assert.False(page.MollyGuard.Success);
            page.MollyGuard.UserAnswer = keyword;
            Assert.True(page.MollyGuard.Success);

            page.OkMollyGuardCommand.Execute(null);
            Assert.True(WaitFor(() => page.ShowFeedback));
            return page;
        }

        private static void dismiss(ApplicationVm app, JobExecutionVm page)
        {
            page.OkFeedbackCommand.Execute(null);
            // The selection page returns only after the feedback is confirmed, and not at once, so
            // this waits.
            Assert.True(WaitFor(() => app.CurrentPageViewModel is JobSelectionVm));
        }

        private static void serverDown(Action action)
        {
            // Renaming the folder makes connections to the server fail, as the tests inside
            // expect; finally moves it back even when an assert throws.
            Directory.Move(ServerFolder, ServerFolder + ".down");
            try
            {
                action();
            }
            finally
            {
                Directory.Move(ServerFolder + ".down", ServerFolder);
            }
        }

        /// <summary>
        /// The stored settings as a new start of the program reads them, in an application domain of
        /// its own.
        /// </summary>
        private static string readSettingsAfterARestart()
        {
            // The same setup information keeps App.config and the base folder, so the new domain
            // starts as the program would.
            AppDomain domain = AppDomain.CreateDomain("restart", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback runs inside the new domain, where BackupFileManager starts again
                // from the settings file.
                domain.DoCallBack(readSettings);
                // The string crosses the domain boundary by value; the domain is unloaded in
                // finally so it never outlives the test.
                return (string)domain.GetData("settings");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void readSettings()
        {
            // Runs in the new domain and leaves the two settings as "folder|number" for the caller
            // to compare.
            AppDomain.CurrentDomain.SetData("settings", BackupFileManager.GetBackupFolder() + "|" + BackupFileManager.GetNumBackupFilesToKeep());
        }
    }
}
