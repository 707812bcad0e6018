/*
 * Reads a file of hexadecimal text and turns each pair of characters into one byte. It then sends
 * the bytes over a serial port in length-prefixed blocks and waits for a one-byte reply after each
 * block. The constructor sets 2-second read and write timeouts, so a silent device raises
 * TimeoutException, which the send loop turns into a resend of the same block. Port, baud rate and
 * file are stored by the three-argument constructor and used only when SendProgram runs.
 * SendProgram opens the port, uses it and closes it within that one call.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace AtmelLoader
{
    public class AtmelProgrammer
    {
        private string FileName { get; set; }
        private int BaudRate { get; set; }
        private string PortName { get; set; }
        /// <summary>
        /// A failing block may be resent this many times after its first try, so it gets up to six
        /// attempts; the counter is reset after every accepted block.
        /// </summary>
        private const int MAX_ATTEMPTS = 5;

        DateTime StartTime;

        private SerialPort m_com;

        /// <summary>
        /// Serves as a cursor twice: into the decoded buffer while parsing, then as the start of
        /// the current block while sending.
        /// </summary>
        private int offset;
        private FileInfo MyFile;
        private FileStream _fstr;
        private byte[] _data;

        /// <summary>
        /// Holds the decoded byte count during parsing, then the size of the current block during
        /// sending.
        /// </summary>
        private int length;

        private int Retry;
        private int Progress;

        public AtmelProgrammer()
        {
            FileName = "";
            BaudRate = 0;
            PortName = "";
            m_com = new SerialPort();
            m_com.WriteTimeout = 2000;
            m_com.ReadTimeout = 2000;
        }

        public AtmelProgrammer(string _port, int _baud, string _file)
            : this()
        {
            FileName = _file;
            BaudRate = _baud;
            PortName = _port;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SendProgram()
        {
            m_com.PortName = PortName;
            m_com.BaudRate = BaudRate;
            MyFile = new FileInfo(FileName);
            m_com.Open();

            _fstr = MyFile.OpenRead();

            offset = 0;

            // The buffer is sized before the odd-length check; an odd file returns early without
            // using it.
            _data = new byte[_fstr.Length / 2];
            if (_fstr.Length % 2 != 0)
            {
                Console.Error.WriteLine("Die Datei hat eine ungerade Länge");
                _fstr.Close();
                m_com.Close();
                return;
            }

            length = (int)_fstr.Length / 2;

            int value;

            // Each pass reads two characters as the high and low nibble: codes at or above 'A'
            // subtract 55, others subtract 48, so "3F" gives 3 and 15 and stores 0x3F.
            while (offset < length)
            {
                value = _fstr.ReadByte();
                if (value >= 65)
                    value = value - 55;
                else
                    value = value - 48;

                _data[offset] = (byte)(value << 4);

                value = _fstr.ReadByte();
                if (value >= 65)
                    value = value - 55;
                else
                    value = value - 48;

                _data[offset] |= (byte)value;
                offset++;
            }

            _fstr.Close();

            offset = 0;
            Progress = 0;

            StartTime = DateTime.Now;

            Retry = MAX_ATTEMPTS;

            while (offset < _data.Length)
            {
                // Each block begins with a big-endian two-byte length that excludes those two
                // bytes, so a header of 0x00 0x10 sends 18 bytes in all.
                length = ((_data[offset] << 8) | _data[offset + 1]) + 2;
                int res;
                try
                {
                    m_com.Write(_data, offset, length);
                    res = m_com.ReadByte();
                }
                catch (TimeoutException)
                {
                    if (Retry <= 0)
                    {
                        m_com.Close();
                        Console.Error.WriteLine("\nTimeout");
                        return;
                    }
                    Retry--;
                    continue;
                }
                catch (Exception)
                {
                    m_com.Close();
                    Console.Error.WriteLine("\nFehler beim lesen der Datei");
                    return;
                }

                // Only a reply of 17 counts as accepted; any other byte leaves offset unchanged,
                // so the same block is sent again.
                if (res == 17)
                {
                    // Progress is kept in hundredths of a percent: at offset 500 of 1000 bytes it
                    // is 5001, printed as 50.01. A line is printed only when this value changes.
                    int progress = ((10000 * offset) / _data.Length) + 1;
                    if (Progress != progress)
                    {
                        Progress = progress;
                        Console.Out.WriteLine(String.Format("Flashing... {0}%", (Progress / 100F)));
                    }

                    Retry = MAX_ATTEMPTS;

                    // Pauses after each accepted block before the next write, longer at 115200
                    // baud.
                    if (BaudRate == 115200)
                        Thread.Sleep(50);
                    else
                        Thread.Sleep(5);

                    offset += length;
                }
                else
                {
                    if (Retry <= 0)
                    {
                        Console.Error.WriteLine("\nFehler beim schreiben auf den Controller");
                        m_com.Close();
                        return;
                    }
                    Retry--;
                }
            }

            DateTime FinishTime = DateTime.Now;
            TimeSpan Duration = FinishTime - StartTime;
            Console.WriteLine(String.Format("Flashing Done in {0} s", (int)Duration.TotalSeconds));

            m_com.Close();
        }
    }
}
