/*
 * Runs a port scanner driven by a list of estimators. Once the scanner reports a port, a single
 * DevHandler is opened on the first listed port, and every line it detects is passed on as
 * NewDeviceData. Start hooks the scanner's found and removed events and begins the search, and
 * Stop ends the search, unhooks the events and stops the handler. Creating and discarding the
 * handler happen under lock_startstop, so the scanner's events and the handler's error event
 * cannot interleave them. An open trace writer is shared with whichever handler is current.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
namespace SerialDeviceDetection
{
    public class SerialDeviceHandling : IDisposable
    {
        /// <summary>
        /// Passed to every DevHandler this class creates.
        /// </summary>
        const string NEXTLINE = "\n";


        private SerialDeviceDetector ComPortDetector;
        /// <summary>
        /// Both estimator fields are set only by the two-argument constructor and stay null
        /// otherwise.
        /// </summary>
        private DeviceEstimatorIPX Dev_Estimator;
        private DeviceEstimatorAnyVelmefen Dev_AnyVelmefen;
        private List<DeviceEstimatorBase> EstimatorList;
        /// <summary>
        /// Each new DevHandler receives the list object held here at that moment. ClearTraceFilters
        /// empties that same object in place. OverwriteFilters puts in a new list, which reaches
        /// only handlers created after the call.
        /// </summary>
        private List<Detector> detectorList;


        /// <summary>
        /// Holds at most one handler. It is null when none runs, and StartDevHandling leaves an
        /// existing handler in place.
        /// </summary>
        private DevHandler DeviceHandler;
        /// <summary>
        /// Goes up when StartDevHandling creates a handler and down when StopDevHandling discards
        /// one, including a handler whose start failed.
        /// </summary>
        private int devicesconnected ;


        private int DevHandlerBufferSize;



        /// <summary>
        /// Null means tracing is off. Otherwise this same writer object is set as the current
        /// handler's TracingActive.
        /// </summary>
        private StreamWriter traceWriter;
        public bool Running
        {
            get
            {
                return this.ComPortDetector.MonitorRunningState;
            }
        }
        /// <summary>
        /// Ports the scanner probes; null (default) scans SerialPort.GetPortNames().
        /// </summary>
        public string[] ScanPortNames
        {
            get { return ComPortDetector.MonitorPortNames; }
            set { ComPortDetector.MonitorPortNames = value; }
        }
        public int DevicesConnected
        {
            get
            {
                return devicesconnected;
            }
        }
        /// <summary>
        /// A snapshot taken from the scanner on every found or removed event. Only element 0 is
        /// ever used to pick the port.
        /// </summary>
        List<FoundSerialDevice> foundComPorts;
        public event EventHandler<DeviceDataEventArgs> NewDeviceData;
        public event EventHandler<DeviceChangeEventArgs> DeviceConnected;
        public event EventHandler<DeviceChangeEventArgs> DeviceDisconnected;





        delegate void OnNewDeviceData_Dlgt(DeviceDataEventArgs Eva );
        OnNewDeviceData_Dlgt dlgt_OnNewDeviceData;

        /// <summary>
        /// Each raise method copies the event to a local before the null check, so an unsubscribe
        /// between the check and the call cannot leave a null delegate.
        /// </summary>
        protected virtual void OnNewDeviceData(DeviceDataEventArgs EvA)
        {
            EventHandler<DeviceDataEventArgs> handler = NewDeviceData;
            if (handler != null)
            {
                handler(this, EvA);
            }
        }

        protected virtual void OnDeviceConnected(DeviceChangeEventArgs EvA)
        {
            EventHandler<DeviceChangeEventArgs> handler = DeviceConnected;
            if (handler != null)
            {
                handler(this, EvA);
            }
        }

        protected virtual void OnDeviceDisconnected(DeviceChangeEventArgs EvA)
        {
            EventHandler<DeviceChangeEventArgs> handler = DeviceDisconnected;
            if (handler != null)
            {
                handler(this, EvA);
            }
        }

        public void Send(string data)
        {
            // Sending needs a handler that exists and whose port is open. Otherwise the call
            // throws, rather than dropping the text without notice.
            if (DeviceHandler != null && DeviceHandler.State == DevHandlerCOMStatus.PortOpen)
            {
                try
                {
                    DeviceHandler.SendToDevice(data);
                }
                catch (DevHandlerException e)
                {
                    // The DevHandlerException is kept as the inner exception.
                    throw new DeviceHandlingException("could not sent data",e);
                }
            }
            else
                throw new DeviceHandlingException("No device to sent to");
        }
        public void ClearTraceFilters()
        {
            detectorList.Clear();
        }
        /// <summary>
        /// The entries are copied, so later changes to the caller's list do not alter the filters.
        /// </summary>
        public void OverwriteFilters(List<Detector> TraceFilters)
        {
            detectorList = new List<Detector>();
            foreach (Detector det in TraceFilters)
                detectorList.Add(det);
        }
        private Object lock_startstop = new Object();

        /// <summary>
        /// The caller's estimators are copied, and the scanner is built only after the filter list
        /// is set. Dev_Estimator and Dev_AnyVelmefen stay null here.
        /// </summary>
        public SerialDeviceHandling(int RefreshTime, int PortBufferSize, List<DeviceEstimatorBase> EstimatorsToUse, List<Detector> TraceFilters)
        {
            EstimatorList = new List<DeviceEstimatorBase>();

            foreach(DeviceEstimatorBase det in EstimatorsToUse)
                EstimatorList.Add(det);

            OverwriteFilters(TraceFilters);
            ComPortDetector = new SerialDeviceDetector(EstimatorList);

            ComPortDetector.MonitorSleepTime = RefreshTime;
            DevHandlerBufferSize = PortBufferSize;

        }

        /// <summary>
        /// The default setup uses two estimators, each with NewDeviceTimeoutMs set to 1000, and a
        /// fixed set of filters.
        /// </summary>
        public SerialDeviceHandling(int RefreshTime, int PortBufferSize)
        {
            Dev_Estimator = new DeviceEstimatorIPX();
            Dev_AnyVelmefen = new DeviceEstimatorAnyVelmefen();

            EstimatorList = new List<DeviceEstimatorBase>();
            detectorList = new List<Detector>();

            Dev_AnyVelmefen.NewDeviceTimeoutMs = 1000;
            Dev_Estimator.NewDeviceTimeoutMs = 1000;

            EstimatorList.Add(Dev_AnyVelmefen);
            EstimatorList.Add(Dev_Estimator);




            // KeyDetector's Detect ignores ":" and this flag. Its lines are prepared only by the
            // inherited TrimStart, because no remove flag is set.
            detectorList.Add(new KeyDetector(":", Detector.DetectorParam.FilterKeyWord_LineStartsWith));
            // A line passes if it starts with CONFIG= or contains "C:MAIN CONFIG=". It is then cut
            // to begin at the first CONFIG=. "IPCONFIG=1" passes neither test, so it needs its own
            // filter below.
            detectorList.Add(new Detector("CONFIG=", Detector.DetectorParam.FilterKeyWord_LineStartsWith | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord | Detector.DetectorParam.FilterKeyWord_LineStartsWithVelmefenTrace));
            detectorList.Add(new Detector("IPCONFIG=", Detector.DetectorParam.FilterKeyWord_LineStartsWith | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord | Detector.DetectorParam.FilterKeyWord_LineStartsWithVelmefenTrace));
            detectorList.Add(new Detector("XCONFIG=", Detector.DetectorParam.FilterKeyWord_LineStartsWith | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord | Detector.DetectorParam.FilterKeyWord_LineStartsWithVelmefenTrace));

            // These lines must start with the keyword, so the cut removes only leading text before
            // it. Apart from TrimStart, the line comes back whole, for example
            // "RESPONSE:CONFIG=7".
            detectorList.Add(new Detector("RESPONSE:CONFIG=", Detector.DetectorParam.FilterKeyWord_LineStartsWith | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord));
            detectorList.Add(new Detector("RESPONSE:IPCONFIG=", Detector.DetectorParam.FilterKeyWord_LineStartsWith | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord));
            detectorList.Add(new Detector("RESPONSE:XCONFIG=", Detector.DetectorParam.FilterKeyWord_LineStartsWith | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord));

            // Matches anywhere in the line, so "12 DBMSG: hi" is prepared as "DBMSG: hi".
            detectorList.Add(new Detector("DBMSG: ", Detector.DetectorParam.FilterKeyWord_Anywhere | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord));

            detectorList.Add(new Detector("CIMEI=<", Detector.DetectorParam.FilterKeyWord_LineStartsWith | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord | Detector.DetectorParam.FilterKeyWord_LineStartsWithVelmefenTrace));
            detectorList.Add(new Detector("SW-V:", Detector.DetectorParam.FilterKeyWord_Anywhere | Detector.DetectorParam.PrepareLine_RemoveAllBeforeKeyWord));


            // The scanner is built only after the estimator list is filled.
            ComPortDetector = new SerialDeviceDetector(EstimatorList);

            ComPortDetector.MonitorSleepTime = RefreshTime;
            DevHandlerBufferSize = PortBufferSize;
        }



        /// <summary>
        /// The trace file is closed first, then the search and the handler are stopped.
        /// </summary>
        public void Dispose()
        {

            StopTracing();
            Stop();
        }

        /// <summary>
        /// The list is refreshed before anything else, so StopDevHandling reads the current ports.
        /// If a handler was running, StopDevHandling(false) raises DeviceDisconnected again, for
        /// the first port still listed, if there is one.
        /// </summary>
        private void ComPortDetector_ComPortRemoved(object sender, DeviceEventArgs e)
        {



            foundComPorts = ComPortDetector.getSerialHandlers();


            OnDeviceDisconnected(new DeviceChangeEventArgs(e.Device.sp.PortName));

            StopDevHandling(false);

        }

        /// <summary>
        /// The handler starts on the first listed port, unless one is already running.
        /// </summary>
        private void ComPortDetector_ComPortFound(object sender, DeviceEventArgs e)
        {

            foundComPorts = ComPortDetector.getSerialHandlers();

            StartDevHandling();

        }




        public void Start()

        {
            // The Running guard keeps the handlers from being attached twice by repeated Start
            // calls.
            if (!this.Running)
            {
                // The handlers are attached before the search starts, so a port found right away
                // still raises its event here.
                ComPortDetector.ComPortFound += ComPortDetector_ComPortFound;
                ComPortDetector.ComPortRemoved += ComPortDetector_ComPortRemoved;

                ComPortDetector.startSearch();
            }

        }

        public void Stop()
        {
            // Nothing is done unless the search is running, so a second Stop call has no effect.
            if (this.Running)
            {
                ComPortDetector.stopSearch();

                ComPortDetector.ComPortFound -= ComPortDetector_ComPortFound;
                ComPortDetector.ComPortRemoved -= ComPortDetector_ComPortRemoved;

                StopDevHandling(false);
            }




        }

        public void StartTracing(String pathFilename)
        {
        
            // A second call while a writer is open keeps the first file and ignores the new name.
            if (pathFilename.Length > 0)
            {
                if (traceWriter == null)
                {
                    traceWriter = new StreamWriter(pathFilename, true);
                    traceWriter.AutoFlush = true;

                    if (DeviceHandler != null)
                        DeviceHandler.TracingActive = traceWriter;
                }


            }
            else
                throw new System.ArgumentException("no filename! length = 0");
        }

        /// <summary>
        /// After closing, the handler is given null so that it no longer holds the closed writer.
        /// </summary>
        public virtual void StopTracing()
        {

            if (traceWriter != null)
            {
                traceWriter.Close();
                traceWriter.Dispose();
                traceWriter = null;
                if (DeviceHandler != null)
                    DeviceHandler.TracingActive = traceWriter;
            }
                


        }

        /// <summary>
        /// Stops only the handler. The port search keeps running if it was started.
        /// </summary>
        public void FinishDevice()
        {

            StopDevHandling(false);
        }

        private void StartDevHandling()

        {
            // C# lock can be re-entered by the same thread, so calling StopDevHandling(true)
            // inside this block does not deadlock.
            lock (lock_startstop)
            { 
                if (foundComPorts.Count > 0)
                {
                    // A running handler keeps its device; a second device found meanwhile is
                    // not handled.
                    if (DeviceHandler != null)
                        return;
                    devicesconnected++;
                    DeviceHandler = new DevHandler(foundComPorts[0].sp, this.detectorList, 100, NEXTLINE, DevHandlerBufferSize);
                    // The handler gets the current writer, or null if tracing is off.
                    DeviceHandler.TracingActive = traceWriter;


                    DeviceHandler.NewLineDetected += DeviceHandler_NewLineDetected;
                    DeviceHandler.NewError += DeviceHandler_NewError;

                    try
                    {
                        DeviceHandler.Start();
                    
                        OnDeviceConnected(new DeviceChangeEventArgs(foundComPorts[0].sp.PortName));

                    }
                    catch (DevHandlerException e)
                    {
                        Debug.Print("could not start Device handling {0}", e.InnerException.Message);

                        // onError true suppresses DeviceDisconnected, because DeviceConnected was
                        // never raised for this handler.
                        StopDevHandling(true);
                    }
                }

            }


        }

        private void DeviceHandler_NewError(object sender, DevHandlerErrorEventArgs e)
        {


            // A null OccuredExcp is logged as a timeout. In either case the handler is then
            // stopped.
            if(e.OccuredExcp !=null)
                Debug.WriteLine( "SerialDeviceHandling Error: Device Tracehandling stopped " + e.OccuredExcp.Message);
            else
                Debug.WriteLine("serial detector - device timeout tracehandling stopped");
            StopDevHandling(false);
        }

        /// <summary>
        /// A DevHandlerException from Stop is logged and swallowed. The unhooking in finally runs
        /// in every case, but any other exception leaves before the field is cleared and the count
        /// is lowered.
        /// </summary>
        private void StopDevHandling(bool onError)
        {
            lock (lock_startstop)
            {



                if (DeviceHandler != null)
                {
                    try
                    {

                        DeviceHandler.Stop();

                    }
                    catch (DevHandlerException e)
                    {
                        Debug.Print("Error on stopping DeviceHandler {0}", e.InnerException.Message);
                    }
                    finally { 
                        DeviceHandler.NewLineDetected -= DeviceHandler_NewLineDetected;
                        DeviceHandler.NewError -= DeviceHandler_NewError;

                    }
                        
            
                    // Clearing the field lets the next found event create a new handler.
                    DeviceHandler = null;
                    devicesconnected--;
                    ComPortDetector.Reset();
                    // DeviceDisconnected names the first listed port, which may differ from the
                    // port the handler used if the list has changed since it started.
                    if (!onError && foundComPorts.Count > 0)
                        OnDeviceDisconnected(new DeviceChangeEventArgs(foundComPorts[0].sp.PortName));

                }

            }

        }


        /// <summary>
        /// Passes each detected line on with its line type.
        /// </summary>
        private void DeviceHandler_NewLineDetected(object sender, DevHandlerEventArgs e)
        {

            OnNewDeviceData(new DeviceDataEventArgs(e.Line, e.TypeOfLine));
        }

    }

}
