/*
 * Decides which text lines from a serial device pass a filter, and trims each passing line. A
 * Detector pairs a keyword with DetectorParam flags: Detect tests the line against the keyword in
 * the ways the flags select, and PrepareLine cuts the line at that keyword. KeyDetector swaps the
 * keyword test for a fixed pattern and keeps the inherited preparation.
 */
using System;
using System.Text.RegularExpressions;

namespace SerialDeviceDetection
{
    public class Detector
    {
        /// <summary>
        /// Each basic value is its own bit, so values combine with | and are tested one bit at a
        /// time with &amp;.
        /// </summary>
        [Flags]
        public enum DetectorParam
        {
            FilterKeyWord_Anywhere = 1, // line contains string
            FilterKeyWord_LineStartsWith = 2, // line starts with string

            PrepareLine_RemoveAllBeforeKeyWord = 4, // found:  asdf= 1341341 for "asdf="  1341341 Remains
            PrepareLine_RemoveAllBeforeAndKeyWord = 8, // found:  asdf= 1341341 for "asdf="  => 1341341 Remains
            PrepareLine_AddNewLine = 16,

            FilterKeyWord_LineStartsWithVelmefenTrace = 32,

            // Combinations used by the device models' filter lists.
            Regex = FilterKeyWord_LineStartsWith | PrepareLine_RemoveAllBeforeKeyWord | FilterKeyWord_LineStartsWithVelmefenTrace,
            StartsWith = FilterKeyWord_LineStartsWith | PrepareLine_RemoveAllBeforeKeyWord,
            Standard = FilterKeyWord_Anywhere | PrepareLine_RemoveAllBeforeKeyWord,

            // Combinations used by the single-device gateway's filter list: Allow passes a line
            // that starts with the keyword, Ignore lets the keyword stand anywhere in the line,
            // Terminator adds the newline again after the prepared line.
            Allow = FilterKeyWord_LineStartsWith | PrepareLine_RemoveAllBeforeKeyWord,
            AllowAndTerminator = Allow | PrepareLine_AddNewLine,
            AllowIgnore = Allow | FilterKeyWord_Anywhere,
            AllowIgnoreAndTerminator = AllowIgnore | PrepareLine_AddNewLine,
        }

        internal string DetectString { get; set; }
        internal DetectorParam DetectParam { get; set; }
       
        internal string NewLineString { get; set; }
        



        public Detector(string str, DetectorParam param)
        {
            DetectString = str;
            DetectParam = param;
        }


        /// <summary>
        /// The tests run in a fixed order and the first one that passes returns true. A line with
        /// several flags set passes if any one of its tests holds.
        /// </summary>
        internal virtual bool Detect(string line)
        {
            // A line containing UART is rejected before any flag is looked at, whatever the
            // keyword.
            if (line.Contains("UART"))
                return false;
            if ((DetectParam & DetectorParam.FilterKeyWord_Anywhere) == DetectorParam.FilterKeyWord_Anywhere)
                if (line.Contains(DetectString))
                    return true;

            if ((DetectParam & DetectorParam.FilterKeyWord_LineStartsWith) == DetectorParam.FilterKeyWord_LineStartsWith)
                if (line.StartsWith(DetectString))
                    return true;


            // The line passes if it contains "C:MAIN " followed by the keyword anywhere. For
            // example, "12 C:MAIN CONFIG=3" passes for "CONFIG=".
            if ((DetectParam & DetectorParam.FilterKeyWord_LineStartsWithVelmefenTrace) == DetectorParam.FilterKeyWord_LineStartsWithVelmefenTrace)
                if (line.Contains("C:MAIN " + DetectString ))
                    return true;


            return false;
        }

        /// <summary>
        /// Either remove flag cuts the line at the first place the keyword occurs. For "x CONFIG=5"
        /// with keyword "CONFIG=", RemoveAllBeforeKeyWord gives "CONFIG=5" and
        /// RemoveAllBeforeAndKeyWord gives "5".
        /// </summary>
        internal virtual string PrepareLine(string line)
        {
            int o;
            String retVal = line;
            if (((DetectParam & DetectorParam.PrepareLine_RemoveAllBeforeKeyWord) == DetectorParam.PrepareLine_RemoveAllBeforeKeyWord)||
                ((DetectParam & DetectorParam.PrepareLine_RemoveAllBeforeAndKeyWord) == DetectorParam.PrepareLine_RemoveAllBeforeAndKeyWord))
        {
                    o = line.IndexOf(DetectString);
                    if ((DetectParam & DetectorParam.PrepareLine_RemoveAllBeforeAndKeyWord) == DetectorParam.PrepareLine_RemoveAllBeforeAndKeyWord)
                        o = o + DetectString.Length;
                    retVal = line.Substring(o, (line.Length - o));
            }

            // NewLineString is added only when it is not "" and the AddNewLine flag is set.
            if (NewLineString != "" && ((DetectParam & DetectorParam.PrepareLine_AddNewLine) == DetectorParam.PrepareLine_AddNewLine))
                retVal = retVal.Insert(retVal.Length, NewLineString);

            // Leading whitespace is trimmed whatever the flags, so "CONFIG= 5" cut after the
            // keyword comes back as "5".
            return retVal.TrimStart();




        }
    }
    public class KeyDetector:Detector
    {



        public string key {get;set;}
        public DetectorParam key_param {get;set;}

        public KeyDetector(string key, DetectorParam key_param) : base(key, key_param){


        }

        /// <summary>
        /// This ignores the keyword and flags. It accepts only a line that is exactly ":" followed
        /// by 15 characters from A–F (either case), 0–9 or comma. For example, ":0123456789ABCDE"
        /// matches and ":0123" does not.
        /// </summary>
        internal override bool Detect(string line)
        {
            Regex regex;

            regex = new Regex(@"^:[A-F,0-9]{15}$", RegexOptions.IgnoreCase);

            return regex.Match(line).Success;
                      
        }




    }

}
