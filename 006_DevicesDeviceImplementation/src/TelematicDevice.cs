/*
 * Shared base for every device model the factory builds except STD32 and STD35. Its protected
 * constructor registers the trace-line detectors common to all of them. Each subclass constructor
 * then runs after it and adds its own name, identifying patterns, capability flags and power mode
 * list. Mapping protocol power modes to list positions is left to the subclasses.
 */
using System;
using SerialDeviceDetection;

namespace Devices.DeviceImplementation
{
    public class TelematicDevice : Device
    {
        /// <summary>
        /// Protected, so only subclasses create it; Device's field initializer has already created
        /// the Filters list before this body runs.
        /// </summary>
        protected TelematicDevice()
        {
            Filters.Add(new Detector("D:GPS", Detector.DetectorParam.Regex));
            Filters.Add(new Detector("CONFIG=", Detector.DetectorParam.Regex));
            Filters.Add(new Detector("IPCONFIG=", Detector.DetectorParam.Regex));
            Filters.Add(new Detector("XCONFIG=", Detector.DetectorParam.Regex));
            // The RESPONSE:-prefixed config keys are registered with the StartsWith parameter,
            // unlike the bare keys above, which use Regex.
            Filters.Add(new Detector("RESPONSE:CONFIG=", Detector.DetectorParam.StartsWith));
            Filters.Add(new Detector("RESPONSE:IPCONFIG=", Detector.DetectorParam.StartsWith));
            Filters.Add(new Detector("RESPONSE:XCONFIG=", Detector.DetectorParam.StartsWith));            
            Filters.Add(new Detector("AREA=", Detector.DetectorParam.Regex));
            Filters.Add(new Detector("RESPONSE:AREA=", Detector.DetectorParam.Regex));
            // From here on the plain-text keys use the Standard parameter, except CIMEI=<, which
            // is registered as Regex.
            Filters.Add(new Detector("DBMSG: ", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("SW-V:", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("RTC:", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("pos fix", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("gsm status", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("app status", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("app timer", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("GSM Firmware", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("GPSVersion", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("Vbatt", Detector.DetectorParam.Standard));
            Filters.Add(new Detector("CIMEI=<", Detector.DetectorParam.Regex));
            Filters.Add(new Detector("PID22:SE", Detector.DetectorParam.Standard));
        }

        public override int ProtocolPowerModeToOrder(int powerModeFromProtocol)
        {
            throw new NotImplementedException();
        }

    }
}
