/*
 * Sends the RDS settings chosen on the command line to the device over a single connection.
 * SendToDevice connects first, then sends each setting that was given, in the fixed order text,
 * PS1, PS2, PTY, TA, TP, and skips any left null. An exception from the device escapes to the
 * caller, but the using block disposes the device first.
 */
namespace IXSALIA.Journal.SUP3ConsoleApplication
{
    using System;

    using IXSALIA.Journal.SUP3Communication;
    using IXSALIA.Journal.SUP3Communication.Protocol;
    using IXSALIA.Journal.SUP3Communication.Protocol.rds;

    public class DeviceCommunicator
    {
        // Private _fields
        private readonly ISUP3 device = new SUP3();

        public void SendToDevice(Options options)
        {
            using (this.device)
            {
                Console.WriteLine("Connecting with device...");
                this.device.Connect();
                Console.WriteLine("Connection established.");
                if (options.RdsText != null)
                {
                    Console.WriteLine("Setting RDS Text to {0}", options.RdsText);
                    this.device.SetRdsText(options.RdsText);
                    Console.WriteLine("RDS Text set.");
                }

                if (options.Ps1 != null)
                {
                    Console.WriteLine("Setting RDS PS1 to {0}", options.Ps1);
                    this.device.SetRdsPs1(options.Ps1);
                    Console.WriteLine("RDS PS1 set.");
                }

                if (options.Ps2 != null)
                {
                    Console.WriteLine("Setting RDS PS2 to {0}", options.Ps2);
                    this.device.SetRdsPs2(options.Ps2);
                    Console.WriteLine("RDS PS2 set.");
                }

                if (options.Pty.HasValue)
                {
                    Console.WriteLine("Setting RDS PTY to {0}", options.Pty);
                    // The int is cast straight to RdsPtyValue, so --pty 10 becomes
                    // (RdsPtyValue)10. A C# enum cast does not check the number against the
                    // defined values.
                    this.device.SetRdsPty((RdsPtyValue)options.Pty.Value);
                    Console.WriteLine("RDS PTY set.");
                }

                if (options.Ta.HasValue)
                {
                    Console.WriteLine("Setting RDS TA to {0}", options.Ta);
                    // Inside the HasValue check, GetValueOrDefault yields the flag that was given:
                    // true maps to On and false to Off.
                    this.device.SetTa(options.Ta.GetValueOrDefault() ? ValueOnOff.On : ValueOnOff.Off);
                    Console.WriteLine("RDS TA set.");
                }

                if (options.Tp.HasValue)
                {
                    Console.WriteLine("Setting RDS TP to {0}", options.Tp);
                    this.device.SetTp(options.Tp.GetValueOrDefault() ? ValueOnOff.On : ValueOnOff.Off);
                    Console.WriteLine("RDS TP set.");
                }

                // Printed before the using block disposes the device.
                Console.WriteLine("Disconnect.");
            }
        }
    }
}
