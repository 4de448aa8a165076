using System;
using System.Collections.Generic;
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Messaging.Buffers {
    /// <summary>
    /// Collects the received bytes per connection, since a frame may span several reads, and
    /// hands them to a message processor that returns how many bytes it consumed.
    /// </summary>
    public class DeviceBufferCollection {
        private readonly Dictionary<UInt32, DeviceMessage> buffers = new Dictionary<UInt32, DeviceMessage>();

        /// <summary>
        /// Appends the message's bytes to the buffer of its connection.
        /// </summary>
        public void Add(DeviceMessage msg) {
            lock (this.buffers) {
                DeviceMessage buffered;
                this.buffers.TryGetValue(msg.ConnectionID, out buffered);
                this.buffers[msg.ConnectionID] = DeviceMessage.Concat(buffered, msg);
            }
        }

        /// <summary>
        /// Hands the buffered bytes of the connection to the processor and drops the bytes it
        /// consumed; the rest waits for the next read.
        /// </summary>
        public void TriggerProcessing(UInt32 connectionID, MessageProcessorDelegate processor) {
            lock (this.buffers) {
                DeviceMessage buffered;
                if (!this.buffers.TryGetValue(connectionID, out buffered))
                    return;

                int consumed = processor(buffered.Copy());
                if (consumed >= buffered.MessageBytes.Length)
                    this.buffers.Remove(connectionID);
                else if (consumed > 0) {
                    DeviceMessage rest = new DeviceMessage(new byte[0], buffered.Medium, connectionID);
                    DeviceMessage.InsertAtBeginning(buffered, consumed, rest);
                    this.buffers[connectionID] = rest;
                }
            }
        }
    }
}
