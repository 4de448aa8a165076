/*
 * Controls serial tracing to a log file and sends typed console commands through a shared
 * communication object. Connect and disconnect notifications from the serial manager raise
 * TracingPossible and TracingImpossible, and a disconnect also stops tracing. Start picks a log
 * path and switches the communicator into tracing; Stop turns it off again. The first Start asks
 * for a folder, and that folder is saved in application settings. State and CurrentLogPath follow
 * each start and stop, and listeners learn of every change through the four events.
 */
using System;
using System.Text;
using System.Windows.Forms;
using ConfigToolGUI.Properties;
using WelvoVia.Centaur.CommunicationManagement;
using SerialDeviceDetection;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ConfigToolGUI.Tabs.ConsoleTab
{
    public class SerialConsole
    {
        public event EventHandler<TracingStartedEventsArgs> TracingStarted;
        public event EventHandler<EventArgs> TracingStopped;
        public event EventHandler<EventArgs> TracingPossible;
        public event EventHandler<EventArgs> TracingImpossible;
        
        public SerialConsole(WelvoVia.Communication communication)
        {
            State = TracerState.Disabled;
            CurrentLogPath = String.Empty;
            
            _communication = communication;
            _communication.SerialCommunicationManager.DeviceConnected += SerialCommunicationManagerDeviceConnected;
            _communication.SerialCommunicationManager.DeviceDisconnected += SerialCommunicationManagerDeviceDisconnected;

            OnTracingImpossible();
        }

        private void SerialCommunicationManagerDeviceDisconnected(object sender, TransparentConnectionEventArgs e)
        {
            // Stop runs first, so listeners get TracingStopped before TracingImpossible; it is
            // called whether or not tracing was running.
            Stop();
            OnTracingImpossible();
        }

        private void SerialCommunicationManagerDeviceConnected(object sender, EventArgs e)
        {
            OnTracingPossible();
        }

        public TracerState State { get; private set; }
        public String CurrentLogPath { get; private set; }

        public String Command
        {
            // Each command read for sending gets CRLF appended, so an unset command still sends
            // "\r\n".
            private get { return (_command + "\r\n"); }
            set { _command = value; }
        }

        private static void TrySetLogsPath()
        {
            using (var openFileDialog = new FolderBrowserDialog())
            {
                openFileDialog.Description = Resources.WelvoViaMainWindow_TrySetLogsPath_Select_folder_to_store_log_files;
                openFileDialog.ShowNewFolderButton = true;
                openFileDialog.RootFolder = Environment.SpecialFolder.Personal;

                DialogResult result = openFileDialog.ShowDialog();
                // On cancel the settings stay as they were, and the dialog shows again on the next
                // start.
                if (result != DialogResult.OK)
                {
                    return;
                }

                Properties.Settings.Default.logsPath = openFileDialog.SelectedPath;
                Properties.Settings.Default.isLogsPathSet = true;
                // Saving persists both the folder and the flag, so later runs skip the dialog.
                Properties.Settings.Default.Save();
            }
        }
        
        public void Start()
        {
            var path = GetLogFileName();
            
            ((SerialDeviceHandling)_communication.SerialTelicCommunicator).StartTracing(path);
            CurrentLogPath = path;
            State = TracerState.Enabled;

            OnTracingStarted();
        }

        private static string GetLogFileName()
        {
            if (!Settings.Default.isLogsPathSet)
            {
                TrySetLogsPath();
            }

            String logPath = Settings.Default.logsPath;
            // Joins with a backslash: a folder named Logs gives Logs\traces_<timestamp>.log.
            return logPath + "\\" + BuildLogFileName();
        }

        private static String BuildLogFileName()
        {
            var path = new StringBuilder();

            path.Append("traces_");
            // The timestamp joins day, month, year, the 12-hour h, minutes and seconds with
            // underscores, which keeps the name valid as a file name.
            path.Append(DateTime.Now.ToString("dd_MM_yyyy_h_mm_ss"));
            path.Append(".log");

            return path.ToString();
        }
        
        public void Send()
        {
            var message = new RawMessage(Command);
            _communication.SendMessage(1, message);
        }
        
        public void Stop()
        {
            // The path is cleared before StopTracing and the state is set after it, so
            // TracingStopped is raised only once State is Disabled.
            CurrentLogPath = String.Empty;

            ((SerialDeviceHandling)_communication.SerialTelicCommunicator).StopTracing();

            State = TracerState.Disabled;

            OnTracingStopped();
        }

        private void OnTracingPossible()
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the null check and the call cannot cause a null reference; with no subscribers
            // nothing is raised.
            var handle = TracingPossible;
            if (handle == null)
            {
                return;
            }

            var arg = new EventArgs();
            handle(this, arg);
        }

        private void OnTracingImpossible()
        {
            var handle = TracingImpossible;
            if (handle == null)
            {
                return;
            }

            var arg = new EventArgs();
            handle(this, arg);
        }

        private void OnTracingStopped()
        {
            var handle = TracingStopped;
            if (handle == null)
            {
                return;
            }

            var arg = new EventArgs();
            handle(this, arg);
        }

        private void OnTracingStarted()
        {
            var handle = TracingStarted;
            if (handle == null)
            {
                return;
            }

            // Carries CurrentLogPath, which Start sets before it raises this event.
            var arg = new TracingStartedEventsArgs(CurrentLogPath);
            handle(this, arg);
        }

        private readonly WelvoVia.Communication _communication;

        private String _command = String.Empty;
    }
}
