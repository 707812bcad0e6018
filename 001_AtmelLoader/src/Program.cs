/*
 * Checks the command-line arguments and starts flashing. Exactly five arguments are expected, and
 * "-p" and "-b" each take the next argument as their value. Any other argument becomes the file
 * name, with the last such one winning. The port must appear in the system's serial port list, the
 * baud rate must parse to a nonzero number, and the file must exist. Only then is an
 * AtmelProgrammer built and SendProgram called.
 */
using System;
using System.IO;
using System.IO.Ports;

namespace AtmelLoader
{
    class Program
    {
        static void Main(string[] args)
        {
            new Program().Programmer(args);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void Programmer(string[] args)
        {
            string port = "";
            int baud = 0;
            string input = "";
            bool portFound = false;

            // With any other argument count, only the usage text is printed.
            if (args.Length != 5)
            {
                Console.WriteLine("AtmelLoader v1.5 by DalreRio (2012), licensed under GPL V3");
                Console.WriteLine("usage: atmelloader -p COMPORT -b BR FILE");
                Console.WriteLine("                   -p the COM-Port, -b BR the Baudrate of the Bootloader (38400,57600,115200), FILE the Flashfile");

                return;
            }

            for (int i = 0; i < args.Length; i++)
            {
                if (String.Equals(args[i], "-p"))
                {
                    port = args[i + 1];
                    // Skips the value just used so it is not taken as the file name.
                    i++;
                    continue;
                }

                if (String.Equals(args[i], "-b"))
                {
                    try
                    {
                        // A value that does not parse leaves baud at 0, which the check below
                        // rejects.
                        baud = int.Parse(args[i + 1]);
                    }
                    catch (Exception)
                    {
                    }
                    i++;
                    continue;
                }
                input = args[i];

            }

            string[] comportlist = SerialPort.GetPortNames();
            for (int i = 0; i < comportlist.Length; i++)
            {
                // Requires an exact, case-sensitive match with a name the system reports.
                if (String.Equals(comportlist[i], port))
                {
                    portFound = true;
                    break;
                }
            }

            if (!portFound)
            {
                Console.WriteLine("COM-Port " + port + " wurde nicht gefunden!");
                return;
            }

            if (baud == 0)
            {
                Console.WriteLine("Ungültige Baudrate!");
                return;
            }

            if (File.Exists(input) == false)
            {
                Console.WriteLine("Datei " + input + " konnte nicht geöffnet werden!");
                return;
            }

            AtmelProgrammer programmer_uart = new AtmelProgrammer(port, baud, input);
            programmer_uart.SendProgram();
        }
    }
}
