using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;

namespace SerialDeviceDetection
{
    /// <summary>
    /// COM-Thread for all COM-Ports currently accessible
    /// </summary>
    class ComPortMonitorThread
    {
        /// <summary>
        /// Prefix for relative file paths, resolved against the process's current working
        /// directory.
        /// </summary>
        private const string CurrentFolderPath = ".\\";
        private const string DateDtringFormatter = "dd_MM_yyyy";
        private const string LogFileExtension = ".log";
        /// <summary>
        /// Used both as the serial read timeout and as the sleep step in polling loops, so a
        /// smaller value makes stop requests respond faster.
        /// </summary>
        private const int COMReadTimeout = 100;  // ms

        /// <summary>
        /// Replaced wholesale in RefreshComList under _syncPublicComPortList, so readers must copy
        /// it under the same lock rather than keep a reference.
        /// </summary>
        private List<FoundSerialDevice> _finalComPortList;

        /// <summary>
        /// Rebuilt from empty on every scan pass and touched only by the scan thread; it becomes
        /// the new final list when the pass ends.
        /// </summary>
        private readonly List<FoundSerialDevice> _temporaryComPortList;
        private readonly List<DeviceEstimatorBase> _estimatorList;

        /// <summary>
        /// Port names from the previous scan, used only to notice whether the set of ports changed;
        /// null before the first scan.
        /// </summary>
        string[] _prevPorts;

        #region Event handling

        /// <summary>
        /// The COM-Port-Present event
        /// </summary>
        public event EventHandler<DeviceEventArgs> COMPortFound;

        /// <summary>
        /// The COM-Port-Removed events
        /// </summary>
        public event EventHandler<DeviceEventArgs> COMPortRemoved;

        #endregion Event handling



        /// <summary>
        /// The time between two scannings for new COM-Ports.
        /// 
        /// </summary>
        public int SleepTimeSeconds { get; set; }

        /// <summary>
        /// Ports to scan; null scans SerialPort.GetPortNames() (which on Linux lists no pseudo-terminals).
        /// </summary>
        public string[] PortNames { get; set; }

        /// <summary>
        /// Guards the swap and copy of _finalComPortList between the scan thread and callers of
        /// GetComPortList.
        /// </summary>
        private readonly object _syncPublicComPortList = new object();

        public ComPortMonitorThread(List<DeviceEstimatorBase> estimatorList)
        {
            _finalComPortList = new List<FoundSerialDevice>();

            _temporaryComPortList = new List<FoundSerialDevice>();

            _estimatorList = estimatorList;

            // Default pause between scan passes, in seconds.
            SleepTimeSeconds = 10;
        }

        /// <summary>
        /// Stops the scan-thread
        /// </summary>
        internal void Stop()
        {
            // The scan loop notices this flag within one COMReadTimeout step, either in
            // SleepRoutine or before the next port is opened.
            _running = false;

            _finalComPortList.Clear();

            _temporaryComPortList.Clear();
        }



        #region ComPortList Proerties

        /// <summary>
        /// True between Start and Stop, and false again if ComScanner ends on an unexpected
        /// exception.
        /// </summary>
        internal bool MonitorRunning
        {
            get { return _running; }

        }

        /// <summary>
        /// sets running on
        /// </summary>
        internal void Start()
        {
            _running = true;
        }


        /// <summary>
        /// Resets all ComPort-Lists
        /// </summary>
        internal void Reset()
        {
            _finalComPortList.Clear();

            _temporaryComPortList.Clear();
        }


        /// <summary>
        /// Retreival of the com-port-list
        /// </summary>
        /// <returns>thread-safe copy of the Com-Port-List found</returns>
        public List<FoundSerialDevice> GetComPortList()
        {
            List<FoundSerialDevice> TempList = null;

            lock (_syncPublicComPortList)
            {
                // Copied under the lock, so the caller gets a snapshot that later scans never
                // change.
                TempList = new List<FoundSerialDevice>(_finalComPortList);
            }

            return TempList;
        }

        #endregion


