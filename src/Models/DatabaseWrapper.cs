/*
 * Runs full backups, restores, a server version query and a database accessibility check against
 * the SQL Server database named by ConnectionStringManager's current connection strings. Backup
 * and the accessibility check go through SMO using only the data source and catalog, while the
 * version query and restore use ADO.NET with the Windows-auth string. Outcomes are reported by
 * setting Ok and Message and then invoking the doneAction given to the constructor, which the
 * caller reads from. A restore is a fixed sequence of steps on the one connection held in
 * sqlConnection: open, single-user, restore, multi-user, fix logins. The last step disposes that
 * connection and signals completion.
 */
using System;
using System.Threading.Tasks;
using System.Data.SqlClient;
using System.Text;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;
using VelsaRen.BackupUtility.Utilities.Managers;
using VelsaRen.BackupUtility.Utilities.Helpers;

namespace VelsaRen.BackupUtility.Models
{
    public class DatabaseWrapper
    {
        /// <summary>
        /// Static, so it is shared by every instance: OnRestore sets it for the length of its
        /// steps, and ConnectToServer on any instance then reports Ok without contacting the
        /// server.
        /// </summary>
        private static bool restoreRunning;

        #region Instance level variables

        /// <summary>
        /// Invoked once a backup, restore or server check ends, after Ok and Message hold their
        /// final values for that run; GetDbVersionInfo never calls it.
        /// </summary>
        private readonly Action doneAction;

        /// <summary>
        /// Starts true and, except in ConnectToServer, is only ever set to false, so one failure
        /// stays visible for later runs on the same instance; doBackup and restore skip their work
        /// while it is false.
        /// </summary>
        public bool Ok { get; private set; }

        /// <summary>
        /// A failed backup replaces this text, but failing restore steps append to it, so one
        /// restore can report several steps: a failed open is followed by a failed single-user
        /// switch on the closed connection.
        /// </summary>
        public string Message { get; private set; }

        #endregion

        #region DbQueries

        /// <summary>
        /// Reassigned by GetDbVersionInfo and OnRestore; during a restore, each step runs on its
        /// own pool thread, one after another, and all of them use this same open connection.
        /// </summary>
        private SqlConnection sqlConnection;
        /// <summary>
        /// {0} receives the catalog name with ] doubled so it stays inside the brackets; ROLLBACK
        /// IMMEDIATE rolls back other sessions' open transactions instead of waiting for them.
        /// </summary>
        private readonly string setSingleUserQuery = @"USE master; ALTER DATABASE [{0}] SET SINGLE_USER WITH ROLLBACK IMMEDIATE";
        private readonly string setMultiUserQuery = @"USE master; ALTER DATABASE [{0}] SET MULTI_USER";

        /// <summary>
        /// Runs in the restored database, whose users it fixes; the database name is passed as the
        /// user name.
        /// </summary>
        private readonly string changeUsersLoginQuery = @"USE [{0}]; EXEC sp_change_users_login 'AUTO_FIX', @userName";
        private readonly string restoreQuery = @"USE master; RESTORE DATABASE [{0}] FROM DISK = @filePath WITH FILE = 1, NOUNLOAD, REPLACE, STATS = 5";

        /// <summary>
        /// Maps the productversion prefix to a release label, testing 10.0 before 10.5 so the two
        /// 2008 releases stay apart; a productversion of 13.0.x gives 'SQL2016', and anything above
        /// 14 gives 'unknown'.
        /// </summary>
        private readonly string dbVersionInfoQuery = @"select
	case
		when convert(varchar(128), serverproperty('productversion')) like '8%' then 'SQL2000'
		when convert(varchar(128), serverproperty('productversion')) like '9%' then 'SQL2005'
		when convert(varchar(128), serverproperty('productversion')) like '10.0%' then 'SQL2008'
		when convert(varchar(128), serverproperty('productversion')) like '10.5%' then 'SQL2008 R2'
		when convert(varchar(128), serverproperty('productversion')) like '11%' then 'SQL2012'
		when convert(varchar(128), serverproperty('productversion')) like '12%' then 'SQL2014'
		when convert(varchar(128), serverproperty('productversion')) like '13%' then 'SQL2016'
		when convert(varchar(128), serverproperty('productversion')) like '14%' then 'SQL2017'
		else 'unknown'
	end as MajorVersion";

        private readonly string dbEditionQuery = @"select serverproperty('Edition')";

        #endregion

        #region Constructor/Destructor

