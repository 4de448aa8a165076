/*
 * Holds one CAN parameter entry as text fields and analyses it against an example frame. The frame
 * is set as hex text and kept both as that text and as a string of bits. GetAedPositionData reads
 * the LenInBts-bit field that ends PosInBts bits before the frame's end, stores its value for
 * GetAedData, GetUnsignedValue and GetSignedValue, and reports per frame byte whether the field
 * covers it. GetAedMatchMask compares MatchVal with the frame at MatchPosInBts and reports per
 * byte whether the bits agree. A frame must be set before either analysis, and GetAedPositionData
 * must run before the value getters, which otherwise see 0.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TrackingDevices.Velmefen.Configuration;

namespace ConfigToolGUI.ProfilesDescriptions
{
    public class CanParameterList : System.ICloneable
    {
        /// <summary>
        /// Per-byte result: NA where the byte holds no bit of the field or match, NoMatch where a
        /// compared bit differs, HalfMatch where the byte is only partly covered
        /// (GetAedPositionData) or partly compared without a difference (GetAedMatchMask),
        /// FullMatch where all eight bits are covered or agree.
        /// </summary>
        public enum MatchType
        {
            NA,
            NoMatch,
            HalfMatch,
            FullMatch,
        }

        /// <summary>
        /// One position per bit of a 64-bit frame, grouped into eight bytes for the results.
        /// </summary>
        private const int MASK_SIZE_IN_BITS = 64;

        #region fields
        /// <summary>
        /// Frame as '0' and '1' characters, null until SetExampleCanFrameFromText first receives
        /// text that differs from the stored string.
        /// </summary>
        private string _bitRepresentationOfCanFrame;
        private string _stringRepresentationOfCanFrame = string.Empty;
        /// <summary>
        /// Field value left by the last GetAedPositionData call, and 0 before that.
        /// </summary>
        long _aedValue;
        /// <summary>
        /// GetAedMatchMask returns this array itself, so every caller shares it and sees only the
        /// latest result.
        /// </summary>
        private MatchType[] _matchList = new MatchType[8];
        #endregion
        #region custom properties
        public string ListIndex { get; set; }
        public string UsersDescription { get; set; }
        public string UsersName { get; set; }
        #endregion

        #region CAN config file properties
        public string CanMessageId { get; set; }
        public string PosInBts { get; set; }
        public string LenInBts { get; set; }
        public string ValidTh { get; set; }
        public string ValidityType { get; set; }
        public string MatchVal { get; set; }
        public string MatchPosInBts { get; set; }
        public string MatchLenInBts { get; set; }
        #endregion

        #region custom methods
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Copies every public property, but not the example frame, AED value or match list, so the
        /// clone needs its own frame set before analysis.
        /// </summary>
        public CanParameterList Clone()
        {
            var canParam = new CanParameterList()
            {
                CanMessageId = this.CanMessageId,
                PosInBts = this.PosInBts,
                LenInBts = this.LenInBts,
                ValidTh = this.ValidTh,
                ValidityType = this.ValidityType,
                ListIndex = this.ListIndex,
                UsersDescription = this.UsersDescription,
                UsersName = this.UsersName,
                MatchVal = this.MatchVal,
                MatchPosInBts = this.MatchPosInBts,
                MatchLenInBts = this.MatchLenInBts

            };

            return canParam;
        }

        /// <summary>
        /// An entry counts as filled once it has a message id, and FromDeviceConfigs leaves that
        /// null when the device answer lacks the key.
        /// </summary>
        public bool IsCanParameterFilled()
        {
            return this.CanMessageId != null;
        }

        public bool IsParameterListDefault()
        {
            bool isDefault = true;

            // Compares exact text, so a value written another way, such as "00" for PosInBts, is
            // not default.
            isDefault = this.CanMessageId == "00000000" &&
                        this.PosInBts == "0" &&
                        this.LenInBts == "8" &&
                        this.ValidTh == "00000000" &&
                        this.ValidityType == "00" &&
                        this.MatchVal == "00000000" &&
                        this.MatchPosInBts == "0" &&
                        this.MatchLenInBts == "0";

            return isDefault;
        }

        /// <summary>
        /// Marks all 64 bit positions as outside the field before GetAedPositionData marks the
        /// covered ones.
        /// </summary>
        private MatchType[] GetEmptyMatchList()
        {
            var masklist = new MatchType[MASK_SIZE_IN_BITS];

            for (int i = 0; i < MASK_SIZE_IN_BITS; i++)
            {
                masklist[i] = MatchType.NA;
            }

            return masklist;
        }

        public string GetAedData()
        {
            // A null LenInBts gives 0 and a non-numeric one throws FormatException. With LenInBts
            // 12 and a value of 0xABC the result is "0ABC".
            var msgLen = System.Convert.ToInt16(this.LenInBts);

            if (msgLen <= 8) // byte
            {
                return this._aedValue.ToString("X2");
            }
            else if (msgLen <= 16) // 1 word
            {
                return this._aedValue.ToString("X4");
            }
            else if (msgLen <= 24) // 3 bytes
            {
                return this._aedValue.ToString("X6");
            }
            else // 1 dword
            {
                return this._aedValue.ToString("X8");
            }
        }

        /// <summary>
        /// Positions count from the frame's end: with a 64-bit frame, LenInBts 8 and PosInBts 0,
        /// the field is bits 56..63, the last byte.
        /// </summary>
        public MatchType[] GetAedPositionData()
        {
            var matchList = GetEmptyMatchList();

            var msgLen = System.Convert.ToInt16(this.LenInBts);
            var posAed = 0;
            var aedVal = 0;

            // get frame data which defines AED
            for (int i = 0; i < msgLen; i++)
            {
                int pos = 0;
                try
                {
                    // pos indexes both the frame string and the 64-entry list, so it must lie
                    // within both.
                    pos = _bitRepresentationOfCanFrame.Length - msgLen - System.Convert.ToInt16(this.PosInBts) + i;
                }
                catch (FormatException)
                {
                }

                matchList[pos] = MatchType.FullMatch;

                // Bits are read first to last as most to least significant: LenInBts 4 with bits
                // 1010 adds 8 (i = 0) and 2 (i = 2), giving 10.
                if (_bitRepresentationOfCanFrame[pos] != '0')
                {
                    var y = (msgLen - i - 1);
                    aedVal = aedVal + (int)Math.Pow((double)2, (double)y);
                }
            }

            _aedValue = aedVal;

            // analyze match bit positions
            var finalList = new MatchType[8];

            // Folds each run of eight positions into one result. With LenInBts 12 and PosInBts 0
            // on a 64-bit frame, byte 7 is FullMatch, byte 6 is HalfMatch (4 of 8 bits) and the
            // rest are NA.
            for (int i = 0; i < MASK_SIZE_IN_BITS; i = i + 8)
            {
                int naCount = 0;
                int matchCount = 0;

                for (int byteInList = 0; byteInList < 8; byteInList++)
                {
                    if (matchList[i + byteInList] == MatchType.NA)
                    {
                        naCount++;
                    }

                    if (matchList[i + byteInList] == MatchType.FullMatch)
                    {
                        matchCount++;
                    }
                }

                if (naCount == 8)
                {
                    finalList[i / 8] = MatchType.NA;
                }
                else if (matchCount == 8)
                {
                    finalList[i / 8] = MatchType.FullMatch;
                }
                else
                {
                    finalList[i / 8] = MatchType.HalfMatch;
                }
            }

            return finalList;
        }

        public int GetUnsignedValue()
        {
            var value = GetAedData();

            // Swaps the byte order of the hex text before parsing, so "1234" becomes "3412", read
            // as 13330.
            var valueWithFlippedFields = FlipFields(value);

            var signedValue = System.Convert.ToInt32(valueWithFlippedFields.ToString(), 16);

            return signedValue;
        }

        public int GetSignedValue()
        {
            var unsignedValue = GetUnsignedValue();

            // Two's complement over the width of the value (four bits per hex digit of GetAedData);
            // for example an 8-bit FF gives -1. A 32-bit value is already signed.
            var widthInBits = GetAedData().Length * 4;
            if (widthInBits >= 32 || (unsignedValue & (1 << (widthInBits - 1))) == 0)
            {
                return unsignedValue;
            }
            // A 16-bit unsigned value of 65534 gives 65534 - 65536 = -2.
            return unsignedValue - (1 << widthInBits);
        }

        static StringBuilder FlipFields(string data)
        {
            StringBuilder valueWithFlippedFields = new StringBuilder();
        
            // Takes two-character pairs from last to first, and a trailing odd character is
            // dropped, as "ABC" gives "AB".
            for (int i = data.Length / 2; i > 0; i--)
            {
                valueWithFlippedFields.Append(data.Substring((i * 2) - 2, 2)); 
            }

            return valueWithFlippedFields;
        }

        public MatchType[] GetAedMatchMask()
        {
            // Clearing on each call keeps no result from an earlier frame or match, and bytes
            // untouched below stay NA.
            for (int i = 0; i < 8; i++)
            {
                this._matchList[i] = MatchType.NA;
            }

            // Per-bit state, one character per bit of 64: 'n' not compared, 'b' equal to the match
            // value, 'm' different.
            StringBuilder matchValueWithMask = new StringBuilder("nnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnnn");

            var matchValue = HexStringToBitString(this.MatchVal);

            var msgLen = System.Convert.ToInt16(this.MatchLenInBts);

            for (int i = 0; i < msgLen; i++)
            {
                // Nibbles are placed backwards from the field's end while bits inside a nibble
                // keep their order. With a 64-bit frame, MatchPosInBts 0 and MatchLenInBts 8, i =
                // 0..3 go to positions 60..63 and i = 4..7 to 56..59.
                int position = _bitRepresentationOfCanFrame.Length - System.Convert.ToInt16(this.MatchPosInBts) - (((i / 4) + 1) * 4) + i - ((i / 4) * 4);

                // Compares against the last MatchLenInBts bits of MatchVal, taken first to last.
                if (_bitRepresentationOfCanFrame[position] != matchValue[matchValue.Length - msgLen + i])
                {
                    matchValueWithMask[position] = 'm';
                }
                else
                {
                    matchValueWithMask[position] = 'b';
                }
            }

            // Each step reads one byte as two nibbles of the mask. A byte with any 'm' is NoMatch,
            // and a byte of only 'n' keeps NA.
            for (int i = 0; i < 16; i = i + 2)
            {
                var str1 = matchValueWithMask.ToString(i * 4, 4);
                var str2 = matchValueWithMask.ToString((i * 4) + 4, 4);

                if (str1 == "bbbb" && str2 == "bbbb")
                {
                    this._matchList[i / 2] = MatchType.FullMatch;
                }
                else if ((str1.Contains("n") || str2.Contains("n")) &&
                        (!str1.Contains("m") && !str2.Contains("m")) &&
                        (str1.Contains("b") || str2.Contains("b")))
                {
                    this._matchList[i / 2] = MatchType.HalfMatch;
                }
                else if(str1.Contains("m") || str2.Contains("m"))
                {
                    this._matchList[i / 2] = MatchType.NoMatch;
                }
            }

            return _matchList;
        }

        internal void SetExampleCanFrame(Dictionary<TextBox, string> listOfCanFrameFields)
        {
            var strBuilder = new StringBuilder();
            // Concatenates the TextBox texts in the dictionary's enumeration order, and the
            // dictionary's string values are not used.
            foreach (var canFrameField in listOfCanFrameFields)
            {
                strBuilder.Append(canFrameField.Key.Text);
            }

            SetExampleCanFrameFromText(strBuilder.ToString());
        }

        /// <summary>
        /// The frame as hex text, first byte first.
        /// </summary>
        internal void SetExampleCanFrameFromText(string frame)
        {
            // Skips the conversion when the text is unchanged.
            if (this._stringRepresentationOfCanFrame != frame)
            {
                this._stringRepresentationOfCanFrame = frame;
                this._bitRepresentationOfCanFrame = HexStringToBitString(this._stringRepresentationOfCanFrame);
            }
        }

        /// <summary>
        /// Hex digits of either case are converted; other characters are silently dropped, which
        /// shortens the bit string.
        /// </summary>
        private string HexStringToBitString(string stringRepresentationOfCanFrame)
        {
            var strBuilder = new StringBuilder();

            // Each hex digit becomes four bits, most significant first, so "A5" gives 10100101.
            foreach (var s in stringRepresentationOfCanFrame.ToLowerInvariant())
            {
                switch (s)
                {
                    case '0':
                        strBuilder.Append("0000");
                        break;
                    case '1':
                        strBuilder.Append("0001");
                        break;
                    case '2':
                        strBuilder.Append("0010");
                        break;
                    case '3':
                        strBuilder.Append("0011");
                        break;
                    case '4':
                        strBuilder.Append("0100");
                        break;
                    case '5':
                        strBuilder.Append("0101");
                        break;
                    case '6':
                        strBuilder.Append("0110");
                        break;
                    case '7':
                        strBuilder.Append("0111");
                        break;
                    case '8':
                        strBuilder.Append("1000");
                        break;
                    case '9':
                        strBuilder.Append("1001");
                        break;
                    case 'a':
                        strBuilder.Append("1010");
                        break;
                    case 'b':
                        strBuilder.Append("1011");
                        break;
                    case 'c':
                        strBuilder.Append("1100");
                        break;
                    case 'd':
                        strBuilder.Append("1101");
                        break;
                    case 'e':
                        strBuilder.Append("1110");
                        break;
                    case 'f':
                        strBuilder.Append("1111");
                        break;
                }
            }

            return strBuilder.ToString();
        }

        internal bool IsValidCanParam()
        {
            // Only the four position and length fields are checked, and only that they parse as
            // int. Ranges, the message id and the hex fields are not checked.
            int tmp;
            if (false == int.TryParse(this.PosInBts, out tmp))
            { return false; }
            if (false == int.TryParse(this.LenInBts, out tmp))
            { return false; }
            if (false == int.TryParse(MatchPosInBts, out tmp))
            { return false; }
            if (false == int.TryParse(MatchLenInBts, out tmp))
            { return false; }

            return true;
        }

        /// <summary>
        /// One entry of the device's CAN parameter list, from its answer to an XCONFIG read; fields
        /// the answer leaves out stay null.
        /// </summary>
        internal static CanParameterList FromDeviceConfigs(IDictionary<ConfigID, string> configs)
        {
            // A missing key gives null instead of throwing.
            Func<ConfigID, string> value = cid => configs.ContainsKey(cid) ? configs[cid] : null;
            return new CanParameterList
            {
                ListIndex = value(ConfigID.cmdParamListCANListIdx),
                CanMessageId = value(ConfigID.cmdParamListCANMsgID),
                PosInBts = value(ConfigID.cmdParamListCANPosInBts),
                LenInBts = value(ConfigID.cmdParamListCANLngtInBts),
                ValidTh = value(ConfigID.cmdParamListCANValidTH),
                ValidityType = value(ConfigID.cmdParamListCANValidityType),
                MatchVal = value(ConfigID.cmdParamListCANMatchVal),
                MatchPosInBts = value(ConfigID.cmdParamListCANMatchPosInBts),
                MatchLenInBts = value(ConfigID.cmdParamListCANMatchLnthInBts)
            };
        }
    }
}
#endregion
