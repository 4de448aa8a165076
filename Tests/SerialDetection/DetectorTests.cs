/*
 * Table-driven checks of Detector and KeyDetector: Detect decides whether a trace line is taken,
 * and PrepareLine returns the text handed on. The parameter flags choose where the key may appear
 * and how the line is cut; for example "x Vbatt= 4012" with the cut-before-and-key flag gives
 * "4012".
 */
using NUnit.Framework;
using SerialDeviceDetection;
using P = SerialDeviceDetection.Detector.DetectorParam;

namespace WelvoVia.Tests.SerialDetection
{
    [TestFixture]
    public class DetectorTests
    {
        // key, parameters, trace line, the line handed on (null: refused)
        [TestCase("DBMSG: ", P.Standard, "12:00 DBMSG: 0123,EV", "DBMSG: 0123,EV")]
        [TestCase("Vbatt=", P.FilterKeyWord_Anywhere | P.PrepareLine_RemoveAllBeforeAndKeyWord, "x Vbatt= 4012", "4012")]
        [TestCase("CONFIG=", P.StartsWith, "CONFIG=1,2", "CONFIG=1,2")]
        [TestCase("CONFIG=", P.StartsWith, "RESPONSE:CONFIG=1,2", null)]
        [TestCase("CONFIG=", P.Regex, "12 C:MAIN CONFIG=1,2", "CONFIG=1,2")]
        [TestCase("CONFIG=", P.Regex, "D:MAIN CONFIG=1,2", null)]
        [TestCase("SW-V:", P.Standard, "UART SW-V: pit2", null)]
        [TestCase("SW-V:", P.Standard | P.PrepareLine_AddNewLine, "SW-V: pit2 1.00", "SW-V: pit2 1.00\n")]
        public void DetectorPassesCutsAndRefusesAsItsParametersSay(string key, P param, string line, string handedOn)
        {
            // NewLineString is set so that the add-new-line case appends "\n". A Standard key may
            // follow a time prefix but not "UART", and a StartsWith key rejects a RESPONSE:
            // prefix.
            var detector = new Detector(key, param) { NewLineString = "\n" };
            Assert.AreEqual(handedOn != null, detector.Detect(line));
            // PrepareLine is only checked for lines that Detect takes.
            if (handedOn != null)
                Assert.AreEqual(handedOn, detector.PrepareLine(line));
        }

        /// <summary>
        /// The passing line has fifteen characters after the colon, one of them a comma; fourteen
        /// hex digits fail, as does a line that does not start with the colon.
        /// </summary>
        [TestCase(":01234,6789abcDE", true)]
        [TestCase(":0123456789ABCD", false)]
        [TestCase("x:0123456789ABCDE", false)]
        public void KeyDetectorTakesOnlyAColonAndFifteenHexDigits(string line, bool passes)
        {
            Assert.AreEqual(passes, new KeyDetector(":", P.FilterKeyWord_LineStartsWith).Detect(line));
        }
    }
}
