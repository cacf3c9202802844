/*
 * Wraps a FirmwareUpdater in a BackgroundWorker so that a caller gets one progress stream and one
 * completion for the whole update. The constructor forwards the updater's progress events through
 * ReportProgress and routes its completion to a handler that stores any error. The updater runs on
 * its own background worker. DoWork starts it, then polls a flag every 10 ms until the completion
 * handler sets that flag.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using IXSALIA.Journal.SUP3Communication;

namespace IXSALIA.Journal.SUP3_Bediensoftware
{
    // updates the firmware
    public class FirmwareUpdateWorker : BackgroundWorker
    {
        private readonly ISUP3 sup;
        private readonly FileInfo firmwareUpdateFile;
        private readonly FirmwareUpdater firmwareUpdater;
        private bool isFirmwareUpdateFinished;
        public FirmwareUpdateWorker(ISUP3 sup, string firmwareUpdateFile)
        {
            // Null or empty paths are rejected before any object is built. Whether the file exists
            // is not checked here.
            if (string.IsNullOrEmpty(firmwareUpdateFile))
                throw new ArgumentException("Bitte geben Sie eine Datei für das Firmware-Update an.");
            this.sup = sup;
            this.firmwareUpdateFile = new FileInfo(firmwareUpdateFile);
            this.firmwareUpdater = new FirmwareUpdater(this.sup, this.firmwareUpdateFile);
            this.WorkerReportsProgress = true;
            this.DoWork += this.FirmwareUpdateWorker_DoWork;
            this.firmwareUpdater.ProgressChanged += this.FirmwareUpdater_ProgressChanged;
            this.firmwareUpdater.FirmwareUpdateCompleted += this.FirmwareUpdater_FirmwareUpdateCompleted;
        }
        
        public Exception ExceptionDuringExecution { get; private set; }
        /// <summary>
        /// This is also true before the update has finished, because it only checks that no error
        /// has been recorded.
        /// </summary>
        public bool WasSuccessful { get { return ExceptionDuringExecution == null; } }

        private void FirmwareUpdateWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.firmwareUpdater.Start();
            
            while(!isFirmwareUpdateFinished)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        private void FirmwareUpdater_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.ReportProgress(e.ProgressPercentage, e.UserState);
        }
        private void FirmwareUpdater_FirmwareUpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ExceptionDuringExecution = e.Error;
            // The error is stored before the flag is set, so DoWork only returns once
            // ExceptionDuringExecution holds its final value.
            this.isFirmwareUpdateFinished = true;
        }
    }
}