        /// <summary>
        /// <para>Sends the current received data from com device to all estimators</para>
        /// <para>If estimator recognize a data - that serial port will be added to temporary list</para>
        /// </summary>
        /// <param name="data">acuired data</param>
        /// <param name="sp">current serial port handler</param>
        private bool IsDeviceValid(string data, SerialPort sp)
        {
            // Estimators are tried in list order and the first one matching any line wins, so put
            // more specific estimators before catch-all ones. Empty data still gives one empty
            // line to check.
            foreach (var estimator in _estimatorList)
                foreach (var item in data.Split('\n'))
                    if (estimator.check(item))
                    {
                        // At most one entry per port per pass, because the method returns on the
                        // first match.
                        _temporaryComPortList.Add(new FoundSerialDevice(sp, estimator));

                        // Debug.Print goes only to attached debug listeners.
                        Debug.Print("serial-scanner dev detected on port {0}, because of {1} ", sp.PortName, estimator.GetType());
                        return true;
                    }
            return false;
        }

        /// <summary>
        /// Getrieve com port list with event launching when new device is added or a device is removed
        /// </summary>
        private void RefreshComList()
        {
            // Devices are matched by port name only, so a port whose device type changed is
            // neither added nor removed.
            var addedPorts = new List<FoundSerialDevice>();

            var removedPorts = new List<FoundSerialDevice>();

            foreach (var tmpNewFoundDev in _temporaryComPortList)
            {
                bool found = false;

                foreach (var currFound in _finalComPortList)
                    if (tmpNewFoundDev.sp.PortName == currFound.sp.PortName)
                        found = true;

                if (found == false)
                    addedPorts.Add(tmpNewFoundDev);
            }

            foreach (var currFound in _finalComPortList)
            {
                bool found = false;

                foreach (var tmpNewFoundDev in _temporaryComPortList)
                    if (currFound.sp.PortName == tmpNewFoundDev.sp.PortName)
                        found = true; //The aviables handle is still in list

                if (found == false)
                    removedPorts.Add(currFound);
            }

            lock (_syncPublicComPortList)
            {
                // The swap happens before any event fires, so handlers that call GetComPortList
                // already see the new state.
                _finalComPortList = new List<FoundSerialDevice>(_temporaryComPortList);
            }

            foreach (var handle in addedPorts)
                OnComPortFound(this, new DeviceEventArgs(handle));

            // Found events are raised before removed events. An ArgumentOutOfRangeException from a
            // removed handler ends the remaining removed notifications for this pass without
            // stopping the scan.
            try
            {
                foreach (var handle in removedPorts)
                    OnComPortRemoved(this, new DeviceEventArgs(handle));
            }
            catch (ArgumentOutOfRangeException) { }
        }


        /// <summary>
        /// Event firing when com-port found
        /// </summary>
        private void OnComPortFound(object sender, DeviceEventArgs e)
        {
            // Copying the delegate first avoids a race with an unsubscribe between the null check
            // and the call.
            var temp = COMPortFound;

            if (temp != null)
                temp(sender, e);
        }

        /// <summary>
        /// Event firing when com-port removed
        /// </summary>
        private void OnComPortRemoved(object sender, DeviceEventArgs e)
        {
            var temp = COMPortRemoved;

            if (temp != null)
                temp(sender, e);
        }

        /// <summary>
        /// Sleeping method that checks in every step for cancel of scan-thread
        /// </summary>
        private void SleepRoutine()
        {
            // Sleeps in COMReadTimeout steps. With 100 ms and 10 seconds, that is 10 × 10 = 100
            // steps, so a stop request takes effect within about 100 ms.
            for (int i = 0; i < SleepTimeSeconds; i++)
            {
                for (int j = 0; j < 1000 / COMReadTimeout; j++)
                {
                    if (!_running)
                        return;

                    Thread.Sleep(COMReadTimeout);
                }
            }
        }


        /// <summary>
        /// Find max timeout in list if estimator and return it
        /// </summary>
        /// <returns>correct timeout</returns>
        private int GetEstimatorsMaxTimeout()
        {
            // Every port is listened to for the longest wait any estimator needs. With an empty
            // list this is 0 ms, so each port gets about one read.
            int maxTimeout = 0;

            foreach(var estimator in _estimatorList)
            {
                if (estimator.NewDeviceTimeoutMs > maxTimeout)
                    maxTimeout = estimator.NewDeviceTimeoutMs;
            }

            return maxTimeout;
        }

