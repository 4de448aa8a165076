/*
 * Sends queued configuration jobs to a device from a dedicated thread. ConfigureDevice enqueues a
 * job and signals the event. The thread then peeks at the head job and, if its status is ToSend,
 * marks it Sending and registers a serial config request through the communication module. The job
 * stays at the head of the queue until a caller removes it with RemoveAwaitingJob or
 * MoveAvaitingJobToRejectedList and calls SetConfigurationsReadyToProceed to wake the thread for
 * the next job. SetCommunicationModule must be called before a job is processed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace ConfigToolGUI
{
    internal class ConfigurationJob
    {
        private int _numberOfRetries;
        public Dictionary<TrackingDevices.Velmefen.Configuration.ConfigID, string> Settings { get; set; } 
        public ConfigurationSendingStatus Status { get; set; }
        public int NumberOfRetries
        {
            get { return _numberOfRetries; }
            set { _numberOfRetries = value; }
        }
    }


    internal class ConfigurationJobConsumer
    {
        private WelvoVia.Communication _configCommunicator;
        private readonly Thread _configurationJobConsumerThread;
        private readonly ConcurrentQueue<ConfigurationJob> _configurationJobs = new ConcurrentQueue<ConfigurationJob>();
        private readonly ConcurrentQueue<ConfigurationJob> _failedJobs = new ConcurrentQueue<ConfigurationJob>();

        /// <summary>
        /// Volatile, so that the consumer thread sees the write made by Stop.
        /// </summary>
        private volatile bool _shouldConsumerWork = true;
        /// <summary>
        /// Each Set releases a single wait and then resets, so several Sets made before the thread
        /// waits collapse into one wake-up.
        /// </summary>
        private readonly AutoResetEvent _configurationJobReady = new AutoResetEvent(false);

        public ConfigurationJobConsumer()
        {
            _configurationJobConsumerThread = new Thread(ConsumerLogsTaskThread);
            _configurationJobConsumerThread.Start();
            // A background thread does not keep the process alive once the foreground threads have
            // ended.
            _configurationJobConsumerThread.IsBackground = true;
            
        }

        public void Stop()
        {
            _shouldConsumerWork = false;
        }

        public void SetCommunicationModule(WelvoVia.Communication communication)
        {
            _configCommunicator = communication;
        }

        /// <summary>
        /// WaitOne has no timeout, so a Stop call is only noticed after the event is next set.
        /// </summary>
        private void ConsumerLogsTaskThread()
        {
            while (_shouldConsumerWork)
            {
                Thread.Sleep(100);
                if (_configurationJobReady.WaitOne())
                {
                    ConfigurationJob job;
                    // The job is peeked, not dequeued, and only a ToSend job is sent, so a job
                    // already marked Sending is not sent again when the thread wakes.
                    if (_configurationJobs.TryPeek(out job) && job.Status == ConfigurationSendingStatus.ToSend)
                    {
                        job.Status = ConfigurationSendingStatus.Sending;

                        var configRequest = new WelvoVia.Centaur.DeviceConfig.ConfigRequest
                        {
                            DeviceID = WelvoVia.SingleDeviceManager.IDOfSingleDevice
                        };

                        configRequest.AllowedBearers.Add(WelvoVia.Centaur.Common.TransportMedium.Serial);


                        foreach (var pairKeyValue in job.Settings)
                        {
                            configRequest.ConfigList.Add(pairKeyValue.Key, pairKeyValue.Value);
                        }

                        // This check runs after the request has been built and the job marked
                        // Sending; the exception is raised on the consumer thread and ends that
                        // thread.
                        if (_configCommunicator == null)
                        {
                            throw new NullReferenceException("Communication module is not set");
                        }

                        _configCommunicator.DeviceConfig.RegisterConfig(configRequest);
                    }
                } 
            }
        }

        public void ConfigureDevice(ConfigurationJob configuration)
        {
            _configurationJobs.Enqueue(configuration);
            _configurationJobReady.Set();
        }

        public void SetConfigurationsReadyToProceed()
        {
            _configurationJobReady.Set();
        }

        public bool IsAwaitingJobs()
        {
            return !(_configurationJobs.Count == 0);
        }

        /// <summary>
        /// Returns null when the queue is empty.
        /// </summary>
        public ConfigurationJob GetAwaitingJob()
        {
            ConfigurationJob configurationJob;
            _configurationJobs.TryPeek(out configurationJob);
            return configurationJob;
        }

        public void RemoveAwaitingJob()
        {
            ConfigurationJob configurationJob;
            _configurationJobs.TryDequeue(out configurationJob);
        }

        /// <summary>
        /// With an empty queue, TryDequeue yields null and that null is what gets enqueued.
        /// </summary>
        public void MoveAvaitingJobToRejectedList()
        {
            ConfigurationJob configurationJob;
            _configurationJobs.TryDequeue(out configurationJob);
            _failedJobs.Enqueue(configurationJob);
        }
    }
}