        public DatabaseWrapper(Action doneAction)
        {
            this.doneAction = doneAction;
            // Ok starts true so the first backup or restore step is not skipped.
            Ok = true;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns "" without connecting when no Windows-auth string is set; otherwise it runs both
        /// scalar queries on one connection and joins them with a space, e.g. "SQL2017 Developer
        /// Edition (64-bit)". Exceptions reach the caller, since Ok, Message and doneAction are
        /// untouched here.
        /// </summary>
        public string GetDbVersionInfo()
        {
            if (string.IsNullOrWhiteSpace(ConnectionStringManager.Instance.CurrentWindowsAuthConnectionString))
            {
                return "";
            }
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionStringManager.Instance.CurrentWindowsAuthConnectionString);

            using (sqlConnection = new SqlConnection(builder.ConnectionString))
            {
                sqlConnection.Open();

                string version = string.Empty;
                using (SqlCommand command = new SqlCommand(dbVersionInfoQuery, sqlConnection))
                {
                    command.CommandTimeout = 500;
                    version = command.ExecuteScalar().ToString();
                }

                string edition = string.Empty;
                using (SqlCommand command = new SqlCommand(dbEditionQuery, sqlConnection))
                {
                    command.CommandTimeout = 500;
                    edition = command.ExecuteScalar().ToString();
                }

                return version + " " + edition;
            }
        }

        /// <summary>
        /// Being async void, this returns to the caller at the await; the backup's outcome arrives
        /// only through doneAction, and a caller's try/catch sees only exceptions raised before the
        /// await.
        /// </summary>
        public async void OnBackup()
        {
            await Task.Run(() =>
            {
                doBackup();
            });
        }

        // Will be executed by Task.Run
        private void doBackup()
        {
            // After an earlier failure on this instance, this returns before the try block, so
            // neither the backup nor doneAction runs.
            if (!Ok)
            {
                return;
            }
            try
            {
                // Only DataSource and InitialCatalog are taken from this string; the SMO
                // connection is built from the server name alone.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionStringManager.Instance.CurrentConnectionString);

                // Create a connection object for the SMO server
                ServerConnection svrconnSmo = new ServerConnection(builder.DataSource);

                Server sqlServer = new Server(svrconnSmo);

                // A full, non-incremental database backup that also truncates the log; the set
                // name and description are built from the catalog name.
                Backup bkpDatabaseSmo = new Backup
                {
                    Action = BackupActionType.Database,
                    BackupSetDescription = "Full backup of " + builder.InitialCatalog,
                    BackupSetName = builder.InitialCatalog + " Backup",
                    Database = builder.InitialCatalog,
                    Incremental = false,
                    ExpirationDate = DateTime.MaxValue,
                    LogTruncation = BackupTruncateLogType.Truncate
                };

                // BackupFileManager supplies the target file path; SqlBackup blocks this pool
                // thread until the server finishes writing it.
                BackupDeviceItem bkpDeviceItemSmo = new BackupDeviceItem(BackupFileManager.GetNewBackupFileName(), DeviceType.File);
                bkpDatabaseSmo.Devices.Add(bkpDeviceItemSmo);
                bkpDatabaseSmo.SqlBackup(sqlServer);

                System.Threading.Thread.Sleep(250);
            }
            catch (Exception e)
            {
                Ok = false;
                string theDb = ConnectionStringManager.Instance.CurrentDb;
                string msgString = getExceptionMsg(e);

                // Replaces any earlier Message, joining the database name with the chained
                // exception messages from getExceptionMsg.
                Message = "Could not create a backup of the " + theDb + " database." + Environment.NewLine +
                    Environment.NewLine +
                    "Exception message:  " + msgString;
            }
            finally
            {
                // Runs after success and failure alike, so the owning job always hears back once
                // the try block is entered.
                doneAction();
            }
        }

        public async void OnRestore(BackupFileInfo backupFileInfo)
        {
            // An invalid file fails the job; doneAction runs on a pool thread, as after the other
            // steps.
            if (!backupFileInfo.IsValid)
            {
                Ok = false;
                Message = "Could not restore the " + ConnectionStringManager.Instance.CurrentDb + " database." +
                    "  No valid backup file was chosen.";
                await Task.Run(doneAction);
                return;
            }

            // Cleared only after the final step, so status checks on every instance stay off the
            // server while the database is in single-user mode.
            restoreRunning = true;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionStringManager.Instance.CurrentWindowsAuthConnectionString);

            using (sqlConnection = new SqlConnection(builder.ConnectionString))
            {
                // Opened before single-user mode is set so this connection is the one user left. A
                // failed open is reported like a failed step, so the job still ends.
                runRestoreTask(b => sqlConnection.Open(), "OpenConnection");

                await Task.Run(() =>
                {
                    // Each step is awaited before the next starts; runRestoreTask catches every
                    // step's exception, so the sequence never stops early and only restore checks
                    // Ok. Example: if the single-user switch fails, restore is skipped, but the
                    // multi-user and login steps still run.
                    runRestoreTask(setSingleUserMode, "SetSingleUserMode");
                });

                await Task.Run(() =>
                {
                    runRestoreTask(restore, "Restore", backupFileInfo);
                });

                await Task.Run(() =>
                {
                    // Runs whether restore succeeded, failed or was skipped, so the database is
                    // switched back to multi-user.
                    runRestoreTask(setMultiUserMode, "SetMultiUserMode");
                });

                await Task.Run(() =>
                {
                    // The final flag makes runRestoreTask dispose the shared connection and call
                    // doneAction; this step needs no file info.
                    runRestoreTask(fixUserLogins, "FixLogins", null, true);
                });

                restoreRunning = false;
            }
        }