        /// <summary>
        /// Check if can list changed
        /// </summary>
        /// <param name="comPortList">List of ports</param>
        private void DebugPrintComPortList(string[] comPortList)
        {
            var printThis = false;
            var i = 0;

            // On the first call there is nothing to compare, so the list always counts as changed.
            if (_prevPorts != null)
            {
                if (comPortList.Length != _prevPorts.Length)
                    printThis = true;
                else
                {
                    // The comparison depends on order, so the same ports returned in a different
                    // order also count as a change.
                    foreach (var port in comPortList)
                    {
                        if (port != _prevPorts[i])
                        {
                            printThis = true;
                            break;
                        }

                        i++;
                    }
                }
            }
            else
                printThis = true;

            // The new array is stored whether or not anything changed.
            _prevPorts = comPortList;

            if (printThis)
                foreach (var port in comPortList)
                {
                }
        }

        /// <summary>
        /// Scan-thread routine: opens every COM-Port, lets the estimators check the received data and refreshes the lists
        /// </summary>
        public void ComScanner()
        {
            try
            {
                while (_running)
                {
                    // Each pass starts from nothing; a device must be re-detected, or kept through
                    // the port-in-use branch below, to stay listed.
                    _temporaryComPortList.Clear();

                    var portNames = PortNames ?? SerialPort.GetPortNames();

                    DebugPrintComPortList(portNames);

                    foreach (var portName in portNames)
                    {
                        if (!_running)
                            return;

                        SerialPort sp = null;

                        try
                        {
                            // Every port is probed at 115200 baud, so devices on other baud rates
                            // will not produce matching text.
                            sp = new SerialPort(portName, 115200) { ReadTimeout = COMReadTimeout };

                            // Opening is not exclusive on Linux (as root), so a port the handler
                            // holds open counts as in use, as on Windows.
                            if (_finalComPortList.Exists(f => f.sp.PortName == portName && f.sp.IsOpen))
                                throw new UnauthorizedAccessException();

                            sp.Open();
                        }
                        catch (ArgumentException) { }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException)
                        {
                            // A port that another handle holds open cannot be probed. The device
                            // already known on it is carried over so it is not reported as
                            // removed.
                            lock (_syncPublicComPortList)
                            {
                                foreach (var currFound in _finalComPortList)
                                    if (sp.PortName == currFound.sp.PortName)
                                        _temporaryComPortList.Add(currFound); // port in use - keep the known device

                                // sp is set here, because the exception is thrown by Open after
                                // the constructor succeeded.
                                Debug.Print("ComPortMonitor {0} ERROR - UnauthorizedAccessException", portName);
                            }
                        }
                        catch (InvalidOperationException) { }

                        if (sp != null && sp.IsOpen)
                        {
                            var timeout = GetEstimatorsMaxTimeout();

                            Debug.Print("ComPortMonitor {0} opened, used timeout {1}", portName, timeout);

                            // UtcNow keeps the listening window immune to local clock changes such
                            // as daylight saving time.
                            var endTime = DateTime.UtcNow.AddMilliseconds(timeout);

                            while (DateTime.UtcNow <= endTime)
                            {
                                var data = "";

                                try
                                {
                                    data = sp.ReadExisting();
                                }
                                catch (InvalidOperationException)
                                {
                                    Debug.Print("ComPortMonitor ERROR could not ReadExisting {0}", portName);
                                }

                                Debug.Print("Com {0} going to check", portName);

                                // Each read is checked on its own, so a signature line split
                                // across two reads is not matched.
                                if (IsDeviceValid(data, sp))
                                    break;

                                Thread.Sleep(COMReadTimeout);
                            }

                            try
                            {
                                // The probing handle is closed, but the same SerialPort object
                                // stays stored in FoundSerialDevice for later use.
                                sp.Close();
                            }
                            catch (InvalidOperationException)
                            {
                                Debug.Print("ComPortMonitor ERROR could not close {0}", portName);
                            }
                        }
                    }

                    // Runs after every port was tried, so found and removed events fire at most
                    // once per pass.
                    RefreshComList();

                    SleepRoutine();
                }
            }
            catch (Exception ex)
            {
                Debug.Print("COM-Scanner Exception caugth: {0} , {1}", ex.Message, ex.StackTrace);

                _running = false;
            }
        }

        bool _running;


    } //END CLASS
}
