/*
 * Gives typed get and set calls for a device reached over a HID connection. Each call loads the
 * shared command object with one request, writes it through the communication layer, reads one
 * reply and wraps it in a DeviceAnswer. Getters turn the reply's parameter bytes into numbers,
 * strings or enum values and let exceptions from the exchange propagate. Setters catch IOException
 * and return a WrongError answer instead. The get and set methods hold a static lock, so a write
 * and its matching read cannot interleave with another such call; connection changes are re-raised
 * with this object as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXSALIA.Library.USB.HID.ConnectionState;
using IXSALIA.Journal.SUP3Communication.Protocol;
using System.Threading;
using IXSALIA.Journal.SUP3Communication.Protocol.rds;
using IXSALIA.Journal.SUP3Communication.Protocol.preEmphasis;

namespace IXSALIA.Journal.SUP3Communication
{
    /// <summary>
    /// Each instance creates its own Communication and DeviceCommand objects at construction, so
    /// two SUP3 instances do not share a connection, yet they still share the static lock below.
    /// </summary>
    public class SUP3 : ISUP3, IDisposable
    {
        #region fields
        /// <summary>
        /// Static, so it is shared by every SUP3 instance in the process. A request/reply exchange
        /// on one instance blocks all locked calls on every other instance until it finishes.
        /// Monitor locks are reentrant, which lets SetStation2 call WriteAndReadCommand while
        /// already holding it.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// Holds the last answer stored by whichever getter or setter assigned it; several methods
        /// overwrite it, so it is not tied to any one request.
        /// </summary>
        private DeviceAnswer deviceAnswer;
        private ICommunication communication = new Communication();
        /// <summary>
        /// A single command object is refilled by each method (for example command.GetFrequency())
        /// just before it is written, so filling and writing must happen inside the same lock.
        /// </summary>
        private IDeviceCommand command = new DeviceCommand();
        private List<DeviceAnswer> answers = new List<DeviceAnswer>();
        #endregion

        #region Construct
        public SUP3()
        {
            // Forwards the communication layer's state changes through this object's own event, so
            // subscribers see the SUP3 instance as sender rather than the inner Communication.
            communication.ConnectionStateChanged += new HidDeviceConnectionStateEventHandler(hidDevice_ConnectionStateChanged);
        }
        #endregion
        public event HidDeviceConnectionStateEventHandler ConnectionStateChanged;

        private void hidDevice_ConnectionStateChanged(object sender, HidDeviceConnectionStateEventArgs e)
        {
            // Without subscribers the event is null, and invoking it would throw, so the forward
            // is skipped.
            if (ConnectionStateChanged == null) return;
            ConnectionStateChanged(this, e);
        }

        #region public interface
        #region Communication Specific
        public void InitHidCommunication()
        {
            communication.InitCommunication();
        }

        public void Connect()
        {
            communication.Connect();
        }

        /// <summary>
        /// Not locked, so a call here can consume a reply meant for a locked get or set running on
        /// another thread.
        /// </summary>
        public byte[] Read()
        {
            return communication.Read();
        }

        public bool IsConnected()
        {

            return communication.IsConnected();
        }

        public void Disconnect()
        {
            communication.Disconnect();
        }
        #endregion

        #region USBBootLoader+ Mode
        /// <summary>
        /// Passes the frame straight to the communication layer without the lock and without
        /// reading a reply.
        /// </summary>
        public void WriteUpdateFrame(byte[] frame)
        {
            communication.WriteUpdateFrame(frame);
        }

        public string GetFirmwareVersion()
        {
            lock (locker)
            {
                command.GetFirmwareVersion();
                communication.Write(command);
                byte[] arr = new DeviceAnswer(communication.Read()).Parameter;

                // Major and minor are each two bytes, high byte first; for example arr[0]=0 and
                // arr[1]=3 give major 3. The reply's Parameter must hold at least eight bytes, or
                // the indexing below throws.
                int major = (arr[0] << 8) + arr[1];
                int minor = (arr[2] << 8) + arr[3];
                // Build comes from four bytes, high byte first: byte 4 shifted by 24, byte 5 by 16
                // and byte 6 by 8, then byte 7. For example, bytes 0,0,1,7 give 256 + 7 = 263, so
                // the version reads "1.2.263".
                int build = (arr[4] << 24) + (arr[5] << 16) + (arr[6] << 8) + arr[7];

                return "" + major + "." + minor + "." + build;
            }
        }

        /// <summary>
        /// Only IOException is turned into a WrongError answer; any other failure from Write or
        /// Read propagates to the caller.
        /// </summary>
        public DeviceAnswer StartBootloader()
        {
            lock (locker)
            {
                try
                {
                    command.StartBootloader();
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }
        #endregion

        #region Get & Set

        public string GetChipVersion()
        {
            lock (locker)
            {
                command.GetChipVersion();
                communication.Write(command);
                byte[] arr = new DeviceAnswer(communication.Read()).Parameter;

                // Byte 0 of the parameter is skipped and bytes 1 to 3 each become the character
                // with that code, so the result is always three characters long when the reply has
                // at least four bytes.
                string s1 = Convert.ToChar(arr[1]).ToString(),
                       s2 = Convert.ToChar(arr[2]).ToString(),
                       s3 = Convert.ToChar(arr[3]).ToString();

                return s1 + s2 + s3;
            }
        }

        /// <summary>
        /// No reply is read after the reset request; the connection is closed at once, so callers
        /// must Connect again before any further call.
        /// </summary>
        public void DoFactoryReset()
        {
            lock (locker)
            {
                command.DoFactoryReset();
                communication.Write(command);
                communication.Disconnect();
            }
        }

        public bool InBootLoaderStatus()
        {
            lock (locker)
            {
                command.GetBootLoaderStatus();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());
                // Only the first parameter byte is checked, cast to AnswerCode; an empty Parameter
                // makes First() throw InvalidOperationException.
                if (((AnswerCode)deviceAnswer.Parameter.First()).Equals(AnswerCode.Ok)) return true;
                else return false;
            }
        }

        public int GetFrequency()
        {
            lock (locker)
            {
                command.GetFrequency();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                // Reverses the answer's bytes in place, so the stored deviceAnswer keeps them
                // reversed afterwards.
                Array.Reverse(deviceAnswer.Parameter);
                // After the reverse, ToInt16 reads the last two parameter bytes as a big-endian
                // value on a little-endian host; for example bytes 0x01,0x02 become 0x02,0x01 and
                // yield 258. The result is signed, so 0xFF,0xFF yields -1 and anything above 32767
                // comes back negative.
                return BitConverter.ToInt16(deviceAnswer.Parameter, 0);
            }
        }

        /// <summary>
        /// The frequency goes into the command object unchanged; any range check is left to
        /// DeviceCommand or the device.
        /// </summary>
        public DeviceAnswer SetFrequency(int frequency)
        {
            lock (locker)
            {
                try
                {
                    command.SetFrequency(frequency);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Decodes the reply the same way as GetFrequency: the last two bytes, high byte first, as
        /// a signed 16-bit value.
        /// </summary>
        public int GetStation1()
        {
            lock (locker)
            {
                command.GetStation1();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                Array.Reverse(deviceAnswer.Parameter);
                return BitConverter.ToInt16(deviceAnswer.Parameter, 0);
            }
        }

        public DeviceAnswer SetStation1(int frequency)
        {
            lock (locker)
            {
                try
                {
                    command.SetStation1(frequency);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Same two-byte decode as GetFrequency, with the byte order of the stored deviceAnswer
        /// left reversed.
        /// </summary>
        public int GetStation2()
        {
            lock (locker)
            {
                command.GetStation2();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                Array.Reverse(deviceAnswer.Parameter);
                return BitConverter.ToInt16(deviceAnswer.Parameter, 0);
            }
        }

        public DeviceAnswer SetStation2(int frequency)
        {
            lock (locker)
            {
                try
                {
                    command.SetStation2(frequency);
                    // Sends through the shared helper instead of writing inline; the result is the
                    // same one write and one read as the other setters.
                    return WriteAndReadCommand();
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Takes the lock again even when the caller already holds it, which works because the lock
        /// is reentrant. It writes whatever request the command object currently holds, so the
        /// caller must fill the command first.
        /// </summary>
        private DeviceAnswer WriteAndReadCommand()
        {
            lock (locker)
            {
                communication.Write(command);
                return new DeviceAnswer(communication.Read());
            }
        }

        /// <summary>
        /// Same two-byte signed decode as GetFrequency.
        /// </summary>
        public int GetStation3()
        {
            lock (locker)
            {
                command.GetStation3();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                Array.Reverse(deviceAnswer.Parameter);
                return BitConverter.ToInt16(deviceAnswer.Parameter, 0);
            }
        }

        /// <summary>
        /// Like the other setters, only IOException becomes WrongError; the device's own answer
        /// code is returned unchanged otherwise.
        /// </summary>
        public DeviceAnswer SetStation3(int frequency)
        {
            lock (locker)
            {
                try
                {
                    command.SetStation3(frequency);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        public int GetPower()
        {
            lock (locker)
            {
                command.GetPower();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                // Returns only the first parameter byte, so the result lies between 0 and 255; an
                // empty reply throws.
                return deviceAnswer.Parameter.First();
            }
        }

        /// <summary>
        /// The level is passed through unchanged; the shown code does no range check.
        /// </summary>
        public DeviceAnswer SetPower(int sendLevel)
        {
            lock (locker)
            {
                try
                {
                    command.SetPower(sendLevel);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        public ValueOnOff GetRdsState()
        {
            lock (locker)
            {
                command.GetRdsState();
                communication.Write(command);

                // The first parameter byte is cast to ValueOnOff without a check, so a byte with
                // no matching member still comes back as an undefined enum value.
                ValueOnOff t = (ValueOnOff)new DeviceAnswer(communication.Read()).Parameter.First();

                return t;
            }
        }

        public DeviceAnswer SetRdsState(ValueOnOff value)
        {
            lock (locker)
            {
                try
                {
                    command.SetRdsState(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Reads the RDS text in two requests, one per part, under a single lock so no other call
        /// can change the text between the two reads.
        /// </summary>
        public string GetRdsText()
        {
            lock (locker)
            {
                string s1, text;
                DeviceAnswer DevAnsw, DevAnsw2;

                command.GetRdsText();
                communication.Write(command);
                DevAnsw = new DeviceAnswer(communication.Read());
                // Each part is decoded as UTF-8 and only trailing NUL padding is removed; NULs
                // inside a part stay in the string.
                s1 = Encoding.UTF8.GetString(DevAnsw.Parameter).TrimEnd(new char[] { '\0' });

                command.GetRdsText2();
                communication.Write(command);
                DevAnsw2 = new DeviceAnswer(communication.Read());
                // The second part is appended directly, so a first part shorter than its slot
                // closes up the gap between the two.
                text = s1 + Encoding.UTF8.GetString(DevAnsw2.Parameter).TrimEnd(new char[] { '\0' });

                return text;
            }
        }

        /// <summary>
        /// Writes up to 64 characters as two parts of at most 32. A null text throws
        /// NullReferenceException before anything is sent. Lengths count UTF-16 characters, not
        /// encoded bytes.
        /// </summary>
        public DeviceAnswer SetRdsText(string text)
        {
            lock (locker)
            {
                String firstPartString, secondPartString;
                DeviceAnswer wert, wert2;

                // For example a 40-character text sends characters 0 to 31 here and characters 32
                // to 39 as the second part.
                if (text.Length > 32) firstPartString = text.Substring(0, 32);
                else firstPartString = text.Substring(0, text.Length);

                try
                {
                    command.SetRdsText(firstPartString);
                    communication.Write(command);
                    wert = new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    wert = new DeviceAnswer(AnswerCode.WrongError);
                }

                // The lock is held during this pause, so every other locked call on every instance
                // waits the full two seconds.
                Thread.Sleep(2000); // durch Durch halten, dass Senden und Empfangen nicht parallel Laueft.

                // A failure of the first part does not stop the second part from being sent; both
                // outcomes are combined only at the end.
                if (text.Length > 32 && text.Length <= 64)
                {
                    //text in zwei stueck teilen.

                    secondPartString = text.Substring(32, text.Length - 32);

                    try
                    {
                        command.SetRdsText2(secondPartString);
                        communication.Write(command);
                        wert2 = new DeviceAnswer(communication.Read());
                    }
                    catch (System.IO.IOException)
                    {
                        wert2 = new DeviceAnswer(AnswerCode.WrongError);
                    }
                }
                else
                {
                    // Text of 32 characters or fewer still sends an empty second part, which
                    // overwrites any second part left on the device by an earlier, longer text.
                    if (text.Length <= 32)
                    {
                        secondPartString = "";
                        try
                        {
                            command.SetRdsText2(secondPartString);
                            communication.Write(command);
                            wert2 = new DeviceAnswer(communication.Read());
                        }
                        catch (System.IO.IOException)
                        {
                            wert2 = new DeviceAnswer(AnswerCode.WrongError);
                        }
                    }
                    else
                    {
                        // More than 64 characters: only characters 32 to 63 are sent, so a
                        // 70-character text loses its last six characters without any error.
                        secondPartString = text.Substring(32, 32);

                        try
                        {
                            command.SetRdsText2(secondPartString);
                            communication.Write(command);
                            wert2 = new DeviceAnswer(communication.Read());
                        }
                        catch (System.IO.IOException)
                        {
                            wert2 = new DeviceAnswer(AnswerCode.WrongError);
                        }
                    }
                }

                // The result is Ok only when neither of the two parts failed with WrongError.
                // When either write failed WrongError is returned. The result is also stored in
                // the deviceAnswer field.
                if (wert.AnswerCode != AnswerCode.WrongError && wert2.AnswerCode != AnswerCode.WrongError)
                {
                    return this.deviceAnswer = new DeviceAnswer(AnswerCode.Ok);
                }
                else
                {
                    return this.deviceAnswer = new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Returns the raw reply; GetRdsPs1 and GetRdsPs2 below split the same reply, with the
        /// first name in bytes 0 to 7 and the second in bytes 8 to 15.
        /// </summary>
        public DeviceAnswer GetRdsPs()
        {
            lock (locker)
            {
                command.GetRdsPs();
                communication.Write(command);
                return new DeviceAnswer(communication.Read());
            }
        }

        public DeviceAnswer SetRdsPs(string ps1Name, string ps2Name)
        {
            lock (locker)
            {
                // Each name is cut to eight characters before sending; shorter names are passed
                // unchanged and not padded here.
                if (ps1Name.Length > 8) ps1Name = ps1Name.Substring(0, 8);
                if (ps2Name.Length > 8) ps2Name = ps2Name.Substring(0, 8);

                try
                {
                    command.SetRdsPs(ps1Name, ps2Name);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Fetches both names with one GetRdsPs request and keeps only bytes 0 to 7.
        /// </summary>
        public string GetRdsPs1()
        {
            lock (locker)
            {
                string text;
                byte[] ps1Array;

                command.GetRdsPs();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());
                // Array.Copy throws ArgumentException if the reply carries fewer than eight
                // parameter bytes; no exception is caught here.
                ps1Array = new byte[8];
                System.Array.Copy(deviceAnswer.Parameter, ps1Array, ps1Array.Length);
                // Replaces the stored answer's parameter with the eight-byte slice; the Length of
                // 10 counts those eight bytes plus two more.
                deviceAnswer.Parameter = ps1Array;
                deviceAnswer.Length = ps1Array.Length + 2;

                // ASCII decoding turns bytes above 127 into '?', and trailing NUL padding is kept,
                // unlike in GetRdsText.
                text = new string(Encoding.ASCII.GetChars(deviceAnswer.Parameter));

                return text;
            }
        }

        /// <summary>
        /// Read-modify-write: the current second name is read back first so that only the first
        /// name changes. Both exchanges run under one lock, so no other call can change the names
        /// in between.
        /// </summary>
        public DeviceAnswer SetRdsPs1(string ps1Name)
        {
            lock (locker)
            {
                byte[] ps2Array = new byte[8];
                string text;

                try
                {
                    command.GetRdsPs();
                    communication.Write(command);
                    deviceAnswer = new DeviceAnswer(communication.Read());
                    // Bytes 8 to 15 hold the second name; a reply shorter than 16 parameter bytes
                    // throws ArgumentException, which the IOException handler does not catch.
                    System.Array.Copy(deviceAnswer.Parameter, 8, ps2Array, 0, ps2Array.Length);

                    text = Encoding.ASCII.GetString(ps2Array);

                    // The new first name is cut to eight characters and sent together with the
                    // second name exactly as read, NUL padding included.
                    command.SetRdsPs(ps1Name.Length > 8 ? ps1Name.Substring(0, 8) : ps1Name, text);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Same single request as GetRdsPs1, but keeps bytes 8 to 15; the reply needs at least 16
        /// parameter bytes.
        /// </summary>
        public string GetRdsPs2()
        {
            lock (locker)
            {
                string text;
                byte[] ps2Array;

                command.GetRdsPs();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());
                ps2Array = new byte[8];
                System.Array.Copy(deviceAnswer.Parameter, 8, ps2Array, 0, 8);
                deviceAnswer.Parameter = ps2Array;
                deviceAnswer.Length = ps2Array.Length + 2;

                text = new string(Encoding.ASCII.GetChars(deviceAnswer.Parameter));

                return text;
            }
        }

        /// <summary>
        /// Mirror of SetRdsPs1: the current first name is read back so that only the second name
        /// changes.
        /// </summary>
        public DeviceAnswer SetRdsPs2(string ps2Name)
        {
            lock (locker)
            {
                byte[] ps1Array = new byte[8];
                string text;

                try
                {
                    command.GetRdsPs();
                    communication.Write(command);
                    deviceAnswer = new DeviceAnswer(communication.Read());
                    // Bytes 0 to 7 are copied as the first name; as in SetRdsPs1, a short reply
                    // throws ArgumentException, which is not caught.
                    System.Array.Copy(deviceAnswer.Parameter, ps1Array, ps1Array.Length);

                    text = Encoding.ASCII.GetString(ps1Array);

                    command.SetRdsPs(text, ps2Name.Length > 8 ? ps2Name.Substring(0, 8) : ps2Name);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Sends the request and returns the device's answer; IOException becomes WrongError as in
        /// the other setters.
        /// </summary>
        public DeviceAnswer SaveRds()
        {
            lock (locker)
            {
                try
                {
                    command.SaveRds();
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        public RdsPtyValue GetRdsPty()
        {
            lock (locker)
            {
                command.GetRdsPty();
                communication.Write(command);
                // The first byte is cast to RdsPtyValue unchecked, so an unknown code still comes
                // back as an undefined enum value; an empty reply throws IndexOutOfRangeException.
                return (RdsPtyValue)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        public DeviceAnswer SetRdsPty(RdsPtyValue value)
        {
            lock (locker)
            {
                try
                {
                    command.SetRdsPty(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Same single-byte ValueOnOff decode as GetRdsState, using Parameter[0] directly.
        /// </summary>
        public ValueOnOff GetTp()
        {
            lock (locker)
            {
                command.GetTp();
                communication.Write(command);
                return (ValueOnOff)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        public DeviceAnswer SetTp(ValueOnOff value)
        {
            lock (locker)
            {
                try
                {
                    command.SetTp(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Single-byte ValueOnOff decode; exceptions from the exchange reach the caller.
        /// </summary>
        public ValueOnOff GetTa()
        {
            lock (locker)
            {
                command.GetTa();
                communication.Write(command);
                return (ValueOnOff)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        public DeviceAnswer SetTa(ValueOnOff value)
        {
            lock (locker)
            {
                try
                {
                    command.SetTa(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        public DeviceAnswer SetInputMode(InputAudioMode mode)
        {
            lock (locker)
            {
                try
                {
                    command.SetInputMode(mode);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        public InputAudioMode GetInputMode()
        {
            lock (locker)
            {
                command.GetInputMode();
                communication.Write(command);
                // The first byte is cast to InputAudioMode without a range check.
                return (InputAudioMode)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        /// <summary>
        /// Returns the first parameter byte, so the level reads as 0 to 255; the reply is kept in
        /// deviceAnswer.
        /// </summary>
        public int GetInputLevel()
        {
            lock (locker)
            {
                command.GetInputLevel();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                return deviceAnswer.Parameter.First();
            }
        }

        public DeviceAnswer SetInputLevel(int value)
        {
            lock (locker)
            {
                try
                {
                    command.SetInputLevel(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// The first byte is cast to PreEmphasisValue without a range check, like the other enum
        /// getters.
        /// </summary>
        public PreEmphasisValue GetPreemphasis()
        {
            lock (locker)
            {
                command.GetPreemphasis();
                communication.Write(command);
                return (PreEmphasisValue)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        public DeviceAnswer SetPreemphasis(PreEmphasisValue value)
        {
            lock (locker)
            {
                try
                {
                    command.SetPreemphasis(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Single-byte ValueOnOff decode, with no IOException handling.
        /// </summary>
        public ValueOnOff GetLimiterState()
        {
            lock (locker)
            {
                command.GetLimiterState();
                communication.Write(command);
                return (ValueOnOff)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        public DeviceAnswer SetLimiterState(ValueOnOff value)
        {
            lock (locker)
            {
                try
                {
                    command.SetLimiterState(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Single-byte ValueOnOff decode of the first parameter byte.
        /// </summary>
        public ValueOnOff GetRfState()
        {
            lock (locker)
            {
                command.GetRfState();
                communication.Write(command);
                return (ValueOnOff)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        public DeviceAnswer SetRfState(ValueOnOff value)
        {
            lock (locker)
            {
                try
                {
                    command.SetRfState(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        public AudioMute GetMute()
        {
            lock (locker)
            {
                command.GetMute();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());
                // Keeps the reply in deviceAnswer before casting its first byte to AudioMute.
                return (AudioMute)deviceAnswer.Parameter[0];
            }
        }

        public DeviceAnswer SetMute(AudioMute muteMode)
        {
            lock (locker)
            {
                try
                {
                    command.SetMute(muteMode);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        public int GetAudioDeviation()
        {
            lock (locker)
            {
                command.GetAudioDeviation();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                // Same in-place reverse and signed two-byte decode as GetFrequency.
                Array.Reverse(deviceAnswer.Parameter);
                return BitConverter.ToInt16(deviceAnswer.Parameter, 0);
            }
        }

        public DeviceAnswer SetAudioDeviation(int value)
        {
            lock (locker)
            {
                try
                {
                    command.SetAudioDeviation(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Decodes the last two reply bytes, high byte first, as a signed 16-bit value.
        /// </summary>
        public int GetPilotDeviation()
        {
            lock (locker)
            {
                command.GetPilotDeviation();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                Array.Reverse(deviceAnswer.Parameter);
                return BitConverter.ToInt16(deviceAnswer.Parameter, 0);
            }
        }

        public DeviceAnswer SetPilotDeviation(int value)
        {
            lock (locker)
            {
                try
                {
                    command.SetPilotDeviation(value);
                    communication.Write(command);

                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Same two-byte decode; values above 32767 come back negative.
        /// </summary>
        public int GetRdsDeviation()
        {
            lock (locker)
            {
                command.GetRdsDeviation();
                communication.Write(command);
                deviceAnswer = new DeviceAnswer(communication.Read());

                Array.Reverse(deviceAnswer.Parameter);
                return BitConverter.ToInt16(deviceAnswer.Parameter, 0);
            }
        }

        public DeviceAnswer SetRdsDeviation(int value)
        {
            lock (locker)
            {
                try
                {
                    command.SetRdsDeviation(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }

        /// <summary>
        /// Single-byte ValueOnOff decode of the first parameter byte.
        /// </summary>
        public ValueOnOff GetStereo()
        {
            lock (locker)
            {
                command.GetStereo();
                communication.Write(command);
                return (ValueOnOff)new DeviceAnswer(communication.Read()).Parameter[0];
            }
        }

        public DeviceAnswer SetStereo(ValueOnOff value)
        {
            lock (locker)
            {
                try
                {
                    command.SetStereo(value);
                    communication.Write(command);
                    return new DeviceAnswer(communication.Read());
                }
                catch (System.IO.IOException)
                {
                    return new DeviceAnswer(AnswerCode.WrongError);
                }
            }
        }
        #endregion
        #endregion

        #region IDispose

        public void Dispose()
        {
            // Dispose only closes the connection; the handler added in the constructor stays
            // attached to the communication object.
            this.Disconnect();            
        }

        #endregion

    }
}
