using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Text;
using IXSALIA.Journal.SUP3Communication;

namespace IXSALIA.Journal.SUP3_Bediensoftware
{
    /// <summary>
    /// This class represents a process that updates the firmware.
    /// It is done using a background process.
    /// </summary>
    public class FirmwareUpdater
    {
        private readonly ISUP3 sup;
        public readonly FileInfo FirmwareFile;
        private const byte Ack = 0x11;
        private const byte ErrorCrc = 0x22;
        private const byte ErrorEnd = 0x33;
        public const int WaitForStartingBootloaderInMs = 5000; // waits 5 seconds
        public const int WaitBetweenFrames = 100; // waits 0,1 seconds
        private const int ReadTimeoutForFirmwareUpdate = 2500;
        private const int WriteTimeoutForFirmwareUpdate = 250;
        private const int maxMessageSizePerFrame = 64;

        private BackgroundWorker updater;
        /// <summary>
        /// Handlers are attached directly to the inner BackgroundWorker, so they are raised as that
        /// worker raises them.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add { this.updater.ProgressChanged += value; }
            remove { this.updater.ProgressChanged -= value; }
        }
        public event RunWorkerCompletedEventHandler FirmwareUpdateCompleted
        {
            add { this.updater.RunWorkerCompleted += value; }
            remove { this.updater.RunWorkerCompleted -= value; }
        }

        public FirmwareUpdater(ISUP3 sup, FileInfo firmwareFile)
        {
            this.sup = sup;
            this.FirmwareFile = firmwareFile;
            this.updater = new BackgroundWorker
            {
                WorkerReportsProgress = true,
            };
            this.updater.DoWork += Updater_DoWork;
        }
        /// <summary>
        /// starts the background process that updates the firmware
        /// </summary>
        public void Start()
        {
            this.updater.RunWorkerAsync();
        }


