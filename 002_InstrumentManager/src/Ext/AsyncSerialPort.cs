using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace InstrumentManager.Ext
{
    /// <summary>	An asynchronous serial port. </summary>
    public static class AsyncSerialPort
    {
        /// <summary>
        /// An extension method that reads asynchronous until the requested number of bytes has been read.
        /// Throws a TimeoutException if a read does not complete within the port's read timeout.
        /// </summary>
        /// <param name="serialPort">	The port. </param>
        /// <param name="count">		Number of bytes to read. </param>
        /// <returns>
        /// A byte array containing the bytes read.
        /// </returns>
        public static async Task<byte[]> ReadAsync(this SerialPort serialPort, int count)
        {
            // completeReadBuffer holds the result; readBuffer takes each partial read and is
            // always refilled from index 0.
            byte[] completeReadBuffer = new byte[count];
            byte[] readBuffer = new byte[count];
            // bytesFailed is the count still outstanding, so a count of 0 returns an empty array
            // without reading.
            int bytesFailed = count;

            while (bytesFailed > 0)
            {
                CancellationTokenSource cts = new CancellationTokenSource();
                // Asking for only the remaining bytes keeps a short read from running past the end
                // of the result.
                var readTask = serialPort.BaseStream.ReadAsync(readBuffer, 0, bytesFailed, cts.Token);
                // The timeout restarts on every pass, so it limits each read, not the whole call.
                var timeoutTask = Task.Delay(serialPort.ReadTimeout, cts.Token);

                if (timeoutTask == await Task.WhenAny(readTask, timeoutTask))
                {
                    cts.Cancel();
                    cts.Dispose();
                    throw new TimeoutException();
                }
                else
                {
                    // Cancelling after the read wins stops the pending delay.
                    cts.Cancel();
                    cts.Dispose();
                    // Each chunk goes after the bytes already held: for count 10, a first read of
                    // 4 fills 0-3 and leaves 6, so the next chunk starts at 4.
                    Array.Copy(readBuffer, 0, completeReadBuffer, count - bytesFailed, readTask.Result);
                    bytesFailed = bytesFailed - readTask.Result;
                }

            }

            return completeReadBuffer;
        }

        /// <summary>   	An extension method that writes asynchronous. </summary>
        /// <param name="serialPort">   The port. </param>
        /// <param name="buffer">   	The bytes to write.</param>
        /// <returns>   	The asynchronous result. </returns>
        public static async Task WriteAsync(this SerialPort serialPort, byte[] buffer)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            var writeTask = serialPort.BaseStream.WriteAsync(buffer, 0, buffer.Length, cts.Token);
            // This write is limited by the port's ReadTimeout.
            var timeoutTask = Task.Delay(serialPort.ReadTimeout, cts.Token);

            if (timeoutTask == await Task.WhenAny(writeTask, timeoutTask))
            {
                cts.Cancel();
                cts.Dispose();
                throw new TimeoutException();
            }
            else
            {
                cts.Cancel();
                cts.Dispose();
                await writeTask;
            }
        }

    }

}
