using System;

namespace SerialDeviceDetection
{
    /// <summary>
    /// estimator base class that has a check method that checks if data is a device informaion/response
    /// </summary>
    public abstract class DeviceEstimatorBase
    {
        public enum EstimatorType { AnyVelmefen, StDx, Ipx, Any, Periodic };

        /// <summary>
        /// Called once per received line, without its trailing newline. Must return true only for
        /// this device type's signature.
        /// </summary>
        public abstract bool check(string line);

        /// <summary>
        /// How long the scanner listens on a port before giving up; the scanner uses the largest
        /// value among all estimators.
        /// </summary>
        public int NewDeviceTimeoutMs { get; set; }

        [Obsolete("Please use factory method")]
        public DeviceEstimatorBase() 
        { 
            // Default listening time of one second per port.
            NewDeviceTimeoutMs = 1000;
        }

        public static DeviceEstimatorBase EstimatorFactory(EstimatorType estimatorType)
        {
            switch (estimatorType)
            {
                case EstimatorType.AnyVelmefen:
                    return new DeviceEstimatorAnyVelmefen();
                case EstimatorType.StDx:
                    return new DeviceEstimatorSTDx();
                case EstimatorType.Ipx:
                    return new DeviceEstimatorIPX();
                case EstimatorType.Any:
                    return new DeviceEstimatorAny();
                // The periodic trace lines (D:MAIN, C:MAIN, S:MAIN, D:GPS) that the STDx estimator
                // checks for.
                case EstimatorType.Periodic:
                    return new DeviceEstimatorSTDx();
            }
            // Reached for enum values that have no case above, such as values cast from integers.
            throw new NotSupportedException("The estimator type " + estimatorType + " is not recognized.");
        }
    }


    /// <summary>
    /// estimator for Velmefen devices HDx, TT, TDx
    /// </summary>
    [Obsolete("Please use factory method placed in DeviceEstimatorBase class")]
    public class DeviceEstimatorAnyVelmefen : DeviceEstimatorBase
    {
        public override bool check(string line)
        {
            if (line.StartsWith("D:MAIN"))
            {
                return true;
            }
            
            return false;
        }
    }

    /// <summary>
    /// estimator for Velmefen device sTDx
    /// </summary>
    [Obsolete("Please use factory method placed in DeviceEstimatorBase class")]
    public class DeviceEstimatorSTDx : DeviceEstimatorBase
    {
        public override bool check(string line)
        {
            if(line.StartsWith("D:MAIN") || line.StartsWith("C:MAIN") || line.StartsWith("S:MAIN")
                || line.StartsWith("D:GPS"))
            {
                return true;
            }
            
            return false;
        }
    }

    /// <summary>
    /// estimator for Velmefen device IPX
    /// </summary>
    [Obsolete("Please use factory method placed in DeviceEstimatorBase class")]
    public class DeviceEstimatorIPX : DeviceEstimatorBase
    {
        public override bool check(string line)
        {
            // Matches only lines that start with ":" and are exactly 16 characters long once the
            // "\n" has been removed; a kept "\r" counts as a character.
            if(line.StartsWith(":") && line.Length == 16)
            {
                return true;
            }
            
            return false;
        }
    }


    /// <summary>
    /// default estimator for any device in any form
    /// </summary>
    [Obsolete("Please use factory method placed in DeviceEstimatorBase class")]
    public class DeviceEstimatorAny : DeviceEstimatorBase
    {
        public override bool check(string line)
        {
            // Matches any line, including an empty one, so every port that opens counts as a
            // device. Put it last in the estimator list.
            return true;
        }
    }
}
