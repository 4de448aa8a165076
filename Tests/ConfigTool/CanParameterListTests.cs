/*
 * Covers the CAN parameter list entry used by the configuration tool. It builds entries from
 * XCONFIG ParamListCAN answers parsed by the serial protocol, marks which bytes of an eight-byte
 * example frame belong to the parameter and to its match field, and reads the parameter as
 * unsigned and signed numbers. Each entry from the Parameter helper has the same message id and a
 * match on the frame's last byte with the value 33.
 */
using System.Linq;
using ConfigToolGUI.ProfilesDescriptions;
using NUnit.Framework;
using TrackingDevices.Velmefen;
using TrackingDevices.Velmefen.Configuration.XConfigs;

namespace WelvoVia.Tests.ConfigTool
{
    /// <summary>
    /// The CAN analyser: a parameter's bits are taken from the example frame counted from its
    /// right end and read little endian.
    /// </summary>
    [TestFixture, Timeout(10000)]
    public class CanParameterListTests
    {
        /// <summary>
        /// Position and length are counts in bits given as strings. The match field spans bits 0 to
        /// 7, which the tests find in the last byte of the frame.
        /// </summary>
        private static CanParameterList Parameter(string pos, string len)
        {
            return new CanParameterList { CanMessageId = "18FEF100", PosInBts = pos, LenInBts = len, MatchVal = "00000033", MatchPosInBts = "0", MatchLenInBts = "8" };
        }

        [Test]
        public void ParameterListEntriesReadFromTheDeviceFillTheGridRows()
        {
            // Two XCONFIG responses, each ended by a carriage return, go through the serial
            // protocol, and the payload of each parsed message is an XpertConfig.
            var answers = Protocols.SerialProtocolTests.ProcessSerial(
                "RESPONSE:XCONFIG=471,3,0,18FEF100,8,16,0000FFFF,01,00000033,0,8\r" +
                "RESPONSE:XCONFIG=471,4,0,00000000,0,8,00000000,00,00000000,0,0\r")
                .Select(m => (XpertConfig)((VelmefenMessage)m.ParsedMessage).Payload).ToList();
            Assert.AreEqual(XConfigID.ParamListCAN, answers[0].SubCommand);

            // The entry takes list index 3 and then the fields from 18FEF100 onward in the order
            // of the answer, as the assertion pairs them.
            var entry = CanParameterList.FromDeviceConfigs(answers[0].Configurations.Configs);
            Assert.AreEqual(new[] { "3", "18FEF100", "8", "16", "0000FFFF", "01", "00000033", "0", "8" },
                            new[] { entry.ListIndex, entry.CanMessageId, entry.PosInBts, entry.LenInBts, entry.ValidTh, entry.ValidityType, entry.MatchVal, entry.MatchPosInBts, entry.MatchLenInBts });
            Assert.IsFalse(entry.IsParameterListDefault());
            // The second answer, with zero id, zero lengths and zero values, counts as the default
            // entry.
            Assert.IsTrue(CanParameterList.FromDeviceConfigs(answers[1].Configurations.Configs).IsParameterListDefault());
        }

        [Test]
        public void FrameCheckMarksTheParameterBytesAndReadsItLittleEndian()
        {
            var parameter = Parameter("0", "16");
            // The frame text is 16 hex digits, that is eight bytes, and bit position 0 starts at
            // its right end.
            parameter.SetExampleCanFrameFromText("0000000000001234");
            // Position 0 with length 16 covers the last two bytes, 12 and 34, so only indexes 6
            // and 7 are FullMatch.
            var position = parameter.GetAedPositionData();

            CollectionAssert.AreEqual(new[] { CanParameterList.MatchType.NA, CanParameterList.MatchType.NA, CanParameterList.MatchType.NA, CanParameterList.MatchType.NA,
                                              CanParameterList.MatchType.NA, CanParameterList.MatchType.NA, CanParameterList.MatchType.FullMatch, CanParameterList.MatchType.FullMatch }, position);
            // GetAedData gives the bytes in frame order, while the value reads them little endian:
            // 12 as the low byte and 34 as the high byte gives 0x3412.
            Assert.AreEqual("1234", parameter.GetAedData());
            Assert.AreEqual(0x3412, parameter.GetUnsignedValue());
        }

        [Test]
        public void NegativeEightBitFieldGivesANegativeSignedValue()
        {
            // Bits 8 to 15 select the second byte from the right, which is FF in the frame below.
            var parameter = Parameter("8", "8");
            parameter.SetExampleCanFrameFromText("000000000000FF00");
            // Each time the frame changes, this call comes before the values are read.
            parameter.GetAedPositionData();
            Assert.AreEqual(255, parameter.GetUnsignedValue());
            // Read as a signed 8-bit field, FF is -1, while 7f stays 127.
            Assert.AreEqual(-1, parameter.GetSignedValue());

            parameter.SetExampleCanFrameFromText("0000000000007f00");
            parameter.GetAedPositionData();
            Assert.AreEqual(127, parameter.GetSignedValue());
        }

        [Test]
        public void MatchValueIsComparedWithTheFrameBytes()
        {
            var parameter = Parameter("0", "8");
            parameter.SetExampleCanFrameFromText("0000000000000033");
            // The match value 33 is compared at bits 0 to 7, the last frame byte, and the other
            // bytes stay NA.
            var mask = parameter.GetAedMatchMask();
            Assert.AreEqual(CanParameterList.MatchType.FullMatch, mask[7]);
            Assert.AreEqual(CanParameterList.MatchType.NA, mask[6]);

            // Changing only the last byte to 31 turns that slot into NoMatch.
            parameter.SetExampleCanFrameFromText("0000000000000031");
            Assert.AreEqual(CanParameterList.MatchType.NoMatch, parameter.GetAedMatchMask()[7]);
        }
    }
}
