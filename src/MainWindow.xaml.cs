/*
 * Drives a device over a serial port from a WPF window. The user picks a port and baud rate, sets
 * a bus address of 0–15, and edits per-channel current, PWM and enable values that byte arrays
 * hold and that go out as register frames. datatosend and readdata build frames that start with
 * 0x55 and end with a CRC from CRCcalculator taken over Reflect8-reversed bytes. datatosend pauses
 * 10 ms per frame and readdata 60 ms, both on the UI thread, while replies reach receivetps
 * through ReceivedHandler on a serial thread. odczytaj loads the register blocks at 0x80, 0xA0 and
 * 0xC0 into editable boxes, and programeep writes them back with a computed CRC at 0xCF. A
 * one-second DispatcherTimer advances a clock display and refreshes the port list.
 */
namespace TPS929120
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.IO.Ports;
    using System.Threading;

    public partial class MainWindow 
    {
        /// <summary>
        /// Polacz creates a new one for each connection attempt and rozlacz closes it. sendvalue
        /// and rozlacz touch it only while linkopen is nonzero, so nothing here writes to it before
        /// the first successful Open.
        /// </summary>
        SerialPort _serialPort;
        /// <summary>
        /// Clock text written to oknoczasu, rebuilt once by TIMEREK and then on every tick.
        /// </summary>
        volatile string czas;

        /// <summary>
        /// Clock counters. TIMEREK seeds them from DateTime.Now once, and after that only
        /// dispatcherTimer_Tick advances them, so the display counts ticks rather than re-reading
        /// the system time.
        /// </summary>
        static volatile int sekundy;
        static volatile int minuty;
        static volatile int godzina;

        /// <summary>
        /// Parts of the clock text. Each tick pads them to two digits, while TIMEREK fills them
        /// without padding.
        /// </summary>
        volatile string stringh;
        volatile string stringm;
        volatile string strings;

        /// <summary>
        /// dispatcherTimer_Tick lowers it by one per tick and holds it at 0.
        /// </summary>
        static int ti = 0;

        /// <summary>
        /// Bus address set by tpsadres and kept in 0–15; it starts at 0. Every frame sent or
        /// requested in this class uses it.
        /// </summary>
        byte adres1;

        /// <summary>
        /// Fills the port and baud lists and disables disconnect, send, read, program and both mode
        /// buttons. It then shows the default current and PWM values, locks the EEPROM boxes,
        /// starts the one-second timer and seeds the clock.
        /// </summary>
        public MainWindow() {
                  InitializeComponent();
                  nazwyportow();        
                  predkosci();          
                  mojlabel.Visibility = Visibility.Hidden;
                  // Red marks the link as closed; Polacz turns it green and rozlacz back to red.
                  wska.Fill = new SolidColorBrush(Color.FromRgb(255, 0, 0)); 
                  rozlaczb.IsEnabled = false;
                  wyslijb.IsEnabled = false;
                  nserial.IsEnabled = true;
                  sserial.IsEnabled = true;
                  tpsadr.IsEnabled = true;
            // Read, Program and both mode buttons start disabled. Polacz enables the mode buttons
            // and, at two baud rates, read; only odczytaj enables Program.
            odczyt.IsEnabled = false;
            Program.IsEnabled = false;
            fail.IsEnabled = false;
            normal.IsEnabled = false;
            // Writing the defaults into the boxes runs their TextChanged handlers, which parse the
            // same values back unchanged.
            showiconf();
            showpwmconf();
            enabdisabcells(false);
            if (linkopen == 1)
            {
                linkopen = 0;
            }
            // Ticks run on this UI thread and can't fire until the constructor returns, so TIMEREK
            // seeds the clock before the first tick even though SetTimer runs first.
            SetTimer();
            TIMEREK(); 
        }
        /// <summary>
        /// 1 while the port is open, 0 otherwise; Polacz, rozlacz and sendvalue branch on it.
        /// </summary>
        byte linkopen = 0;
        /// <summary>
        /// Set by the first TIMEREK call, so the clock is seeded from DateTime.Now only once.
        /// </summary>
        byte flagatimerek = 0;
        /// <summary>
        /// Port names from the last rebuild of nserial, compared with the current names on every
        /// tick.
        /// </summary>
        string[] lastports = { "0" };

        /// <summary>
        /// Reused by every datatosend call. CRCcalculator bit-reverses writecrcin and alters its
        /// first byte in place, so after a call writecrcin no longer holds the bytes that were
        /// sent.
        /// </summary>
        byte[] writeframe = new byte[5];
        byte[] writecrcin = new byte[3];
        /// <summary>
        /// Per-channel current settings that wyslijdane sends to registers 0–11. They start at 63,
        /// the top of the 0–63 range the conf handlers allow.
        /// </summary>
        byte[] iconf = new byte[] { 63, 63, 63, 63, 63, 63, 63, 63, 63, 63, 63, 63 };
        /// <summary>
        /// Per-channel PWM settings that wyslijdane sends to registers 32–43 (0x20–0x2B). They
        /// start at 255, the top of the range the epwm handlers allow.
        /// </summary>
        byte[] pwmconf = new byte[] { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
        /// <summary>
        /// Channel enable mask with bit j for channel j (0–11). Each ech handler rebuilds it from
        /// channelarray, and wyslijdane sends its low byte to 0x50 and bits 8–11 to 0x51.
        /// </summary>
        int enablechannel = 0;
        /// <summary>
        /// One 0/1 flag per channel checkbox; the ech handlers pack these flags into enablechannel.
        /// </summary>
        byte[] channelarray = new byte[12];

        /// <summary>
        /// Receive buffer: ReceivedHandler appends to it at receivecount on the serial thread, and
        /// readdata clears it before each request and reads it on the UI thread. Both hold its lock
        /// while they change receivecount.
        /// </summary>
        byte[] receivetps = new byte[300];
        /// <summary>
        /// Number of bytes stored in receivetps since readdata's last reset. It is also the offset
        /// where ReceivedHandler writes next.
        /// </summary>
        int receivecount = 0;

        /// <summary>
        /// Read-request buffer and the two bytes its CRC covers; readdata rewrites both on each
        /// call.
        /// </summary>
        byte[] readframe = new byte[4];
        byte[] readcrcin = new byte[2];

        /// <summary>
        /// Holds the data byte and CRC byte of a reply while readdata checks them.
        /// </summary>
        byte[] replycrcin = new byte[3];

        /// <summary>
        /// Register images that odczytaj reads and programeep writes back: eepia for 0x80–0x8B,
        /// eeppa for 0xA0–0xAB and eepma for 0xC0–0xCE. Their edit boxes change them in place.
        /// </summary>
        byte[] eepia = new byte[12];
        byte[] eeppa = new byte[12];
        byte[] eepma = new byte[15];
        /// <summary>
        /// Value of register 0xCF as read by odczytaj or typed into em15. programeep computes its
        /// own value for 0xCF and sends that instead of this one.
        /// </summary>
        byte eepcrc = 0;

        /// <summary>
        /// Rebuilds the port list only when the set of names has changed, so the per-tick call does
        /// not rebuild the combo box every second. lastports starts as {"0"}, so the first call
        /// fills the list: with no ports the lengths differ, and a single port not named "0"
        /// differs by name.
        /// </summary>
        private void nazwyportow()
        {
            // Current port names, fetched on every call.
            string[] temp = SerialPort.GetPortNames();

            if (temp.Length == lastports.Length)
            {
                // Finds names that are in the new list but not the old. With equal lengths, an
                // empty result means the same ports, e.g. {COM1, COM3} against {COM3, COM1}.
                // {COM1, COM4} against {COM1, COM3} gives {COM4}, so the list is rebuilt.
                var newports = temp.Except(lastports).ToArray();
                if (newports.Count() == 0)                   
                    return;
                else
                {
                    // The lengths match here, so the copy fits lastports exactly.
                    temp.CopyTo(lastports, 0);
                    // Rebuilding from temp keeps the combo box in the order GetPortNames returns.
                    nserial.Items.Clear();
                    for (int i = 0; i < temp.Length; i++)
                        nserial.Items.Add(temp[i]);
                }
            }
            else
            {
                // A different count always rebuilds the list, e.g. going from two ports to three;
                // lastports then takes the new array itself.
                lastports = temp;
                nserial.Items.Clear();
                for (int i = 0; i < temp.Length; i++)
                    nserial.Items.Add(temp[i]);
            }
         
               
        }

        /// <summary>
        /// Fills the baud-rate list. Polacz passes the chosen text to Convert.ToInt32 and enables
        /// reading only at 115200 and 256000.
        /// </summary>
        private void predkosci()
        {
            string[] temp = { "9600", "19200", "38400", "57600"
                ,"115200",
                "256000"};

            for (int i = 0; i < temp.Length; i++)
                sserial.Items.Add(temp[i]);
        }

        /// <summary>
        /// Seeds the clock from DateTime.Now on its first call only and shows it. This text has no
        /// leading zeros, e.g. 9:5:3, while dispatcherTimer_Tick pads each part from the first tick
        /// on.
        /// </summary>
        private void TIMEREK()
        {
            if (flagatimerek == 0)
            {
                flagatimerek = 1;
                sekundy = DateTime.Now.Second;
                minuty = DateTime.Now.Minute;
                godzina = DateTime.Now.Hour;
            }
             
            stringh = godzina.ToString();
            stringm = minuty.ToString();
            strings = sekundy.ToString();

            czas = godzina.ToString() + ":";
            czas = czas + minuty.ToString() + ":";
            czas = czas + sekundy.ToString();

            oknoczasu.Text = czas;
        }

        /// <summary>
        /// Closes the port and puts the controls back in their disconnected state, with connect
        /// enabled and the EEPROM boxes locked. With no open link it does nothing.
        /// </summary>
        private void rozlacz(object sender, RoutedEventArgs e)
        {
            if (linkopen == 1)
            {
                // linkopen drops to 0 right after the close, so later sendvalue calls stop writing
                // to this port.
                _serialPort.Close();  
                linkopen = 0;
                wska.Fill = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                polaczb.IsEnabled = true;
                rozlaczb.IsEnabled = false;
                wyslijb.IsEnabled = false;
                nserial.IsEnabled = true;
                sserial.IsEnabled = true;
                tpsadr.IsEnabled = true;
                odczyt.IsEnabled = false;
                Program.IsEnabled = false;
                fail.IsEnabled = false;
                normal.IsEnabled = false;
                enabdisabcells(false);
            }
        }

        /// <summary>
        /// Starts a one-second DispatcherTimer whose ticks run on the UI thread, so
        /// dispatcherTimer_Tick can update controls directly. A second call would add another
        /// timer, and the clock would then advance twice per second.
        /// </summary>
        public void SetTimer()
        {
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // TimeSpan(0, 0, 1) is one second, the step dispatcherTimer_Tick adds to the clock.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();

        }

        /// <summary>
        /// Advances the clock one second per tick, pads each part to two digits and rechecks the
        /// port list.
        /// </summary>
        public void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (ti != 0)
                ti = ti - 1;

            // Carries ripple upward, e.g. 23:59:59 becomes 00:00:00.
            sekundy = sekundy + 1;
            if (sekundy > 59)
            {
                sekundy = 0;
                minuty = minuty + 1; 
                if (minuty > 59)
                {
                    minuty = 0;
                    godzina = godzina + 1;
                    if (godzina > 23)
                        godzina = 0;
                }
            }

            stringh = godzina.ToString();
            // Pads single digits, e.g. 7 becomes "07".
            if (godzina < 10)
                    stringh = "0" + stringh;

            stringm = minuty.ToString();
            if (minuty < 10)
                stringm = "0" + stringm;

            strings = sekundy.ToString();
            if (sekundy < 10)
                    strings = "0" + strings;

            // Example: 9, 5 and 3 give "09:05:03".
            czas = stringh + ":";
            czas = czas + stringm + ":";
            czas = czas + strings;

            oknoczasu.Text = czas;

            // Refreshing here makes ports that appear or vanish show up in nserial within about a
            // second.
            nazwyportow();

        }

        /// <summary>
        /// The device address is clamped to 0–15, so it fits in bits 0–3 and OR-ing 0x80 in
        /// datatosend leaves it intact. Example: "20" becomes 15. Text that isn't a whole number of
        /// 0 or more keeps the previous address.
        /// </summary>
        private void tpsadres(object sender, TextChangedEventArgs e)
        {
            string value = tpsadr.Text;
            if (value == "")
                value = "0";
            // A failed or negative parse, e.g. "x" or "-3", falls back to the current adres1.
            int intval = int.TryParse(value, out int parsed) && parsed >= 0 ? parsed : adres1;
            if (intval > 15)
            {
                intval = 15;
            }

            adres1 = (byte)intval;

            value = Convert.ToString(intval);
            // An empty box is rewritten as "0". Writing the clamped text back raises TextChanged
            // again, and the second pass finds an in-range number and changes nothing.
            tpsadr.Text = value;
        }

        /// <summary>
        /// Opens the chosen port at the chosen baud rate with 8 data bits and no parity, hooks
        /// ReceivedHandler, and on success switches the controls to the connected state. If either
        /// list has no selection, it only shows mojlabel.
        /// </summary>
        private void Polacz(object sender, RoutedEventArgs e)
        {
            //----------------------------------Serial port
            if ((sserial.Text == "") || (nserial.Text == ""))
            {
                mojlabel.Visibility = Visibility.Visible;
            }
            else
            {
                if (linkopen == 0)
                {
                    mojlabel.Visibility = Visibility.Hidden;
                    // A new port object is made on each connect, so nothing from an earlier
                    // connection is reused.
                    _serialPort = new SerialPort();
                    _serialPort.PortName = nserial.Text;
                    // The baud rate comes from the selected text in sserial.
                    _serialPort.BaudRate = Convert.ToInt32(sserial.Text);
                    _serialPort.Parity = Parity.None;
                    _serialPort.DataBits = 8;
                    _serialPort.DataReceived += new SerialDataReceivedEventHandler(ReceivedHandler);
                    // A port that is in use or gone leaves the link closed and the indicator red.
                    try
                    {
                        _serialPort.Open();
                    }
                    catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.IO.IOException)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                    // Green marks the open link; rozlacz turns it back to red.
                    wska.Fill = new SolidColorBrush(Color.FromRgb(0, 255, 0));
                    // linkopen = 1 marks the link as open; sendvalue and rozlacz check it.
                    linkopen = 1;

                    polaczb.IsEnabled = false;
                    rozlaczb.IsEnabled = true;
                    wyslijb.IsEnabled = true;
            // The read button is enabled only at 115200 or 256000 baud and stays disabled at the
            // other rates. Program stays disabled until odczytaj has filled the boxes.
            if ((sserial.Text == "115200") || (sserial.Text == "256000"))
            {         
                                if (linkopen == 1)
                                    odczyt.IsEnabled = true;
            }
                        // The port, baud and address inputs are locked while connected, so adres1
                        // and the rate can't change under an open link.
                        nserial.IsEnabled = false;
                        sserial.IsEnabled = false;
                        tpsadr.IsEnabled = false;

            // The mode buttons are enabled at every rate, and failclick calls readdata even when
            // the read button stays disabled.
            fail.IsEnabled = true;
            normal.IsEnabled = true;
                    
            
                }
            }
        }

        /// <summary>
        /// Writes the whole live configuration in 27 frames: 0x61 = 0 first, then iconf to
        /// registers 0–11, pwmconf to 32–43, and the enable mask split over 0x50 and 0x51. Example:
        /// with channels 0 and 9 checked, enablechannel is 0x201, so 0x50 gets 0x01 and 0x51 gets
        /// 0x02. At 10 ms per frame, the UI thread is held for at least 270 ms.
        /// </summary>
        private void wyslijdane(object sender, RoutedEventArgs e)
        {            
         datatosend(adres1,0x61, 0x00);
            for (int j = 0; j < 12; j++)
                datatosend(adres1, (byte)j, iconf[j]);
            for (int j = 0; j < 12; j++)
                datatosend(adres1, (byte)(32+j), pwmconf[j]);

            // The byte cast keeps bits 0–7 of the mask for 0x50.
            datatosend(adres1, 0x50, (byte)enablechannel);
            // Shifting by 8 moves bits 8–11 into the low nibble sent to 0x51.
            datatosend(adres1, 0x51, (byte)(enablechannel >>8) );
           
        }

        /// <summary>
        /// Computes an 8-bit CRC, most significant bit first, over all of bytes with polynomial
        /// 0x31 and no final XOR. initval is XORed into bytes[0] in place; that gives the same
        /// result as starting the register at initval, but changes the caller's array. An empty
        /// array throws on bytes[0]. Example: {0x00} with initval 0xFF makes bytes[0] 0xFF and
        /// returns 0xAC.
        /// </summary>
        public byte CRCcalculator(byte[] bytes, byte initval)
        {
            byte crc = 0;
            bytes[0] = (byte)(bytes[0] ^ initval);
            byte crcpoly = 0x31;//X8 +X5+ X4 + 1
            
            foreach (var currByte in bytes)
            {
                crc ^= currByte;
                for (var i = 0; i < 8; i++)
                {
                    // When the top bit is set, the shift pushes it out and the polynomial is XORed
                    // in; otherwise the register just shifts.
                    if ((crc & 0x80) != 0)
                    {
                        crc = (byte)((crc << 1) ^ crcpoly);
                    }
                    else crc = (byte)(crc << 1);
                }
            }

            return crc;
        }


        /// <summary>
        /// Reverses the bit order of the first numberofbytes bytes of val in place, e.g. 0x01
        /// becomes 0x80 and 0x83 becomes 0xC1. A count larger than val's length throws.
        /// </summary>
        public void Reflect8(byte[] val, byte numberofbytes)
        {
            
            byte result = 0;
            for (int i = 0; i < numberofbytes; i++)
            {
                result = 0;
                for (int j = 0; j < 8; j++)
                {
                    // Bit j of the input becomes bit 7 − j of the result.
                    if ((val[i] & (1 << j)) != 0)
                    {
                        result |= (byte)(1 << (7 - j));
                    }
                }
                val[i] = result;
            }
        }
        /// <summary>
        /// Writes the whole buffer when a link is open and drops it without error otherwise;
        /// datatosend still pauses 10 ms either way.
        /// </summary>
        public void sendvalue(byte[] tempvar)
        {
            if (linkopen != 0)
                _serialPort.Write(tempvar, 0, tempvar.Length);
        }

        /// <summary>
        /// Clamps the current setting for channel 0 to 0–63; an empty box counts as 0. The text
        /// must parse as Int16, or the previous value stays. conf1–conf11 follow the same rule.
        /// </summary>
        private void conf0(object sender, TextChangedEventArgs e)
        {
            string value = iconf0.Text;
            if (value == "")
                value = "0";
            // Math.Min caps the parsed number at 63. Text outside the Int16 range, e.g. 40000,
            // fails to parse and keeps the old value.
            iconf[0] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[0], (short)63);
            // A negative entry passes Math.Min and wraps in the byte cast, e.g. -5 becomes 251,
            // which this check turns into 63.
            if (iconf[0] > 63)
                iconf[0] = 63;
            // Writing the result back shows the clamped value, e.g. 80 is replaced by 63. This
            // raises the handler once more, with text that is already in range.
            iconf0.Text = Convert.ToString(iconf[0]);
        }
        private void conf1(object sender, TextChangedEventArgs e)
        {
            string value = iconf1.Text;
            if (value == "")
                value = "0";
            iconf[1] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[1], (short)63);
            if (iconf[1] > 63)
                iconf[1] = 63;
            iconf1.Text = Convert.ToString(iconf[1]);
        }
        private void conf2(object sender, TextChangedEventArgs e)
        {
            string value = iconf2.Text;
            if (value == "")
                value = "0";
            iconf[2] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[2], (short)63);
            if (iconf[2] > 63)
                iconf[2] = 63;
            iconf2.Text = Convert.ToString(iconf[2]);
        }
        private void conf3(object sender, TextChangedEventArgs e)
        {
            string value = iconf3.Text;
            if (value == "")
                value = "0";
            iconf[3] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[3], (short)63);
            if (iconf[3] > 63)
                iconf[3] = 63;
            iconf3.Text = Convert.ToString(iconf[3]);
        }
        private void conf4(object sender, TextChangedEventArgs e)
        {
            string value = iconf4.Text;
            if (value == "")
                value = "0";
            iconf[4] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[4], (short)63);
            if (iconf[4] > 63)
                iconf[4] = 63;
            iconf4.Text = Convert.ToString(iconf[4]);
        }
        private void conf5(object sender, TextChangedEventArgs e)
        {
            string value = iconf5.Text;
            if (value == "")
                value = "0";
            iconf[5] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[5], (short)63);
            if (iconf[5] > 63)
                iconf[5] = 63;
            iconf5.Text = Convert.ToString(iconf[5]);
        }
        private void conf6(object sender, TextChangedEventArgs e)
        {
            string value = iconf6.Text;
            if (value == "")
                value = "0";
            iconf[6] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[6], (short)63);
            if (iconf[6] > 63)
                iconf[6] = 63;
            iconf6.Text = Convert.ToString(iconf[6]);
        }
        private void conf7(object sender, TextChangedEventArgs e)
        {
            string value = iconf7.Text;
            if (value == "")
                value = "0";
            iconf[7] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[7], (short)63);
            if (iconf[7] > 63)
                iconf[7] = 63;
            iconf7.Text = Convert.ToString(iconf[7]);
        }
        private void conf8(object sender, TextChangedEventArgs e)
        {
            string value = iconf8.Text;
            if (value == "")
                value = "0";
            iconf[8] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[8], (short)63);
            if (iconf[8] > 63)
                iconf[8] = 63;
            iconf8.Text = Convert.ToString(iconf[8]);
        }
        private void conf9(object sender, TextChangedEventArgs e)
        {
            string value = iconf9.Text;
            if (value == "")
                value = "0";
            iconf[9] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[9], (short)63);
            if (iconf[9] > 63)
                iconf[9] = 63;
            iconf9.Text = Convert.ToString(iconf[9]);
        }
        private void conf10(object sender, TextChangedEventArgs e)
        {
            string value = iconf10.Text;
            if (value == "")
                value = "0";
            iconf[10] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[10], (short)63);
            if (iconf[10] > 63)
                iconf[10] = 63;
            iconf10.Text = Convert.ToString(iconf[10]);
        }
        /// <summary>
        /// conf1–conf11 differ only in the box and the iconf index, which is also the register
        /// wyslijdane writes; conf11 feeds register 11.
        /// </summary>
        private void conf11(object sender, TextChangedEventArgs e)
        {
            string value = iconf11.Text;
            if (value == "")
                value = "0";
            iconf[11] = (byte)Math.Min(Int16.TryParse(value, out Int16 parsed) ? parsed : iconf[11], (short)63);
            if (iconf[11] > 63)
                iconf[11] = 63;
            iconf11.Text = Convert.ToString(iconf[11]);
        }
        /// <summary>
        /// Caps the PWM setting for channel 0 at 255 and writes it back. An empty box counts as 0,
        /// and text that isn't an Int16 keeps the previous value. wyslijdane sends pwmconf[0] to
        /// register 32, and epwm1–epwm11 follow the same rule for registers 33–43.
        /// </summary>
        private void epwm0(object sender, TextChangedEventArgs e)
        {
            string value = pwm0.Text;
            if (value == "")
                value = "0";

            // The int holds the parsed Int16, so numbers up to 32767 reach the clamp, e.g. 300
            // becomes 255.
            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[0];
            if (tempint > 255)
                tempint = 255;
            pwmconf[0] = (byte)tempint;

            pwm0.Text = Convert.ToString(pwmconf[0]);
        }
        private void epwm1(object sender, TextChangedEventArgs e)
        {
            string value = pwm1.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[1];
            if (tempint > 255)
                tempint = 255;
            pwmconf[1] = (byte)tempint;

            pwm1.Text = Convert.ToString(pwmconf[1]);
        }
        private void epwm2(object sender, TextChangedEventArgs e)
        {
            string value = pwm2.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[2];
            if (tempint > 255)
                tempint = 255;
            pwmconf[2] = (byte)tempint;

            pwm2.Text = Convert.ToString(pwmconf[2]);
        }
        private void epwm3(object sender, TextChangedEventArgs e)
        {
            string value = pwm3.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[3];
            if (tempint > 255)
                tempint = 255;
            pwmconf[3] = (byte)tempint;

            pwm3.Text = Convert.ToString(pwmconf[3]);
        }
        private void epwm4(object sender, TextChangedEventArgs e)
        {
            string value = pwm4.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[4];
            if (tempint > 255)
                tempint = 255;
            pwmconf[4] = (byte)tempint;

            pwm4.Text = Convert.ToString(pwmconf[4]);
        }
        private void epwm5(object sender, TextChangedEventArgs e)
        {
            string value = pwm5.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[5];
            if (tempint > 255)
                tempint = 255;
            pwmconf[5] = (byte)tempint;

            pwm5.Text = Convert.ToString(pwmconf[5]);
        }
        private void epwm6(object sender, TextChangedEventArgs e)
        {
            string value = pwm6.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[6];
            if (tempint > 255)
                tempint = 255;
            pwmconf[6] = (byte)tempint;

            pwm6.Text = Convert.ToString(pwmconf[6]);
        }
        private void epwm7(object sender, TextChangedEventArgs e)
        {
            string value = pwm7.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[7];
            if (tempint > 255)
                tempint = 255;
            pwmconf[7] = (byte)tempint;

            pwm7.Text = Convert.ToString(pwmconf[7]);
        }
        private void epwm8(object sender, TextChangedEventArgs e)
        {
            string value = pwm8.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[8];
            if (tempint > 255)
                tempint = 255;
            pwmconf[8] = (byte)tempint;

            pwm8.Text = Convert.ToString(pwmconf[8]);
        }
        private void epwm9(object sender, TextChangedEventArgs e)
        {
            string value = pwm9.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[9];
            if (tempint > 255)
                tempint = 255;
            pwmconf[9] = (byte)tempint;

            pwm9.Text = Convert.ToString(pwmconf[9]);
        }
        private void epwm10(object sender, TextChangedEventArgs e)
        {
            string value = pwm10.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[10];
            if (tempint > 255)
                tempint = 255;
            pwmconf[10] = (byte)tempint;

            pwm10.Text = Convert.ToString(pwmconf[10]);
        }
        /// <summary>
        /// The last PWM box; wyslijdane sends pwmconf[11] to register 43 (0x2B).
        /// </summary>
        private void epwm11(object sender, TextChangedEventArgs e)
        {
            string value = pwm11.Text;
            if (value == "")
                value = "0";

            int tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : pwmconf[11];
            if (tempint > 255)
                tempint = 255;
            pwmconf[11] = (byte)tempint;

            pwm11.Text = Convert.ToString(pwmconf[11]);
        }


        /// <summary>
        /// Builds and sends one 5-byte write frame: 0x55, address with bit 7 set, register, value,
        /// CRC. The CRC covers only the three bytes after 0x55. Example: address 3 goes out as
        /// 0x83. writeframe and writecrcin are shared fields, so calls must not overlap; every
        /// caller shown runs on the UI thread.
        /// </summary>
        public void datatosend(byte adress_tps, byte register, byte value)
        {
            writeframe[0] = 0x55;
            writeframe[1] = (byte)(adress_tps | 0x80);
            writeframe[2] = register;
            writeframe[3] = value;
            writecrcin[0] = (byte)(adress_tps | 0x80);
            writecrcin[1] = register;
            writecrcin[2] = value;
            // The CRC is taken over the bit-reversed copy in writecrcin. writeframe keeps the
            // bytes unreversed, so the frame on the wire is not reversed.
            Reflect8(writecrcin, 3);
            writeframe[4] = CRCcalculator(writecrcin, 0xFF);
            sendvalue(writeframe);
            // The pause follows every frame, sent or dropped, so n back-to-back writes hold the UI
            // thread for at least n × 10 ms.
            Thread.Sleep(10);
            
        }

        /// <summary>
        /// Sends a 4-byte read request (0x55, address with bit 7 clear, register, CRC), waits, then
        /// checks whatever ReceivedHandler has placed at the start of receivetps. Returns the
        /// first reply byte when the check passes and 0 otherwise, so a failed check looks the same
        /// as a register that holds 0.
        /// </summary>
        public byte readdata (byte adress_tps, byte register)
        {
            // state stays 0 unless the reply check passes.
            byte state = 0;
            byte crc = 0;

            readframe[0] = 0x55;
            // Bit 7 stays clear in a read request, where datatosend sets it; address 3 goes out as
            // 0x03.
            readframe[1] = (byte)(adress_tps | 0x00);
            readframe[2] = register;
            
            readcrcin[0] = (byte)(adress_tps | 0x00);
            readcrcin[1] = register;
            Reflect8(readcrcin, 2);
            // The request CRC is built the same way as in datatosend: bit-reversed bytes with a
            // start value of 0xFF.
            readframe[3] = CRCcalculator(readcrcin, 0xFF);

            // Taking the same lock as ReceivedHandler keeps a byte from landing between the clear
            // and the count reset.
            lock (receivetps)
            {
                Array.Clear(receivetps, 0, receivetps.Length);
                receivecount = 0;
            }
            // Sending after the reset makes reply bytes land from receivetps[0] on.
            sendvalue(readframe);

            
            // The reply must arrive within these 60 ms, through ReceivedHandler on the serial
            // thread. receivetps was cleared before the request, so an earlier reply can't pass
            // for this one; with no reply the check below fails.
            Thread.Sleep(60);

            // The check runs over the data byte and the reply's CRC byte, and only the first byte
            // is bit-reversed. replycrcin[2] is never written and stays 0, so it enters the CRC as
            // a trailing zero byte.
            replycrcin[0] = receivetps[0];
            replycrcin[1] = receivetps[1];
            Reflect8(replycrcin, 1);
            // CRCcalculator also XORs 255 into replycrcin[0]. The buffer is refilled on each call,
            // so the change doesn't carry over.
            crc = CRCcalculator(replycrcin, 255);

            if (crc == 0)
            {
                // Only the data byte is returned; receivetps[1] serves only in the check.
                state = receivetps[0];
               
            }
            return state;
        }

        /// <summary>
        /// Records checkbox 0 in channelarray and repacks all 12 flags into enablechannel, flag j
        /// at bit j; ech1–ech11 do the same for their boxes. Example: only boxes 0 and 3 checked
        /// gives 0x009. The mask is only stored here, and wyslijdane sends it.
        /// </summary>
        private void ech0(object sender, RoutedEventArgs e)
        {
            enablechannel=0;
            if (ch0.IsChecked == true)
                channelarray[0] = 0x01;
            else channelarray[0] = 0x00;
            // The mask is rebuilt from all 12 flags, so one call reflects every flag set so far,
            // not just this box.
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);

        }
        private void ech1(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch1.IsChecked == true)
                channelarray[1] = 0x01;
            else channelarray[1] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);

        }
        private void ech2(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch2.IsChecked == true)
                channelarray[2] = 0x01;
            else channelarray[2] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);
        }
        private void ech3(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch3.IsChecked == true)
                channelarray[3] = 0x01;
            else channelarray[3] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);
        }
        private void ech4(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch4.IsChecked == true)
                channelarray[4] = 0x01;
            else channelarray[4] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);
        }
        private void ech5(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch5.IsChecked == true)
                channelarray[5] = 0x01;
            else channelarray[5] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);
        }
        private void ech6(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch6.IsChecked == true)
                channelarray[6] = 0x01;
            else channelarray[6] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);

        }
        private void ech7(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch7.IsChecked == true)
                channelarray[7] = 0x01;
            else channelarray[7] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);

        }
        private void ech8(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch8.IsChecked == true)
                channelarray[8] = 0x01;
            else channelarray[8] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);

        }
        private void ech9(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch9.IsChecked == true)
                channelarray[9] = 0x01;
            else channelarray[9] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);
        }
        private void ech10(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch10.IsChecked == true)
                channelarray[10] = 0x01;
            else channelarray[10] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);
        }
        /// <summary>
        /// Box 11 sets bit 11, the top bit of the mask, which reaches register 0x51 as 0x08.
        /// </summary>
        private void ech11(object sender, RoutedEventArgs e)
        {
            enablechannel = 0;
            if (ch11.IsChecked == true)
                channelarray[11] = 0x01;
            else channelarray[11] = 0x00;
            enablechannel = (channelarray[11] << 11) | (channelarray[10] << 10) | (channelarray[9] << 9) | (channelarray[8] << 8) |
                            (channelarray[7] << 7) | (channelarray[6] << 6) | (channelarray[5] << 5) | (channelarray[4] << 4) |
                            (channelarray[3] << 3) | (channelarray[2] << 2) | (channelarray[1] << 1) | (channelarray[0]);
        }

        /// <summary>
        /// Copies iconf into its 12 boxes. The constructor calls it to show the defaults of 63, and
        /// each assignment runs the matching conf handler, which finds the value in range.
        /// </summary>
        public void showiconf()
        {
            iconf0.Text = Convert.ToString(iconf[0]);
            iconf1.Text = Convert.ToString(iconf[1]);
            iconf2.Text = Convert.ToString(iconf[2]);
            iconf3.Text = Convert.ToString(iconf[3]);
            iconf4.Text = Convert.ToString(iconf[4]);
            iconf5.Text = Convert.ToString(iconf[5]);
            iconf6.Text = Convert.ToString(iconf[6]);
            iconf7.Text = Convert.ToString(iconf[7]);
            iconf8.Text = Convert.ToString(iconf[8]);
            iconf9.Text = Convert.ToString(iconf[9]);
            iconf10.Text = Convert.ToString(iconf[10]);
            iconf11.Text = Convert.ToString(iconf[11]);
        }

        /// <summary>
        /// Reads 40 registers one by one: 0x80–0x8B into eepia, 0xA0–0xAB into eeppa, 0xC0–0xCE
        /// into eepma and 0xCF into eepcrc. It shows them, then unlocks the boxes and Program. At
        /// 60 ms per readdata, the UI thread is held for at least 2.4 s, and a read that fails its
        /// check shows 0.
        /// </summary>
        private void odczytaj(object sender, RoutedEventArgs e)
        {
            // Register 0x80 + j lands in eepia[j], e.g. 0x85 in eepia[5].
            for (int j = 0; j < 12; j++)
                eepia[j] = readdata(adres1, (byte)(0x80 + j));
            ei0.Text = Convert.ToString(eepia[0]);
            ei1.Text = Convert.ToString(eepia[1]);
            ei2.Text = Convert.ToString(eepia[2]);
            ei3.Text = Convert.ToString(eepia[3]);
            ei4.Text = Convert.ToString(eepia[4]);
            ei5.Text = Convert.ToString(eepia[5]);
            ei6.Text = Convert.ToString(eepia[6]);
            ei7.Text = Convert.ToString(eepia[7]);
            ei8.Text = Convert.ToString(eepia[8]);
            ei9.Text = Convert.ToString(eepia[9]);
            ei10.Text = Convert.ToString(eepia[10]);
            ei11.Text = Convert.ToString(eepia[11]);

            // Register 0xA0 + j lands in eeppa[j].
            for (int j = 0; j < 12; j++)
                eeppa[j] = readdata(adres1, (byte)(0xA0 + j));
            ep0.Text = Convert.ToString(eeppa[0]);
            ep1.Text = Convert.ToString(eeppa[1]);
            ep2.Text = Convert.ToString(eeppa[2]);
            ep3.Text = Convert.ToString(eeppa[3]);
            ep4.Text = Convert.ToString(eeppa[4]);
            ep5.Text = Convert.ToString(eeppa[5]);
            ep6.Text = Convert.ToString(eeppa[6]);
            ep7.Text = Convert.ToString(eeppa[7]);
            ep8.Text = Convert.ToString(eeppa[8]);
            ep9.Text = Convert.ToString(eeppa[9]);
            ep10.Text = Convert.ToString(eeppa[10]);
            ep11.Text = Convert.ToString(eeppa[11]);

            // Fifteen reads cover 0xC0–0xCE, but only eepma[0]–[11] are shown below; 0xCF is read
            // separately.
            for (int j = 0; j < 15; j++)
                eepma[j] = readdata(adres1, (byte)(0xC0 + j));
            em0.Text = Convert.ToString(eepma[0]);
            em1.Text = Convert.ToString(eepma[1]);
            em2.Text = Convert.ToString(eepma[2]);
            em3.Text = Convert.ToString(eepma[3]);
            em4.Text = Convert.ToString(eepma[4]);
            em5.Text = Convert.ToString(eepma[5]);
            em6.Text = Convert.ToString(eepma[6]);
            em7.Text = Convert.ToString(eepma[7]);
            em8.Text = Convert.ToString(eepma[8]);
            em9.Text = Convert.ToString(eepma[9]);
            em10.Text = Convert.ToString(eepma[10]);
            em11.Text = Convert.ToString(eepma[11]);

            // 0xCF goes into eepcrc and em15 rather than into an eepma slot.
            eepcrc = readdata(adres1, 0xCF);
            em15.Text = Convert.ToString(eepcrc);

            // Editing and Program become available only after a read, so programeep writes back
            // values that a read filled in.
            enabdisabcells (true);
            Program.IsEnabled = true;

        }

        /// <summary>
        /// Copies pwmconf into its 12 boxes; the constructor calls it to show the defaults of 255.
        /// </summary>
        public void showpwmconf()
        {
            pwm0.Text = Convert.ToString(pwmconf[0]);
            pwm1.Text = Convert.ToString(pwmconf[1]);
            pwm2.Text = Convert.ToString(pwmconf[2]);
            pwm3.Text = Convert.ToString(pwmconf[3]);
            pwm4.Text = Convert.ToString(pwmconf[4]);
            pwm5.Text = Convert.ToString(pwmconf[5]);
            pwm6.Text = Convert.ToString(pwmconf[6]);
            pwm7.Text = Convert.ToString(pwmconf[7]);
            pwm8.Text = Convert.ToString(pwmconf[8]);
            pwm9.Text = Convert.ToString(pwmconf[9]);
            pwm10.Text = Convert.ToString(pwmconf[10]);
            pwm11.Text = Convert.ToString(pwmconf[11]);
        }

        /// <summary>
        /// Caps the edited value of register 0x80 at 255 and stores it in eepia[0]. An empty box
        /// counts as 0, and unparsable text keeps the old value. A lone "-" stays in the box and
        /// leaves eepia[0] as it was. eti1–eti11 do the same for eepia[1]–[11], registers
        /// 0x81–0x8B.
        /// </summary>
        private void eti0(object sender, TextChangedEventArgs e)
        {
            string value = ei0.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                // An Int16 holds the parsed number, so values up to 32767 reach the clamp, e.g.
                // 999 becomes 255.
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[0];
                if (tempint > 255)
                    tempint = 255;
                eepia[0] = (byte)tempint;
                ei0.Text = Convert.ToString(eepia[0]);
            }
        }
        private void eti1(object sender, TextChangedEventArgs e)
        {
            string value = ei1.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[1];
                if (tempint > 255)
                    tempint = 255;
                eepia[1] = (byte)tempint;
                ei1.Text = Convert.ToString(eepia[1]);
            }
        }
        private void eti2(object sender, TextChangedEventArgs e)
        {
            string value = ei2.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[2];
                if (tempint > 255)
                    tempint = 255;
                eepia[2] = (byte)tempint;
                ei2.Text = Convert.ToString(eepia[2]);
            }
        }
        private void eti3(object sender, TextChangedEventArgs e)
        {
            string value = ei3.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[3];
                if (tempint > 255)
                    tempint = 255;
                eepia[3] = (byte)tempint;
                ei3.Text = Convert.ToString(eepia[3]);
            }
        }
        private void eti4(object sender, TextChangedEventArgs e)
        {
            string value = ei4.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[4];
                if (tempint > 255)
                    tempint = 255;
                eepia[4] = (byte)tempint;
                ei4.Text = Convert.ToString(eepia[4]);
            }
        }
        private void eti5(object sender, TextChangedEventArgs e)
        {
            string value = ei5.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[5];
                if (tempint > 255)
                    tempint = 255;
                eepia[5] = (byte)tempint;
                ei5.Text = Convert.ToString(eepia[5]);
            }
        }
        private void eti6(object sender, TextChangedEventArgs e)
        {
            string value = ei6.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[6];
                if (tempint > 255)
                    tempint = 255;
                eepia[6] = (byte)tempint;
                ei6.Text = Convert.ToString(eepia[6]);
            }
        }
        private void eti7(object sender, TextChangedEventArgs e)
        {
            string value = ei7.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[7];
                if (tempint > 255)
                    tempint = 255;
                eepia[7] = (byte)tempint;
                ei7.Text = Convert.ToString(eepia[7]);
            }
        }
        private void eti8(object sender, TextChangedEventArgs e)
        {
            string value = ei8.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[8];
                if (tempint > 255)
                    tempint = 255;
                eepia[8] = (byte)tempint;
                ei8.Text = Convert.ToString(eepia[8]);
            }
        }
        private void eti9(object sender, TextChangedEventArgs e)
        {
            string value = ei9.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[9];
                if (tempint > 255)
                    tempint = 255;
                eepia[9] = (byte)tempint;
                ei9.Text = Convert.ToString(eepia[9]);
            }
        }
        private void eti10(object sender, TextChangedEventArgs e)
        {
            string value = ei10.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[10];
                if (tempint > 255)
                    tempint = 255;
                eepia[10] = (byte)tempint;
                ei10.Text = Convert.ToString(eepia[10]);
            }
        }
        private void eti11(object sender, TextChangedEventArgs e)
        {
            string value = ei11.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepia[11];
                if (tempint > 255)
                    tempint = 255;
                eepia[11] = (byte)tempint;
                ei11.Text = Convert.ToString(eepia[11]);
            }
        }
        /// <summary>
        /// Same rule as eti0 for eeppa[0], which programeep writes to 0xA0; etp1–etp11 cover
        /// 0xA1–0xAB.
        /// </summary>
        private void etp0(object sender, TextChangedEventArgs e)
        {
            string value = ep0.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[0];
                if (tempint > 255)
                    tempint = 255;
                eeppa[0] = (byte)tempint;
                ep0.Text = Convert.ToString(eeppa[0]);
            }
        }
        private void etp1(object sender, TextChangedEventArgs e)
        {
            string value = ep1.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[1];
                if (tempint > 255)
                    tempint = 255;
                eeppa[1] = (byte)tempint;
                ep1.Text = Convert.ToString(eeppa[1]);
            }
        }
        private void etp2(object sender, TextChangedEventArgs e)
        {
            string value = ep2.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[2];
                if (tempint > 255)
                    tempint = 255;
                eeppa[2] = (byte)tempint;
                ep2.Text = Convert.ToString(eeppa[2]);
            }
        }
        private void etp3(object sender, TextChangedEventArgs e)
        {
            string value = ep3.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[3];
                if (tempint > 255)
                    tempint = 255;
                eeppa[3] = (byte)tempint;
                ep3.Text = Convert.ToString(eeppa[3]);
            }
        }
        private void etp4(object sender, TextChangedEventArgs e)
        {
            string value = ep4.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[4];
                if (tempint > 255)
                    tempint = 255;
                eeppa[4] = (byte)tempint;
                ep4.Text = Convert.ToString(eeppa[4]);
            }
        }
        private void etp5(object sender, TextChangedEventArgs e)
        {
            string value = ep5.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[5];
                if (tempint > 255)
                    tempint = 255;
                eeppa[5] = (byte)tempint;
                ep5.Text = Convert.ToString(eeppa[5]);
            }
        }
        private void etp6(object sender, TextChangedEventArgs e)
        {
            string value = ep6.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[6];
                if (tempint > 255)
                    tempint = 255;
                eeppa[6] = (byte)tempint;
                ep6.Text = Convert.ToString(eeppa[6]);
            }
        }
        private void etp7 (object sender, TextChangedEventArgs e)
        {
            string value = ep7.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[7];
                if (tempint > 255)
                    tempint = 255;
                eeppa[7] = (byte)tempint;
                ep7.Text = Convert.ToString(eeppa[7]);
            }
        }
        private void etp8(object sender, TextChangedEventArgs e)
        {
            string value = ep8.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[8];
                if (tempint > 255)
                    tempint = 255;
                eeppa[8] = (byte)tempint; 
                ep8.Text = Convert.ToString(eeppa[8]);
            }
        }
        private void etp9(object sender, TextChangedEventArgs e)
        {
            string value = ep9.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[9];
                if (tempint > 255)
                    tempint = 255;
                eeppa[9] = (byte)tempint;
                ep9.Text = Convert.ToString(eeppa[9]);
            }
        }
        private void etp10(object sender, TextChangedEventArgs e)
        {
            string value = ep10.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[10];
                if (tempint > 255)
                    tempint = 255;
                eeppa[10] = (byte)tempint;
                ep10.Text = Convert.ToString(eeppa[10]);
            }
        }
        private void etp11(object sender, TextChangedEventArgs e)
        {
            string value = ep11.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eeppa[11];
                if (tempint > 255)
                    tempint = 255;
                eeppa[11] = (byte)tempint;
                ep11.Text = Convert.ToString(eeppa[11]);
            }
        }
        /// <summary>
        /// Same rule as eti0 for eepma[0], which programeep writes to 0xC0; etm1–etm11 cover
        /// 0xC1–0xCB. Only odczytaj sets eepma[12]–[14].
        /// </summary>
        private void etm0(object sender, TextChangedEventArgs e)
        {
            string value = em0.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[0];
                if (tempint > 255)
                    tempint = 255;
                eepma[0] = (byte)tempint;
                em0.Text = Convert.ToString(eepma[0]);
            }
        }
        private void etm1(object sender, TextChangedEventArgs e)
        {
            string value = em1.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[1];
                if (tempint > 255)
                    tempint = 255;
                eepma[1] = (byte)tempint;
                em1.Text = Convert.ToString(eepma[1]);
            }
        }
        private void etm2(object sender, TextChangedEventArgs e)
        {
            string value = em2.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[2];
                if (tempint > 255)
                    tempint = 255;
                eepma[2] = (byte)tempint;
                em2.Text = Convert.ToString(eepma[2]);
            }
        }
        private void etm3(object sender, TextChangedEventArgs e)
        {
            string value = em3.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[3];
                if (tempint > 255)
                    tempint = 255;
                eepma[3] = (byte)tempint;
                em3.Text = Convert.ToString(eepma[3]);
            }
        }
        private void etm4(object sender, TextChangedEventArgs e)
        {
            string value = em4.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[4];
                if (tempint > 255)
                    tempint = 255;
                eepma[4] = (byte)tempint;
                em4.Text = Convert.ToString(eepma[4]);
            }
        }
        private void etm5(object sender, TextChangedEventArgs e)
        {
            string value = em5.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[5];
                if (tempint > 255)
                    tempint = 255;
                eepma[5] = (byte)tempint;
                em5.Text = Convert.ToString(eepma[5]);
            }
        }
        private void etm6(object sender, TextChangedEventArgs e)
        {
            string value = em6.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[6];
                if (tempint > 255)
                    tempint = 255;
                eepma[6] = (byte)tempint;
                em6.Text = Convert.ToString(eepma[6]);
            }
        }
        private void etm7(object sender, TextChangedEventArgs e)
        {
            string value = em7.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[7];
                if (tempint > 255)
                    tempint = 255;
                eepma[7] = (byte)tempint;
                em7.Text = Convert.ToString(eepma[7]);
            }
        }
        private void etm8(object sender, TextChangedEventArgs e)
        {
            string value = em8.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[8];
                if (tempint > 255)
                    tempint = 255;
                eepma[8] = (byte)tempint;
                em8.Text = Convert.ToString(eepma[8]);
            }
        }
        private void etm9(object sender, TextChangedEventArgs e)
        {
            string value = em9.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[9];
                if (tempint > 255)
                    tempint = 255;
                eepma[9] = (byte)tempint;
                em9.Text = Convert.ToString(eepma[9]);
            }
        }
        private void etm10(object sender, TextChangedEventArgs e)
        {
            string value = em10.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[10];
                if (tempint > 255)
                    tempint = 255;
                eepma[10] = (byte)tempint;
                em10.Text = Convert.ToString(eepma[10]);
            }
        }
        private void etm11(object sender, TextChangedEventArgs e)
        {
            string value = em11.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepma[11];
                if (tempint > 255)
                    tempint = 255;
                eepma[11] = (byte)tempint;
                em11.Text = Convert.ToString(eepma[11]);
            }
        }

        /// <summary>
        /// Edits eepcrc through em15 by the same rule. programeep sends its own computed CRC to
        /// 0xCF, so a value typed here is not written.
        /// </summary>
        private void etm15(object sender, TextChangedEventArgs e)
        {
            string value = em15.Text;
            if (value == "")
                value = "0";
            if (value != "-")
            {
                Int16 tempint = Int16.TryParse(value, out Int16 parsed) ? parsed : eepcrc;
                if (tempint > 255)
                    tempint = 255;
                eepcrc = (byte)tempint;
                em15.Text = Convert.ToString(eepcrc);
            }
        }

        /// <summary>
        /// Writes the edited register images and then their CRC in two bursts, each of which sends
        /// the same six 0x65 values and 0x63 = 0x01, sets 0x62 to 0x80, writes its registers, sends
        /// 0x64 = 0x04, waits 500 ms and sets 0x62 back to 0x00. Only the first burst is preceded
        /// by 0x61 = 0. The first burst covers 0x80–0x8B, 0xA0–0xAB and 0xC0–0xCB; the second
        /// writes only 0xCF. With 58 frames at 10 ms and two 500 ms waits, the UI thread is held
        /// for about 1.6 s.
        /// </summary>
        private void programeep(object sender, RoutedEventArgs e)
        {
            // 39 = 12 + 12 + 15 bytes of eepia, eeppa and eepma.
            byte[] crcin = new byte[39];
            byte tempcrc = 0;
            datatosend(adres1, 0x61, 0x00);

            datatosend(adres1, 0x65, 0x00);
            datatosend(adres1, 0x65, 0x02);
            datatosend(adres1, 0x65, 0x01);
            datatosend(adres1, 0x65, 0x09);
            datatosend(adres1, 0x65, 0x02);
            datatosend(adres1, 0x65, 0x09);
            datatosend(adres1, 0x63, 0x01);

            datatosend(adres1, 0x62, 0x80);
            // For j from 0 to 11, eepia[j] goes to 0x80 + j, eeppa[j] to 0xA0 + j and eepma[j] to
            // 0xC0 + j.
            for (int j = 0; j < 12; j++)
                datatosend(adres1, (byte)(0x80 + j), eepia[j]);
            for (int j = 0; j < 12; j++)
                datatosend(adres1, (byte)(0xA0 + j), eeppa[j]);
            for (int j = 0; j < 12; j++)
                datatosend(adres1, (byte)(0xC0 + j), eepma[j]);
            datatosend(adres1, 0x64, 0x04);

            Thread.Sleep(500);

            datatosend(adres1, 0x62, 0x00);

            // The CRC input is eepia, eeppa and eepma in that order. It includes eepma[12]–[14],
            // which the first burst does not write.
            for (int j = 0; j < 12; j++) 
                crcin[j] = eepia[j];
            for (int j = 0; j < 12; j++)
                crcin[j+12] = eeppa[j];
            for (int j = 0; j < 15; j++)
                crcin[j+24] = eepma[j];

            // As with the frame CRCs, the bytes are bit-reversed first and the CRC starts from
            // 0xFF; both steps change only the local crcin.
            Reflect8(crcin, 39);
            tempcrc = CRCcalculator(crcin,  0xFF);

            // The second burst repeats the same preamble before its single register write.
            datatosend(adres1, 0x65, 0x00);
            datatosend(adres1, 0x65, 0x02);
            datatosend(adres1, 0x65, 0x01);
            datatosend(adres1, 0x65, 0x09);
            datatosend(adres1, 0x65, 0x02);
            datatosend(adres1, 0x65, 0x09);
            datatosend(adres1, 0x63, 0x01);

            datatosend(adres1, 0x62, 0x80);
            // 0xCF gets the CRC just computed, not eepcrc.
            datatosend(adres1, 0xCF, tempcrc);
            datatosend(adres1, 0x64, 0x04);

            Thread.Sleep(500);

            datatosend(adres1, 0x62, 0x00);
        }

        /// <summary>
        /// Sets all 37 EEPROM boxes (ei0–ei11, ep0–ep11, em0–em11 and em15) to one state. It is
        /// false at startup and on disconnect, and true after odczytaj.
        /// </summary>
        public void enabdisabcells(bool tf)
        {
            ei0.IsEnabled = tf;
            ei1.IsEnabled = tf;
            ei2.IsEnabled = tf;
            ei3.IsEnabled = tf;
            ei4.IsEnabled = tf;
            ei5.IsEnabled = tf;
            ei6.IsEnabled = tf;
            ei7.IsEnabled = tf;
            ei8.IsEnabled = tf;
            ei9.IsEnabled = tf;
            ei10.IsEnabled = tf;
            ei11.IsEnabled = tf;

            ep0.IsEnabled = tf;
            ep1.IsEnabled = tf;
            ep2.IsEnabled = tf;
            ep3.IsEnabled = tf;
            ep4.IsEnabled = tf;
            ep5.IsEnabled = tf;
            ep6.IsEnabled = tf;
            ep7.IsEnabled = tf;
            ep8.IsEnabled = tf;
            ep9.IsEnabled = tf;
            ep10.IsEnabled = tf;
            ep11.IsEnabled = tf;

            em0.IsEnabled = tf;
            em1.IsEnabled = tf;
            em2.IsEnabled = tf;
            em3.IsEnabled = tf;
            em4.IsEnabled = tf;
            em5.IsEnabled = tf;
            em6.IsEnabled = tf;
            em7.IsEnabled = tf;
            em8.IsEnabled = tf;
            em9.IsEnabled = tf;
            em10.IsEnabled = tf;
            em11.IsEnabled = tf;

            em15.IsEnabled = tf;

        }

        /// <summary>
        /// Sends 0x61 = 0 and then writes 4 to register 0x60, which sets bit 2 and clears every
        /// other bit of 0x60.
        /// </summary>
        private void normalclick(object sender, RoutedEventArgs e)
        {
            datatosend(adres1, 0x61, 0x00);
            datatosend(adres1, 0x60, 4);

        }

        /// <summary>
        /// Reads register 0x60, clears bit 2, sets bit 5, and writes the result back after 0x61 =
        /// 0, keeping the other bits. Example: a read of 0x07 gives 0x03, which is sent as 0x23. A
        /// failed read returns 0, so 0x20 is sent.
        /// </summary>
        private void failclick(object sender, RoutedEventArgs e)
        {
            byte temp1 = readdata(adres1, 0x60);
            temp1 = (byte)(temp1 & ~0x04);
            datatosend(adres1, 0x61, 0x00);
            datatosend(adres1, 0x60,(byte)(temp1 | 32));
        }

        /// <summary>
        /// Runs on a serial-port worker thread, not the UI thread. Each event appends all pending
        /// bytes at receivecount, so a reply split over several events stays whole. More than 300
        /// bytes since readdata's last reset would make Read throw.
        /// </summary>
        public void ReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // BytesToRead is read once per event, so bytes that arrive during Read are picked up
            // by a later event.
            lock (receivetps)
                receivecount += _serialPort.Read(receivetps, receivecount, _serialPort.BytesToRead);
        }
    }
}