        /// <summary>
        /// This is the method that updates the firmware. It runs as a backgroundworker.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Updater_DoWork(object sender, DoWorkEventArgs e)
        {
            UpdateFirmware();
        }
        /// <summary>
        /// Updates the firmware of the device using the firmware file
        /// </summary>
        private void UpdateFirmware()
        {
            //try starting bootlaoder
            if (!sup.InBootLoaderStatus())
            {
                try
                {
                    sup.StartBootloader();
                }
                catch (Exception e)
                {
                    // Exceptions thrown here end up in RunWorkerCompletedEventArgs.Error of the
                    // worker, not on the caller's thread.
                    throw new IOException("the bootloader could not get started", e);
                }
            }
            // wait until bootloader has really begun to start
            System.Threading.Thread.Sleep(WaitForStartingBootloaderInMs);

            // read firmware and work with it
            byte[] firmware = ReadFirmwareFile();
            // first assumption number of data bytes
            int firmwareFrameLength;
            int numberErrorCrc = 0; // catch crc errors
            int numberWrittenBytes = 0;
            for (int firmwareReadPosition = 0; firmwareReadPosition < firmware.Length; )
            {
                byte mostSignificantByte = firmware[firmwareReadPosition];
                // Reading firmwareReadPosition + 1 needs at least two bytes left; a file that ends
                // mid-header throws IndexOutOfRangeException.
                byte leastSignificantByte = firmware[firmwareReadPosition + 1];
                // Within the last 2068 bytes of the image, each chunk waits an extra 1250 ms
                // before it is sent.
                if (firmware.Length - firmwareReadPosition < 2068)
                {
                    // Each chunk starts with a two byte length, high byte first, and the +2 counts
                    // those header bytes, e.g. 0x01 0x00 gives 256 + 2 = 258 bytes sent for this
                    // chunk.
                    firmwareFrameLength = (mostSignificantByte << 8 | leastSignificantByte) + 2;
                    System.Threading.Thread.Sleep(1250);
                }
                firmwareFrameLength = (mostSignificantByte << 8 | leastSignificantByte) + 2;

                // send pack from firmware file and check response
                int chunkSentDataBytes = 0;
                byte[] firmwareChunkWithoutMessageSize;
                while (chunkSentDataBytes < firmwareFrameLength)
                {
                    // frame length calculation
                    int amountOfBytesPerFrame;
                    // Frames are at most maxMessageSizePerFrame bytes; the last one carries the
                    // remainder, e.g. a 130 byte chunk goes out as 64, 64 and 2.
                    if ((firmwareFrameLength - chunkSentDataBytes) / maxMessageSizePerFrame > 0)
                        amountOfBytesPerFrame = maxMessageSizePerFrame;
                    else
                        amountOfBytesPerFrame = (firmwareFrameLength - chunkSentDataBytes) % maxMessageSizePerFrame;

                    firmwareChunkWithoutMessageSize = new byte[amountOfBytesPerFrame];
                    for (int firmwareFrameReadPosition = 0; 
                        firmwareFrameReadPosition < amountOfBytesPerFrame;
                        firmwareFrameReadPosition++)
                    {
                        byte currentByte = firmware[firmwareReadPosition + chunkSentDataBytes + firmwareFrameReadPosition];
                        firmwareChunkWithoutMessageSize[firmwareFrameReadPosition] = currentByte;
                    }
                    // send one frame for firmware (max = maxMessageSizePerFrame)
                    sup.WriteUpdateFrame(firmwareChunkWithoutMessageSize);

                    // A percentage, e.g. 500 of 1000 bytes sent gives 50.
                    int currentProgress = ((chunkSentDataBytes + firmwareReadPosition)* 100 / firmware.Length);
                    Console.WriteLine("send update frame: " + GetHexString(firmwareChunkWithoutMessageSize));
                    this.updater.ReportProgress(currentProgress);

                    // The reply after each frame is read and dropped; only the reply after the
                    // whole chunk is checked.
                    sup.Read();
                    chunkSentDataBytes += amountOfBytesPerFrame;
                }
                System.Threading.Thread.Sleep(300);
                // read answer from frame
                // Ack = acknowledgement
                byte[] answer = sup.Read();
                if (answer.Length != 0)
                {
                    byte command = answer[0];
                    if (Ack == command)
                    {
                        numberWrittenBytes += firmwareFrameLength;
                        numberErrorCrc = 0;
                    }
                    else
                    {
                        // A non-Ack reply resends the same chunk by undoing the advance below; the
                        // fourth failure in a row aborts, and any Ack resets the count.
                        if (++numberErrorCrc >= 4)
                            throw new IOException("firmware update was not successful because of crc error");
                        else
                           firmwareReadPosition -= firmwareFrameLength;
                    }
                }
                else
                {
                    // An empty reply counts as a timeout and ends the update at once, with no
                    // retry.
                    throw new IOException("firmware update was not successful because of timeout");
                }
                firmwareReadPosition += firmwareFrameLength;
            } // back on loop or leave it
            System.Threading.Thread.Sleep(WaitForStartingBootloaderInMs); // waits 5 seconds
            // Reports 100 percent only after all chunks were acknowledged and the final 5 s wait.
            this.updater.ReportProgress(100);

        }

        /// <summary>
        /// read in firmware file as byte array
        /// </summary>
        /// <returns>firmware as byte array</returns>
        private byte[] ReadFirmwareFile()
        {
            //read text file
            byte[] byteInput = null;

            if (!File.Exists(this.FirmwareFile.FullName))
                throw new FileNotFoundException(this.FirmwareFile.FullName);

            string text;
            // The file holds hex text, two characters per byte; an odd trailing character is
            // ignored, and any non-hex pair makes byte.Parse throw.
            using(StreamReader streamReader = new StreamReader(this.FirmwareFile.FullName))
            {
                text = streamReader.ReadToEnd();
            }

            // parse string input into command
            byteInput = new byte[text.Length / 2];
            for (int i = 0; i < text.Length / 2; i++)
            {
                byteInput[i] = byte.Parse(text.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            return byteInput;
        }

        /// <summary>
        /// translate byte array in string command
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns>bytes as string</returns>
        private static string GetHexString(byte[] bytes)
        {
            var hexString = new StringBuilder();
            foreach (var aByte in bytes)
            {
                hexString.Append(string.Format("{0:X2}", aByte));
            }
            return hexString.ToString();
        }
    }
}
