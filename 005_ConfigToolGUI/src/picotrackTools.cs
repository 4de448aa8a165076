/*
 * Converts between meters and degree-based integer units. Latitude conversions use a fixed factor
 * of 111, and longitude conversions scale by an integer cosine of latitude. Every division
 * truncates toward zero.
 */
namespace ConfigToolGUI
{
    class picotrackTools
    {
        public picotrackTools()
        { }

        /// <summary>
        /// Converts deg. to meters
        /// </summary>
        /// <param name="uDegdistance"></param>
        /// <returns></returns>
        public static int latuDegToMeters(int uDegdistance)
        {
            // For example, 9009 gives 9009 * 111 / 1000 = 1000.
            int distanceinMeters = uDegdistance * 111 / 1000;
            return distanceinMeters;
        }

        /// <summary>
        /// Converts Meters to deg.
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static int latMetersTouDeg(int distance)
        {
            // For example, 1000 gives 1000000 / 111 = 9009.
            int udegdistanceLatMeters = distance * 1000 / 111;
            return udegdistanceLatMeters;
        }
        public static int lngMetersTouDeg(int distance, int latitude)
        {
            // For latitude 48000000, COS returns 67, so mm2Deg is 67 * 111177 / 100000 = 74, and
            // 100 meters gives 100000 / 74 = 1351.
            int mf = COS(latitude / 100);
            int mm2Deg = mf * 111177;
            mm2Deg /= 100000;
            int udegdistanceLngMeters = distance * 1000 / mm2Deg;
            return udegdistanceLngMeters;
        }
        public static int lnguDegtoMeters(int uDegDistance, int latitude)
        {
            // The same scale factor as lngMetersTouDeg, applied in the opposite direction.
            int mf = COS(latitude / 100);
            int mm2Deg = mf * 111177;
            mm2Deg /= 100000;
            int distanceinMeters = uDegDistance * mm2Deg / 1000;
            return distanceinMeters;
        }

        // (latitude in 100e- deg) 
        private static int COS(int x)
        {
            // The sign is dropped because the series below is even in x.
            if (x < 0)
                x *= -1;
            x /= 5730;//1/573 deg in 10E-4 deg

            int res;
            // With x = 100r, the result is 100(1 - r²/2 + r⁴/24). For x = 480000 the step above
            // gives 83, so res2 = 34, res4 = 1 and the result is 67.
            int res2 = (x * x) / 200;
            int res4 = (x * x * x * x);
            res4 /= 24000000;
            res = 100 - res2;
            res += res4;
            return res;
        }
    }
}
