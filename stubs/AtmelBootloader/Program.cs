// Stand-in for the Atmel serial bootloader device that AtmelLoader flashes.
// usage: AtmelBootloader PORT OUTFILE [--refuse-first | --refuse-always | --silent]
// It opens PORT (one end of a socat pty pair), reads each record (2-byte big-endian length, then
// the payload) and answers one byte: 0x11 accepts the record and appends it to OUTFILE (the flash),
// 0x13 refuses it. --refuse-first refuses the first record once, --refuse-always every record,
// --silent never answers. OUTFILE is created once PORT is open; the device runs until it is stopped.
using System;
using System.IO;
using System.IO.Ports;

namespace AtmelBootloader
{
    class Program
    {
        private const byte ACCEPT = 0x11;
        private const byte REFUSE = 0x13;

        static void Main(string[] args)
        {
            string mode = args.Length > 2 ? args[2] : "";
            bool refused = false;

            SerialPort port = new SerialPort(args[0]);
            port.Open();

            using (FileStream flash = new FileStream(args[1], FileMode.Create, FileAccess.Write))
            {
                while (true)
                {
                    byte[] header = ReadBytes(port, 2);
                    byte[] payload = ReadBytes(port, (header[0] << 8) | header[1]);

                    if (mode == "--silent")
                        continue;

                    if (mode == "--refuse-always" || (mode == "--refuse-first" && !refused))
                    {
                        refused = true;
                        port.Write(new byte[] { REFUSE }, 0, 1);
                        continue;
                    }

                    flash.Write(header, 0, header.Length);
                    flash.Write(payload, 0, payload.Length);
                    flash.Flush();
                    port.Write(new byte[] { ACCEPT }, 0, 1);
                }
            }
        }

        static byte[] ReadBytes(SerialPort port, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
                done += port.Read(buffer, done, count - done);
            return buffer;
        }
    }
}
