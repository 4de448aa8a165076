using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.IO;
using System.Threading;

namespace SerialDeviceDetection
{
    /// <summary>
    /// Carries a detected line together with the DetectString of the detector that matched it.
    /// </summary>
    class DevHandlerEventArgs : EventArgs
    {
        public string TypeOfLine { get; set; }
        public string Line { get; set; }

        public DevHandlerEventArgs(string TypeOfLine, string Line)
        {
            this.TypeOfLine = TypeOfLine;
            this.Line = Line;
        }
    }


    /// <summary>
    /// Only one of the two fields is set: the exception for port failures, or the message for a
    /// timeout.
    /// </summary>
    class DevHandlerErrorEventArgs : EventArgs
    {
        public Exception OccuredExcp { get; set; }
        public string message { get; set; }

        public DevHandlerErrorEventArgs(Exception exp)
        {
            OccuredExcp = exp;
        }

        public DevHandlerErrorEventArgs(string message)
        {
            this.message = message;
        }
    }

    /// <summary>
    /// DevHandlerException
    /// </summary>
    class DevHandlerException : Exception
    {
        public DevHandlerException() { }

        public DevHandlerException(string message) : base(message) { }

        public DevHandlerException(string message, Exception innerExcp) : base(message, innerExcp) { }
    }

    /// <summary>
    /// Handels all data that comes from serial device. Orders data in different rows and detects pecifice data in data stream.
    /// </summary>
    class DevHandler
    {
        /// <summary>
        /// If the device sends nothing for longer than this, in milliseconds, the handler treats
        /// the device as gone and stops.
        /// </summary>
        private const int TIMEOUT_MS = 2000;
        
        // device
        private SerialPort ComP;

        // detection properties
        private List<Detector> detectorlist;
        private int ComReadTimeout;
        private string ComNewLineString;
        private int ComPReadBufferSize;

        // flags and thread for detection
        private Thread DetectThread;
        private bool running;

        // tracing
        private DevHandlerCOMStatus ComStatus;
        private TextWriter tracewriter;
        /// <summary>
        /// Lets another thread switch the trace writer on, off or to another writer while the read
        /// loop is running.
        /// </summary>
        private object tracing_lock = new Object(); // lock for dynamic trace switch
        internal TextWriter TracingActive
        {
            get
            {
                TextWriter temp = null;
                lock (tracing_lock)
                {
                    temp = tracewriter;
                }
                return temp;
            }
            set 
            {
                lock (tracing_lock)
                {
                    tracewriter = value;
                }
            }
        }

        internal DevHandlerCOMStatus State { get { return ComStatus; } }
        
        /// <summary>
        /// Holds the unfinished tail of the previous read until its newline arrives.
        /// </summary>
        private string lastinput;

        private OnNewError_Dlgt dlgt_OnNewError;

        public DevHandler(SerialPort comport, List<Detector> traceDetectors, int ReadTimeout, string NewLineString, int PortBufferSize)
        {
            // This class does not own the port; it only opens it in Start and closes it when the
            // read thread ends.
            ComP = comport; // just move handle: owner is ComDetector

            detectorlist = traceDetectors;
            ComReadTimeout = ReadTimeout;
            ComNewLineString = NewLineString;
            ComPReadBufferSize = PortBufferSize;
        }

        /// <summary>
        /// callback firing event caller
        /// </summary>
        /// <param name="EvA">eventargs</param>
        private void OnNewLineDetected(DevHandlerEventArgs EvA)
        {
            var tmp = NewLineDetected;

            if (tmp != null)
                tmp(this, EvA);
        }


        /// <summary>
        /// callback firing event caller for error passing to user 
        /// </summary>
        /// <param name="Eva">eventargs</param>
        private void OnNewError(DevHandlerErrorEventArgs Eva)
        {
            var tmp = NewError;

            if (tmp != null)
                tmp(this, Eva);
        }

        /// <summary>
        /// error handling mehtod
        /// </summary>
        /// <param name="EvA"></param>
        private void HandleDetectThreadErrors(DevHandlerErrorEventArgs EvA)
        {
            // The error event runs on a thread-pool thread, so handlers may call Stop,
            // which joins the read thread, without deadlocking it.
            dlgt_OnNewError = OnNewError;

            System.Threading.ThreadPool.QueueUserWorkItem(o => dlgt_OnNewError(EvA));
        }

