using System;
namespace WelvoVia.Centaur.SerialDeviceCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using WelvoVia.Centaur.Common;
    using WelvoVia.Centaur.Modules;
    using SerialDeviceDetection;

    /// <summary>
    /// Serial communicator class used for all MCM clients.
    /// </summary>
    public class SerialTelicCommunicator : SerialDeviceHandling, IModuleBase
    {
        /// <summary>
        /// Passed to the base handler together with the receive buffer size; both values apply to
        /// every instance.
        /// </summary>
        private const int serialHandlerRefreshTime = 1;

        private const int serialHandlerRxBufferSize = 500000;

        private SerialDeviceSetupBase serialSetup;

        private bool isStarted;

        /// <summary>
        /// Raised when a new line is received from the serial device after the connection is ready.
        /// </summary>
        public event EventHandler<NewLineReceivedEventArgs> NewLineReceived;

        public event EventHandler<DeviceConnectionReadyEventArgs> DeviceConnectionReady;

        public bool IsStarted
        {
            get { return isStarted; }
        }       

        /// <summary>
        /// Gets current device IMEI or empty when not connected.
        /// </summary>
        public string DeviceIMEI
        {
            get
            {
                // Returns empty rather than null when there is no setup, so callers can use
                // string.IsNullOrEmpty checks.
                if (serialSetup != null)
                {
                    return serialSetup.DeviceIdentifierString;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Creates a SerialTelicCommunicator instance.
        /// </summary>
        /// <param name="setupLogic">Serial setup logic instance to use for setting up serial communications.</param>
        public SerialTelicCommunicator(SerialDeviceSetupBase setupLogic)
            : base(serialHandlerRefreshTime, serialHandlerRxBufferSize)
        {
            serialSetup = setupLogic;
            serialSetup.ConnectionReady += new EventHandler(SerialSetup_ConnectionReady);
        }

        public SerialTelicCommunicator(SerialDeviceSetupBase setupLogic, List<DeviceEstimatorBase> EstimatorsToUse, List<Detector> TraceFilters)
            : base(serialHandlerRefreshTime, serialHandlerRxBufferSize, EstimatorsToUse, TraceFilters)
        {
            serialSetup = setupLogic;
            serialSetup.ConnectionReady += new EventHandler(SerialSetup_ConnectionReady);
        }

        /// <summary>
        /// Opens the serial port and enables communication with the serial device.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Serial setup reference is null.</exception>
        public new void Start()
        {
            // Checked before opening the port, because every received line and every connect or
            // disconnect goes through the setup object.
            if (serialSetup == null)
            {
                throw new System.InvalidOperationException("Serial setup reference is null.");
            }

            base.Start();
            isStarted = true;
        }

        public new void Stop()
        {
            base.Stop();
            isStarted = false;
        }

        public new void Send(string str)
        {
            base.Send(str);
        }

        /// <summary>
        /// Notifies everyone that a new line was received from the serial device.
        /// </summary>
        /// <param name="e">The data received.</param>
        protected override void OnNewDeviceData(DeviceDataEventArgs e)
        {
            if (serialSetup != null)
            {
                // The line is trimmed before the setup parses it, so the identity pattern anchored
                // at the start still matches when the line has leading whitespace.
                string recStr = e.DataString.Trim();
                serialSetup.Receive(recStr);

                // Until the identity is known, the init command is sent again after every received
                // line, so a device that missed the first command is asked again.
                if (!serialSetup.IsConnectionReady)
                {
                    string initCommand = serialSetup.GetInitCommand();
                    if (initCommand != string.Empty)
                    {
                        try
                        {
                            Send(initCommand);
                        }
                        catch (DeviceHandlingException ex)
                        {
                            // A write failure here is only traced, so a device that cannot be
                            // written to stays uninitialised without stopping the receive loop.
                            System.Diagnostics.Trace.TraceWarning("Could not write init command to serial port. Serial device might not be recognized: '" + ex.Message + "'.");
                        }
                    }
                }
                else
                {
                    // Lines are forwarded only when ready and with a known identity; empty lines
                    // are dropped, and the line that completed initialisation is forwarded too.
                    if (!String.IsNullOrEmpty(recStr) && !String.IsNullOrEmpty(DeviceIMEI))
                    {
                        //serialSetup is ready so, we can handle receiving packages
                        OnNewLineReceived(new NewLineReceivedEventArgs(recStr.Trim(), GetDeviceIdentification()));
                    }
                }
            }
            // Always called, whether or not the line was forwarded, so base handling sees every
            // line.
            base.OnNewDeviceData(e);
        }

        protected override void OnDeviceDisconnected(DeviceChangeEventArgs e)
        {
            serialSetup.DeviceDisconnected();
            base.OnDeviceDisconnected(e);
        }

        protected override void OnDeviceConnected(DeviceChangeEventArgs e)
        {
            // The setup is reset before the init command is sent, so a reply to this command
            // starts from a cleared identity.
            serialSetup.DeviceConnected();
            string initCommand = serialSetup.GetInitCommand();

            try
            {
                Send(initCommand);
            }
            catch (DeviceHandlingException ex)
            {
                // Traced and ignored so that the base connect handling below still runs.
                System.Diagnostics.Trace.TraceInformation("Could not write intialization command to serial port. Serial device might not be recognized. Reason: '" + ex.Message + "'");
            }
            base.OnDeviceConnected(e);
        }

        protected virtual void OnNewLineReceived(NewLineReceivedEventArgs args)
        {
            EventHandler<NewLineReceivedEventArgs> backup = NewLineReceived;
            if (backup != null)
            {
                backup(this, args);
            }
        }

        protected virtual void OnDeviceConnectionReady()
        {
            EventHandler<DeviceConnectionReadyEventArgs> backup = DeviceConnectionReady;
            if (backup != null)
            {
                // The identity is read at raise time, after the setup has stored it, so
                // subscribers receive the real device identity.
                DeviceIdentification deviceId = this.GetDeviceIdentification();
                backup(this, new DeviceConnectionReadyEventArgs(deviceId, TransportMedium.Serial));
            }
        }

        /// <summary>
        /// Runs inside the setup's Receive call, so the welcome message is sent before the line
        /// that made the connection ready is processed further.
        /// </summary>
        private void SerialSetup_ConnectionReady(object sender, EventArgs e)
        {
            //the serial setup is complete, so simulate a "connection ready" event
            if (serialSetup.TransparentWelcomeMessage != string.Empty)
            {
                //send a welcome message [CIMEI=<...};CBAT=<...> or something similar
                string message = serialSetup.TransparentWelcomeMessage + serialSetup.NewLine;
                try
                {
                    Send(message);
                }
                catch (DeviceHandlingException ex)
                {
                    System.Diagnostics.Trace.TraceWarning("Could not write welcome message to serial port: '" + ex.Message + "'.");
                }
            }
            OnDeviceConnectionReady();
        }

        private DeviceIdentification GetDeviceIdentification()
        {
            DeviceIdentification ret = new DeviceIdentification();
            ret.IMEI = this.DeviceIMEI;
            // A 15-digit identity is shortened to its last six digits, e.g. "123456789012345"
            // gives "012345"; any other length is used whole.
            if (!string.IsNullOrEmpty(DeviceIMEI) && DeviceIMEI.Length == 15)
            {
                ret.MessageDeviceIDStr = DeviceIMEI.Substring(9, 6);
            }
            else
            {
                ret.MessageDeviceIDStr = DeviceIMEI;
            }
            return ret;
        }
    }
}
