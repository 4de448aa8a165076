/*
 * Line-oriented serial-port access for an AT modem. Constructing an instance opens the port,
 * publishing the result both to the shared ATDriverIF.state and to the NewRS232State event. The
 * write methods send raw bytes or 8-bit-truncated string characters. The read methods pull bytes
 * one at a time and return one CR-terminated line, or a lone '>' prompt. Failures are logged and
 * raised through RS232RxTxErrorDetected, and the receive position and buffer are static, so all
 * instances share them.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace AT_ModemDriver
{
    /// <summary>
    /// RS232 Communication class.
    /// </summary>
    internal class RS232 : IDisposable
    {
        /// <summary>
        /// Current RS232 state.
        /// </summary>
        public event EventHandler<RS232StateEventArgs> NewRS232State;

        /// <summary>
        /// Error detection during RS232 Tx and/or Rx operations.
        /// </summary>
        public event EventHandler<RS232RxTxErrorEventArgs> RS232RxTxErrorDetected;

        private void OnNewRS232State(RS232StateEventArgs EvA)
        {
            EventHandler<RS232StateEventArgs> handler = NewRS232State;
            handler?.Invoke(this, EvA);
        }

        /// <summary>
        /// Write position of the line being received; it survives between calls, so a line cut off
        /// by a read timeout is continued by the next call.
        /// </summary>
        private static int atrx_index;
        /// <summary>
        /// Default receive buffer used by the string read; uart_read may replace it with a new
        /// 512-byte array when a line overflows.
        /// </summary>
        private static byte[] atrx_buf = new byte[512];
        private SerialPort rs232;

        internal RS232(string portName)
        {
            // A failure to create the port is only logged and raised here; rs232 stays null, so
            // later calls on this instance will throw.
            try
            {
                rs232 = new SerialPort(portName);
            }
            catch (Exception caughtException)
            {
                OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, false));
                return;
            }
            // ReadByte waits at most 80 ms per byte, which bounds how long uart_read blocks when
            // the modem is silent.
            rs232.ReadTimeout = 80;
            Open();
        }

        internal RS232(string portName, int Baudrate)
        {
            rs232 = new SerialPort(portName, Baudrate);
            rs232.ReadTimeout = 80;
            Open();
        }

        /// <summary>
        /// Logs the exception before notifying subscribers; ErrorDuringRead only chooses the label
        /// uart_read() or uart_write() in the log entry.
        /// </summary>
        protected void OnRS232RxTxErrorDetected(RS232RxTxErrorEventArgs e)
        {
            LogTracer.RecError(e.CaughtException.Message,
                "OnRS232RxTxErrorDetected() --> " + (e.ErrorDuringRead ? "uart_read()" : "uart_write()"));
            EventHandler<RS232RxTxErrorEventArgs> handler = RS232RxTxErrorDetected;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Does nothing if the port is already open; any open failure is swallowed and reported
        /// only as HW_ComOpenError.
        /// </summary>
        internal void Open()
        {
            if (!rs232.IsOpen)
            {
                try
                {
                    rs232.Open();
                    ATDriverIF.state = ATDriverState.HW_ComOpenOK;
                    OnNewRS232State(new RS232StateEventArgs(ATDriverState.HW_ComOpenOK));
                }
                catch
                {
                    ATDriverIF.state = ATDriverState.HW_ComOpenError;
                    OnNewRS232State(new RS232StateEventArgs(ATDriverState.HW_ComOpenError));
                }
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~RS232()
        {
            Dispose(false);
        }

        /// <summary>
        /// Class disposing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the explicit Dispose path releases the port; a finalizer call with disposing false
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (rs232 != null)
                {
                    try
                    {
                        rs232.Close();
                        rs232.Dispose();
                    }
                    catch
                    {
                        LogTracer.RecError("Exception while closing/disposing RS232.", "RS232::Dispose()");
                    }

                    // Finalization is suppressed only when a port existed; if construction failed,
                    // the finalizer still runs but has no effect.
                    GC.SuppressFinalize(this);
                }
            }
        }

        /// <summary>
        /// Close the port
        /// </summary>
        /// <returns>
        /// RS232Error
        /// </returns>
        internal RS232Error Close()
        {
            // Closing does not dispose the port, so Open can reopen it later.
            try
            {
                rs232.Close();
            }
            catch
            {
                return RS232Error.CantClose;
            }
            return RS232Error.Ok;
        }

        /// <summary>
        /// Write a char vector on the port.
        /// </summary>
        /// <param name="buf_write">Char vector buffer.</param>
        /// <returns>
        /// RS232Error
        /// </returns>
        internal RS232Error uart_write(byte[] buf_write)
        {
            RS232Error ret = RS232Error.Ok;

            try
            {
                // Every failure below is handled the same way: try to reopen the port, raise the
                // error event marked as a write, and return WriteError. The data is not resent.
                rs232.Write(buf_write, 0, buf_write.Length);
            }
            catch (InvalidOperationException caughtException)
            {
                Open();
                OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, false));
                ret = RS232Error.WriteError;
            }
            catch (ArgumentException caughtException)
            {
                Open();
                OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, false));
                ret = RS232Error.WriteError;
            }
            catch (TimeoutException caughtException)
            {
                Open();
                OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, false));
                ret = RS232Error.WriteError;
            }
            catch (UnauthorizedAccessException caughtException)
            {
                Open();
                OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, false));
                ret = RS232Error.WriteError;
            }
            catch (Exception caughtException)
            {
                Open();
                OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, false));
                ret = RS232Error.WriteError;
            }

            return ret;
        }

        /// <summary>
        /// Write a char stream on the port.
        /// </summary>
        /// <param name="buf_write">Char stream buffer.</param>
        /// <returns>
        /// RS232Error
        /// </returns>
        internal RS232Error uart_write(string buf_write)
        {
            // Null or empty input is treated as a successful write of nothing.
            if ((null == buf_write) || (0 == buf_write.Length))
                return RS232Error.Ok;

            byte[] arr = new byte[buf_write.Length];
            // Each character becomes one byte holding its low 8 bits, so characters above 255 are
            // sent altered.
            arr = string2ByteArray(buf_write);
            LogTracer.RecInfo("uart_write: " + buf_write);
            if (RS232Error.Ok == uart_write(arr))
                return RS232Error.Ok;

            return RS232Error.WriteError;
        }

        /// <summary>
        /// Read from RS232.
        /// </summary>
        /// <param name="buf_read">Receive array.</param>
        /// <returns>
        /// Number of chars in the array or 0 in case of errors.
        /// </returns>
        internal int uart_read(ref byte[] buf_read)
        {
            // Stays 0 unless a CR or prompt ends the read, so a return of 0 means error, timeout,
            // end of stream or an empty line.
            int buf_read_size = 0;
            int data;

            while (true)
            {
                try
                {
                    data = rs232.ReadByte();
                }
                catch (InvalidOperationException caughtException)
                {
                    OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, true));
                    return 0;
                }
                catch (System.IO.IOException caughtException)
                {
                    OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, true));
                    return 0;
                }
                catch (TimeoutException)
                {
                    // A timeout is not reported as an error; atrx_index keeps its value, so bytes
                    // already stored stay part of the current line.
                    return 0;
                }
                catch (UnauthorizedAccessException caughtException)
                {
                    OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, true));
                    return 0;
                }
                catch (Exception caughtException)
                {
                    OnRS232RxTxErrorDetected(new RS232RxTxErrorEventArgs(caughtException, true));
                    return 0;
                }

                if (data < 0)
                    break;

                // CR ends a line: the text is zero-terminated and its length returned. For
                // "OK\r\n" this call returns 2 with "OK" in the buffer, and the LF is skipped on
                // the next call.
                if (data == 0x0D)
                {
                    buf_read[atrx_index] = 0;
                    buf_read_size = atrx_index;
                    atrx_index = 0;
                    break;
                }

                if (data == 0x0A)
                {
                    continue;
                }
                else if (data == '>')
                {
                    // A '>' is returned alone only when it starts a line, for the modem's input
                    // prompt; elsewhere it is stored like any other byte.
                    if (atrx_index == 0)
                    {
                        buf_read[0] = (byte)data;
                        buf_read[1] = 0;
                        buf_read_size = 1;
                        atrx_index = 0;
                        break;
                    }
                }

                buf_read[atrx_index] = (byte)data;

                // Once 511 bytes are collected, the line is discarded by swapping in a fresh
                // 512-byte array, which also replaces the caller's array through ref.
                if (atrx_index >= 511)
                {
                    buf_read = new byte[512];
                    atrx_index = 0;
                }

                atrx_index++;
                // Keeps the partial line zero-terminated after every byte; the buffer must
                // therefore hold at least 512 bytes.
                buf_read[atrx_index] = 0;
            }

            return buf_read_size;
        }

        /// <summary>
        /// Read from RS232.
        /// </summary>
        /// <param name="buf_read">Receive stream.</param>
        /// <returns>
        /// RS232Error
        /// </returns>
        internal RS232Error uart_read(ref string buf_read)
        {
            // Always reads into the shared static buffer, ignoring the caller's array; a zero
            // count, including a blank line, is reported as ReadError.
            int k = uart_read(ref atrx_buf);

            if (k > 0)
            {
                var str = ByteArray2String(atrx_buf);
                buf_read = str;
                return RS232Error.Ok;
            }

            return RS232Error.ReadError;
        }
        
        private byte[] string2ByteArray(string Str)
        {
            char[] arr_str = Str.ToCharArray();
            byte[] arr = new byte[Str.Length];

            for (int i = 0; i < arr_str.Length; i++)
            {
                arr[i] = (byte)arr_str[i];
            }

            return arr;
        }

        /// <summary>
        /// Converts up to the first zero byte, or the whole array if none. Each byte maps to the
        /// char of the same code, so 0x4F 0x4B 0x00 gives "OK".
        /// </summary>
        private string ByteArray2String(byte[] ByteArray)
        {
            int arr_size = 0;

            if (ByteArray.ToList().Contains(0))
            {
                while (0 != ByteArray[arr_size])
                    arr_size++;
            }
            else
            {
                arr_size = ByteArray.Length;
            }

            char[] arr = new char[arr_size];

            for (int i = 0; i < arr_size; i++)
            {
                arr[i] = (char)ByteArray[i];
            }

            var str = new string(arr);
            return str;
        }
    }
}