        /// <summary>
        /// Starts com port scanning with opening the port and detecting thread that will fill detector
        /// </summary>
        internal void Start()
        {
            // start thread
            if (DetectThread == null)
            {
                try
                {
                    PrepareDetectors();
                    // Detectors get the newline setting before the port opens. If opening fails,
                    // no thread is started and the state stays unchanged.
                    PrepareComPort();

                    ComStatus = DevHandlerCOMStatus.PortOpen;
                }
                catch (DevHandlerException ex)
                {
                    throw new DevHandlerException("Communication Error - Port could not be opened", ex); // no "port opened" state
                }

                DetectThread = new Thread(DetectorThread);
                DetectThread.Name = "DetectorThread";

                // The flag is set before the thread starts, so the loop does not exit at once.
                running = true;
                try
                {
                    DetectThread.Start();
                }
                catch (ThreadStateException ex)
                {
                    throw new DevHandlerException("could not start detecting lines from device", ex);
                }
                catch (OutOfMemoryException ex)
                {
                    throw new DevHandlerException("could not start detecting lines from device - Out of Memory", ex);
                }
            }
        }

        /// <summary>
        /// Stops detecting thread alongside with closing port
        /// </summary>
        internal void Stop()
        {
            // Stop blocks until the read loop ends. The loop can run up to one 100 ms sleep and
            // one read before it sees the flag.
            if (DetectThread != null)
            {
                // stop thread: just set flag to end detectorThread
                running = false;

                try
                {
                    // wait for threadend
                    DetectThread.Join();
                }
                catch (ThreadStateException ex)
                {
                    throw new DevHandlerException("could not stop detect thread!", ex);
                }
                catch (ThreadInterruptedException ex)
                {
                    throw new DevHandlerException("could not stop detect thread!", ex);
                }

                // Clearing the thread allows Start to open the port and run the read loop again.
                DetectThread = null;

                Debug.Print("TraceDetector thread has finished");
                //COM Port closing and closed-event firing is handled by termination from detect thread
                //closing occours in thread
                //state is set in thread
            }
        }

        /// <summary>
        /// Method sends data to device
        /// </summary>
        /// <param name="data">data string</param>
        internal void SendToDevice(string data)
        {
            if (ComP != null && ComP.IsOpen)
            {
                try
                {
                    ComP.Write(data);
                }
                catch (InvalidOperationException ex) { throw new DevHandlerException("could not send data", ex); }
                catch (TimeoutException ex) { throw new DevHandlerException("could not send data", ex); }
                catch (IOException ex) { throw new DevHandlerException("could not send data", ex); } // port not there (anymore)
            }
            else
            {
                throw new DevHandlerException("could not sent - comport not there!");
            }
        }

        /// <summary>
        /// prepare com port by opening with prev set settings and open this port
        /// </summary>
        private void PrepareComPort()
        {
            try
            {
                // ReadBufferSize can only be set while the port is closed, so it is set before
                // Open.
                ComP.ReadBufferSize = ComPReadBufferSize;
            }
            catch (ArgumentOutOfRangeException ex) { throw new DevHandlerException("could not set Buffersize", ex); }
            catch (InvalidOperationException ex) { throw new DevHandlerException("could not set Buffersize", ex); }
            catch (IOException ex) { throw new DevHandlerException("could not set Buffersize", ex); } // port not there (anymore)

            try
            {
                ComP.Open();
            }
            catch (InvalidOperationException ex) { throw new DevHandlerException("could not open", ex); }
            catch (ArgumentOutOfRangeException ex) { throw new DevHandlerException("could not open", ex); }
            catch (ArgumentException ex) { throw new DevHandlerException("could not open", ex); }
            catch (IOException ex) { throw new DevHandlerException("could not open", ex); }
            catch (UnauthorizedAccessException ex) { throw new DevHandlerException("could not open", ex); }

            try
            {
                ComP.NewLine = ComNewLineString;

                ComP.ReadTimeout = ComReadTimeout;
            }
            catch (ArgumentOutOfRangeException ex) { throw new DevHandlerException("could not set params", ex); }
            catch (ArgumentException ex) { throw new DevHandlerException("could not set params", ex); }
            catch (IOException ex) { throw new DevHandlerException("could not set params", ex); } // port not there (anymore)
        }

        /// <summary>
        /// "Initialize" detectors with com port settings
        /// </summary>
        private void PrepareDetectors()
        {
            foreach (Detector d in detectorlist)
            {
                d.NewLineString = ComNewLineString;
            }
        }