        /// <summary>
        /// Wraps one restore step: any exception sets Ok false and appends a message naming
        /// taskName. With isFinalTask, the finally block disposes and clears sqlConnection and
        /// calls doneAction even when that step itself threw.
        /// </summary>
        private void runRestoreTask(Action<BackupFileInfo> taskAction, string taskName, BackupFileInfo backupFileInfo = null, bool isFinalTask = false)
        {
            try
            {
                taskAction(backupFileInfo);
            }
            catch (Exception e)
            {
                Ok = false;
                string theDb = ConnectionStringManager.Instance.CurrentDb;
                string msgString = getExceptionMsg(e);

                Message += "Could not restore the " + theDb + " database." +
                    "  Failed on task '" + taskName + "'." + Environment.NewLine +
                    Environment.NewLine +
                    "Exception message:  " + msgString;
            }
            finally
            {
                if (isFinalTask)
                {
                    sqlConnection.Dispose();
                    sqlConnection = null;
                    doneAction();
                }
            }
        }

        #endregion

        #region Other private methods

        /// <summary>
        /// The unused parameter lets this method and setMultiUserMode fit runRestoreTask's
        /// Action&lt;BackupFileInfo&gt;.
        /// </summary>
        private void setSingleUserMode(BackupFileInfo backupFileInfo)
        {
            setUserMode(setSingleUserQuery);
        }

        private void setMultiUserMode(BackupFileInfo backupFileInfo)
        {
            setUserMode(setMultiUserQuery);
        }

        private void setUserMode(string queryTemplate)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionStringManager.Instance.CurrentWindowsAuthConnectionString);

            // The ] characters in the catalog name are doubled to keep it a single bracketed
            // identifier; the command runs on the connection opened in OnRestore.
            using (SqlCommand command = new SqlCommand(string.Format(queryTemplate, builder.InitialCatalog.Replace("]", "]]")), sqlConnection))
            {
                command.CommandTimeout = 500;
                command.ExecuteNonQuery();
            }
        }

        private void restore(BackupFileInfo backupFileInfo)
        {
            // Skips when an earlier step such as opening the connection or the single-user switch
            // has failed.
            if (!Ok)
            {
                return;
            }

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionStringManager.Instance.CurrentWindowsAuthConnectionString);

            using (SqlCommand command = new SqlCommand(string.Format(restoreQuery, builder.InitialCatalog.Replace("]", "]]")), sqlConnection))
            {
                // A null path is sent as DBNull; CommandTimeout 0 removes the time limit, since a
                // restore can outlast the 500-second limit used elsewhere.
                command.Parameters.AddWithValue("@filePath", (object)backupFileInfo.FilePath ?? DBNull.Value);
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
            }
        }

        private void fixUserLogins(BackupFileInfo backupFileInfo)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionStringManager.Instance.CurrentWindowsAuthConnectionString);

            // USE switches the shared connection into the restored database; AUTO_FIX links a
            // database user to the login of the same name.
            using (SqlCommand command = new SqlCommand(string.Format(changeUsersLoginQuery, builder.InitialCatalog.Replace("]", "]]")), sqlConnection))
            {
                command.Parameters.AddWithValue("@userName", builder.InitialCatalog);
                command.CommandTimeout = 500;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Recurses down InnerException, putting a blank line after each level: an outer "A" over
        /// an inner "B" gives "A", blank, "B", blank. A null exception gives "".
        /// </summary>
        private static string getExceptionMsg(Exception e)
        {
            if (e == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(e.Message);

            if (e.InnerException != null)
            {
                sb.AppendLine();
                sb.AppendLine(getExceptionMsg(e.InnerException));
            }

            return sb.ToString();
        }

        #endregion

        #region Public ServerStatus methods

        /// <summary>
        /// Synchronous, and it calls doneAction on every path, so the job's completion handler runs
        /// before this returns.
        /// </summary>
        internal void ConnectToServer()
        {
            if (restoreRunning)
            {
                // Can't monitor server status while restoring.  That would fail horribly and
                // cause a bigger exception.
                Ok = true;
            }
            else
            {
                try
                {
                    // Only the server name and catalog are used; any exception, including one from
                    // the database lookup, leaves Ok false.
                    SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionStringManager.Instance.CurrentConnectionString);

                    // Create a connection object for the SMO server
                    ServerConnection svrconnSmo = new ServerConnection(builder.DataSource);

                    Server sqlServer = new Server(svrconnSmo);
                    Database theDatabase = sqlServer.Databases[builder.InitialCatalog];

                    Ok = theDatabase.IsAccessible;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Ok = false;
                }
            }
            doneAction();
        }
        #endregion
    }
}
