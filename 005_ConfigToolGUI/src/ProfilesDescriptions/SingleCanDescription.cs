/*
 * Describes a CAN bus profile: baud rate, endianness, user id, message-id mask and a list of
 * parameter entries. FindFitStoredConfig compares this description with stored ones, matching
 * top-level fields directly and parameters by ListIndex. It returns the first stored description
 * that matches, or else a new empty one.
 */
using System;
using System.Collections.Generic;

namespace ConfigToolGUI.ProfilesDescriptions
{
    public class SingleCanDescription : System.ICloneable
    {
        public string ProfilName { get; set; }
        public bool IsPredefined { get; set; }
        
        public string CanbusBaudRate { get; set; }
        public string Endian { get; set; }
        public string AedUserId { get; set; }
        public string MessageIdMask { get; set; }
        public List<CanParameterList> CanParametersList { get; set; }

        public override string ToString()
        {
            return ProfilName;
        }

        public object Clone()
        {
            var sCanDescriptionClone = new SingleCanDescription()
            {
                CanbusBaudRate = this.CanbusBaudRate,
                Endian = this.Endian,
                AedUserId = this.AedUserId,
                MessageIdMask = this.MessageIdMask,
            };

            // Only the list is new, and its CanParameterList objects are shared with the source.
            // ProfilName and IsPredefined are not copied, and a null CanParametersList makes this
            // constructor throw.
            var canParamList = new List<CanParameterList>(this.CanParametersList);

            sCanDescriptionClone.CanParametersList = canParamList;

            return sCanDescriptionClone;
        }

        internal SingleCanDescription FindFitStoredConfig(IEnumerable<SingleCanDescription> allCanDescriptions)
        {
            // With no match the caller gets a fresh description whose strings and list are null,
            // never null itself.
            var returnDesc = new SingleCanDescription();

            foreach (var item in allCanDescriptions)
            {
                if(this.Equals(item))
                {
                    return item;
                }
            }

            return returnDesc;
        }

        private bool Equals(SingleCanDescription canDescription)
        {
            if (canDescription == null)
            {
                return false;
            }

            // ProfilName agrees when either side is null or both are equal.
            if (this.CanbusBaudRate == canDescription.CanbusBaudRate &&
                this.Endian == canDescription.Endian &&
                this.AedUserId == canDescription.AedUserId &&
                (canDescription.ProfilName == null ||
                    canDescription.ProfilName == this.ProfilName ||
                    this.ProfilName == null) &&
                this.MessageIdMask == canDescription.MessageIdMask)
            {
                return IsCanParamEqual(canDescription.CanParametersList);
            }

            return false;
        }

        /// <summary>
        /// Only entries with the same ListIndex are compared, and user names and descriptions are
        /// ignored. Entries present on one side only are skipped, so if this has indexes 1 and 2
        /// and the other only 1, agreement on index 1 gives true.
        /// </summary>
        private bool IsCanParamEqual(List<CanParameterList> list)
        {
            foreach (var canParam in this.CanParametersList)
            {
                foreach (var item in list)
                {
                    if (canParam.ListIndex == item.ListIndex)
                    {
                        if (canParam.CanMessageId != item.CanMessageId ||
                        canParam.LenInBts != item.LenInBts ||
                        canParam.PosInBts != item.PosInBts ||
                        canParam.ValidTh != item.ValidTh ||
                        canParam.ValidityType != item.ValidityType ||
                        canParam.MatchVal != item.MatchVal ||
                        canParam.MatchPosInBts != item.MatchPosInBts ||
                        canParam.MatchLenInBts != item.MatchLenInBts)
                        {
                            return false;
                        }
                    }   
                }
            }
            return true;
        }
    }
}