        /// <summary>
        /// This is the detector detect loop. End raised by doing flag running = false.
        /// </summary>
        private void DetectorThread()
        {
            string str = null; // strRead
            string[] strs = null;

            // The silence timer starts when the thread starts, so a device that never sends
            // triggers the timeout after TIMEOUT_MS.
            var timeout = DateTime.UtcNow;

            // now run
            while (running)
            {
                try
                {
                    str = ComP.ReadExisting();

                    if (str != "")
                        timeout = DateTime.UtcNow;
                }
                catch (TimeoutException){}
                catch (InvalidOperationException ex)
                {
                    HandleComPFailure(ex);
                    break;
                }
                catch (UnauthorizedAccessException ex)
                {
                    HandleComPFailure(ex);
                    break;
                }
                // On Linux, ReadExisting on a port whose device is gone throws OverflowException.
                catch (Exception ex) when (ex is IOException || ex is OverflowException)
                {
                    HandleComPFailure(ex);
                    break;
                }
                
                // A timeout, like a read failure, ends the loop, and the port is closed below.
                if (str == "" && DateTime.UtcNow > timeout.AddMilliseconds(TIMEOUT_MS))
                {
                    HandleComPFailure("serial device timeout");
                    break;
                }

                if (str != "")
                {
                    // Any "\r" is removed and lines are split on "\n", so both CRLF and LF endings
                    // work.
                    str = str.Replace("\r", "");  // cheap cleaning from possible \r's in Line

                    strs = str.Split('\n');

                    // The saved partial line is added to the front of the first piece. For
                    // example, reading "AB" and then "C\nD" gives the lines "ABC" and the saved
                    // tail "D".
                    if (lastinput != null)
                        strs[0] = lastinput + strs[0];

                    // On a complete read, Split leaves a trailing empty string, and the empty
                    // check below skips it for tracing.
                    if (str.EndsWith("\n")) // new Line
                    {
                        lastinput = null;
                    }
                    else // not complete -> read more
                    {
                        lastinput = strs[strs.Length - 1];

                        // The incomplete tail is blanked rather than removed, so detectors still
                        // get one empty line per read.
                        strs[strs.Length - 1] = ""; //Last Entry of Split is incompiete - remove
                    }
                        
                    //write stream to file if tracefile is active
                    foreach (string currentLine in strs)
                    {
                        // TracingActive is read once per line, so the check and the write use the
                        // same writer.
                        TextWriter currentTraceWriter = TracingActive;
                        if (currentTraceWriter != null)   // dynamic activating of tracing
                            try
                            {
                                if (currentLine != "")
                                {
                                    currentTraceWriter.WriteLine(currentLine);
                                }
                            }
                            catch (ObjectDisposedException)
                            { /* nothing to do */ }
                            catch (IOException)
                            { /* nothing to do */ }

                        // search for patterns in this row
                        try
                        {
                            foreach (Detector d in detectorlist)
                            {
                                if (d.Detect(currentLine))
                                {
                                    // Every matching detector raises its own event for the same
                                    // line, in list order.
                                    OnNewLineDetected(new DevHandlerEventArgs(d.DetectString, d.PrepareLine(currentLine)));
                                    // no break here - there might be more than one type of pattern in this line
                                }
                            }
                        }
                        catch (InvalidOperationException)
                        {
                            Console.WriteLine("Probably caused by changing current filters in other thread.");
                        }
                    }
                }

                Thread.Sleep(100);
            }

            // The port is closed on the loop thread, both on a normal stop and after a failure.
            ClosingPort();
        }

        /// <summary>
        /// Method handles failure of com port and fires an event on this com port failure
        /// </summary>
        /// <param name="excp">exception that occurred</param>
        private void HandleComPFailure(Exception excp)
        {
            // Clearing the flag first means the loop's break and a concurrent Stop agree that the
            // thread is ending.
            running = false;

            HandleDetectThreadErrors(new DevHandlerErrorEventArgs(excp)); //tricky: event cannot be fired cross-threads
        }

        /// <summary>
        /// Method handles failure of com port and fires an event on this com port failure
        /// </summary>
        /// <param name="message">exception message</param>
        private void HandleComPFailure(string message)
        {
            running = false;

            HandleDetectThreadErrors(new DevHandlerErrorEventArgs(message)); //tricky: event cannot be fired cross-threads
        }

        /// <summary>
        /// Closes port with all exceptions handling
        /// </summary>
        private void ClosingPort()
        {
            try
            {
                ComP.Close();
                // The state becomes PortClosed only if Close succeeds.
                ComStatus = DevHandlerCOMStatus.PortClosed;
            }
            catch (IOException){}
            catch (InvalidOperationException) { }
            catch (UnauthorizedAccessException) { }
        }

        private delegate void OnNewError_Dlgt(DevHandlerErrorEventArgs Eva);

        /// <summary>
        /// Event when new line detected
        /// </summary>
        internal event EventHandler<DevHandlerEventArgs> NewLineDetected;

        /// <summary>
        /// Error raising
        /// </summary>
        internal event EventHandler<DevHandlerErrorEventArgs> NewError;
    }
}
