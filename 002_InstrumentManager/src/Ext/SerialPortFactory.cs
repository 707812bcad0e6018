/*
 * Builds serial ports configured from the saved application settings, and lists the available port
 * names. CreateSerialPort only sets properties on a new port and never opens it, so opening is
 * left to the caller.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using InstrumentManager.Properties;

namespace InstrumentManager.Ext
{
    public static class SerialPortFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.IO.Ports.SerialPort CreateSerialPort(string PortName)
        {
            System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();

            serialPort.PortName = PortName;
            // "None" and "Even" map directly, and any other stored string falls through to Odd.
            serialPort.Parity = (Settings.Default.SPParity == "None") ? System.IO.Ports.Parity.None : ((Settings.Default.SPParity == "Even") ? System.IO.Ports.Parity.Even : System.IO.Ports.Parity.Odd);
            // Only "2" (as the port settings window stores it) selects two stop bits; anything else gives one.
            serialPort.StopBits = ((Settings.Default.SPStopBit == "2") ? System.IO.Ports.StopBits.Two : System.IO.Ports.StopBits.One);
            // Timeouts are in milliseconds with a 100 ms floor on top of SPDelay, so an SPDelay of
            // 400 gives 500 ms for both read and write.
            serialPort.ReadTimeout = 100 + global::InstrumentManager.Properties.Settings.Default.SPDelay;
            serialPort.WriteTimeout = 100 + global::InstrumentManager.Properties.Settings.Default.SPDelay;
            return serialPort;
        }

        public static string[] GetSerialPorts()
        {
            // Only names that start with "COM" are kept.
            return System.IO.Ports.SerialPort.GetPortNames().Where(s => s.StartsWith("COM")).ToArray();
        }
    }
}
