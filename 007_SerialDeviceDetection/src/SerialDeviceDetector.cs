/*
 * Wraps ComPortMonitorThread: the monitor's ComScanner loop runs on one background thread, and the
 * monitor's found and removed events are raised again as this class's own. startSearch sets the
 * running flag before starting the thread, because ComScanner's loop ends at once while the flag
 * is false. stopSearch clears the flag and then waits for the thread. Handlers run on the scan
 * thread, since the monitor raises its events from RefreshComList inside that loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;

namespace SerialDeviceDetection
{
    class SerialDeviceDetector
    {
        private ComPortMonitorThread monitor;
        private Thread oThread;

        public event EventHandler<DeviceEventArgs> ComPortFound;
        public event EventHandler<DeviceEventArgs> ComPortRemoved;

        public SerialDeviceDetector(List<DeviceEstimatorBase> _estimatorList)
        {
            monitor = new ComPortMonitorThread(_estimatorList);
            // Attached once here, so every scan cycle's changes reach this class's subscribers.
            monitor.COMPortFound += monitor_comPortFound;
            monitor.COMPortRemoved += monitor_comPortRemoved;
        }

        private void monitor_comPortRemoved(object sender, DeviceEventArgs e)
        {
            OnComPortRemoved(sender, e);
        }

        private void monitor_comPortFound(object sender, DeviceEventArgs e)
        {
            OnComPortFound(sender, e);
        }

        /// <summary>
        /// The sender passed on is the ComPortMonitorThread instance, not this detector.
        /// </summary>
        private void OnComPortFound(object sender, DeviceEventArgs e)
        {
            var tmp = ComPortFound;

            if (tmp != null)
                tmp(sender, e);
        }

        private void OnComPortRemoved(object sender, DeviceEventArgs e)
        {
            var tmp = ComPortRemoved;

            if (tmp != null)
                tmp(sender, e);
        }

        /// <summary>
        /// Cycle time between com-port checkings
        /// </summary>
        public int MonitorSleepTime
        {
            // SleepRoutine reads this on every pause, so a change applies from the next pause
            // between scans.
            get { return monitor.SleepTimeSeconds; }
            set { monitor.SleepTimeSeconds = value; }
        }

        /// <summary>
        /// Ports to scan (null: SerialPort.GetPortNames())
        /// </summary>
        public string[] MonitorPortNames
        {
            // Read at the start of each scan cycle, so a change takes effect on the next pass.
            get { return monitor.PortNames; }
            set { monitor.PortNames = value; }
        }

        /// <summary>
        /// gets the current Scanning Monitor State
        /// </summary>
        public bool MonitorRunningState
        {
            // Also turns false when the scan loop catches an exception and ends itself.
            get { return monitor.MonitorRunning; }
        }


        /// <summary>
        /// returns a list of found serial_handlers
        /// </summary>
        public List<FoundSerialDevice> getSerialHandlers()
        {
            // The monitor hands out a copy taken under its lock, so callers may iterate it while
            // the scan thread replaces the list.
            return monitor.GetComPortList();
        }


        /// <summary>
        /// start scan process
        /// </summary>
        public void startSearch()
        {
            // A second call while a thread is held is ignored, so only one scan loop runs.
            if (oThread != null) return;

            monitor.Start();

            // As a background thread it does not keep the process alive on exit.
            oThread = new Thread(monitor.ComScanner)
                                  {
                                      Name = "comPortSearchThread",
                                      IsBackground = true
                                  };
            try
            {
                oThread.Start();
            }
            catch
            {
                throw new ComScanningException("Could not start scanning process");
            }
        }

        /// <summary>
        /// stops scan process
        /// </summary>
        public void stopSearch()
        {
            if (oThread == null) return;

            // The loop checks the flag before each port and every 100 ms while sleeping, so Join
            // may wait out one port's probe, up to the largest estimator NewDeviceTimeoutMs (1000
            // ms by default).
            monitor.Stop();

            try
            {
                oThread.Join();
            }
            catch
            {
                throw new ComScanningException("Could not stop scanning process");
            }

            // Clearing the handle lets startSearch start a new scan thread.
            oThread = null;

            Debug.Print("SerialDetector thread has finished");
        }

        internal void Reset()
        {
            // The next RefreshComList finds the known list empty, so every port recognised in that
            // cycle is reported as found again.
            monitor.Reset();
        }
    }
}
