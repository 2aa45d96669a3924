/*
 * Polls server status on a timer, running a ServerStatusMonitorJob on each tick and reporting the
 * resulting ServerStatus through the supplied callback. The busy flag skips ticks while a check is
 * still running. Each job's completion sets the next polling interval: longer after a connection
 * failure. Reset forces a quick recheck by setting a tiny interval that the next tick recognises
 * and restores.
 */
using System;
using System.Timers;
using VelsaRen.BackupUtility.Models;
using VelsaRen.BackupUtility.Utilities.Enums;

namespace VelsaRen.BackupUtility.ViewModels.Helpers
{
    public class ServerStatusMonitor 
    {
        /// <summary>
        /// 60 seconds between checks after a connection failure.
        /// </summary>
        private const int longIntervalInMillis = 60 * 1000;
        /// <summary>
        /// 30 seconds between checks after success or any other outcome.
        /// </summary>
        private const int shortIntervalInMillis = 30 * 1000;
        /// <summary>
        /// Used only as a marker interval for the first tick after Reset, which fires after about
        /// 50 ms.
        /// </summary>
        private const int resetIntervalInMillis = 50;

        private bool busy = false;

        private ServerStatus serverStatus = ServerStatus.Active;

        private readonly Timer updateTimer = new Timer();
        private IJob currentServerMonitorJob;
        private readonly Action<ServerStatus> updateServerStateAction;

        public ServerStatusMonitor(Action<ServerStatus> updateServerStateAction)
        {
            this.updateServerStateAction = updateServerStateAction;

            // The first check runs about one second after construction; this 1000 ms interval
            // stays until a job completes.
            this.updateTimer.Interval = 1000;
            this.updateTimer.Elapsed += this.updateTimerElapsed;
            this.updateTimer.Start();
        }

        /// <summary>
        /// Clears busy so the next tick can start a check even if one is still running, and reports
        /// Active at once.
        /// </summary>
        public void Reset()
        {
            this.busy = false;
            this.serverStatus = ServerStatus.Active;
            this.updateServerStateAction(this.serverStatus);
            this.updateTimer.Interval = resetIntervalInMillis;
        }

        private void updateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // This is the first iteration following reset
            if (this.updateTimer.Interval < resetIntervalInMillis + 1)
            {
                // Restores 30 s so the 50 ms interval is not repeated; 50 is below the 51
                // threshold, while 1000 is not.
                this.updateTimer.Interval = shortIntervalInMillis;
            }

            if (this.busy)
            {
                return;
            }

            this.busy = true;

            // A previous Syncing result is reported as Active while the new check runs.
            if (this.serverStatus == ServerStatus.Syncing)
            {
                this.updateServerStateAction(ServerStatus.Active);
            }

            // Each check reports its own job, since Reset can start one while another still runs.
            IJob job = new ServerStatusMonitorJob();
            this.currentServerMonitorJob = job;
            // No status callback is passed; the status is read only from the job when it finishes.
            job.Initialise(null, () => this.onJobDone(job));
            job.Execute();
        }

        /// <summary>
        /// Any status other than ConnectionFailure or ConnectionSuccess is reported as Syncing.
        /// </summary>
        private void onJobDone(IJob job)
        {
            switch (job.Status)
            {
                case JobStatus.ConnectionFailure:
                    // The failure branch waits 60 s before the next check.
                    updateTimer.Interval = longIntervalInMillis;
                    this.serverStatus = ServerStatus.ConnectionFailed;
                    break;
                case JobStatus.ConnectionSuccess:
                    updateTimer.Interval = shortIntervalInMillis;
                    this.serverStatus = ServerStatus.Active;
                    break;
                default:
                    updateTimer.Interval = shortIntervalInMillis;
                    this.serverStatus = ServerStatus.Syncing;
                    break;
            }

            // The job is cleared and the status reported before busy is released, so the next tick
            // cannot start a check until then.
            this.currentServerMonitorJob = null;
            this.updateServerStateAction(this.serverStatus);
            this.busy = false;
        }
    }
}
