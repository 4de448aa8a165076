/*
 * Event data that carries the identification and transport medium of a device connection. Both are
 * set once in the constructor and can be changed later through the setters.
 */
using System;

namespace WelvoVia.Centaur.SerialDeviceCommunication
{
    public class DeviceConnectionReadyEventArgs : EventArgs
    {
        public DeviceConnectionReadyEventArgs(Common.DeviceIdentification deviceIdent, Common.TransportMedium medium)
        {
            DeviceIdent = deviceIdent;
            Medium = medium;
        }

        public Common.DeviceIdentification DeviceIdent { get; set; }
        public Common.TransportMedium Medium { get; set; }
    }
}
