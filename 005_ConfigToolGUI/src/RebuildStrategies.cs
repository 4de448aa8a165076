/*
 * Converts old single-file profile stores into one XML file per profile. The generic base reads
 * the old file as a list through XMLDescriptionHandler; the area variant reads one AreaProfiles
 * object instead. For each profile, Rebuild builds a file name from the prefix, the profile's
 * name, the current UTC ticks and a running index. It then stores that name on the profile through
 * the setter delegate and writes the profile to that file. The concrete classes only fix the
 * profile type and pass two delegates, one reading profileName and one setting FileName.
 */
using System;
using System.Collections.Generic;
using ConfigToolGUI.ProfilesDescriptions;

namespace ConfigToolGUI
{
    /// <summary>
    /// Writes each profile of an old single-file store to its own file, named the way the main
    /// window names profile files (prefix, profile name, UTC time), predefined profiles included.
    /// </summary>
    public abstract class RebuildStrategyListImpl<T> : RebuildStrategy where T : class
    {
        /// <summary>
        /// Supplied by each subclass. Rebuild calls the first to read a profile's name and the
        /// second to record the file name it will be written to, once per profile.
        /// </summary>
        private readonly Func<T, string> _getName;
        private readonly Action<T, string> _setFileName;

        protected RebuildStrategyListImpl(string oldFileName, string newProfilePrefixName, Type type,
                                          Func<T, string> getName, Action<T, string> setFileName)
            : base(oldFileName, newProfilePrefixName, type)
        {
            _getName = getName;
            _setFileName = setFileName;
        }

        /// <summary>
        /// The old store is a list of the profiles.
        /// </summary>
        protected virtual IEnumerable<T> ReadOldProfiles()
        {
            // When the handler returns null, an empty list is used instead, so Rebuild writes no
            // files.
            return XMLDescriptionHandler.GetDataFromXml<List<T>>(OldFileName) ?? new List<T>();
        }

        public override void Rebuild()
        {
            // The index starts at 1 for the first profile. It keeps names apart when two profiles
            // share a name and the ticks value has not moved between iterations. Example: prefix
            // conf_apn_ and profile Home give conf_apn_Home_<ticks>_1.xml. MakeValidFileName turns
            // a name such as A/B into A_B.
            var index = 0;
            foreach (var profile in ReadOldProfiles())
            {
                index++;
                var fileName = MakeValidFileName(NewProfilePrefixName + _getName(profile) + "_" + DateTime.UtcNow.Ticks + "_" + index + ".xml");
                // The name is set before the write, so the object written out already holds the
                // file name it is stored under.
                _setFileName(profile, fileName);
                XMLDescriptionHandler.SetDataToXml(profile, fileName);
            }
        }
    }

    public class RebuildStrategyBasicConfigImpl : RebuildStrategyListImpl<CommonDeviceDescription>
    {
        public RebuildStrategyBasicConfigImpl(string oldFileName, string prefix, Type type)
            : base(oldFileName, prefix, type, p => p.profileName, (p, f) => p.FileName = f) { }
    }

    public class RebuildStrategyApnConfigImpl : RebuildStrategyListImpl<APNDescription>
    {
        public RebuildStrategyApnConfigImpl(string oldFileName, string prefix, Type type)
            : base(oldFileName, prefix, type, p => p.profileName, (p, f) => p.FileName = f) { }
    }

    public class RebuildStrategyIpConfigImpl : RebuildStrategyListImpl<IPDescription>
    {
        public RebuildStrategyIpConfigImpl(string oldFileName, string prefix, Type type)
            : base(oldFileName, prefix, type, p => p.profileName, (p, f) => p.FileName = f) { }
    }

    public class RebuildStrategyAreaConfigImpl : RebuildStrategyListImpl<SingleAreaProfile>
    {
        public RebuildStrategyAreaConfigImpl(string oldFileName, string prefix, Type type)
            : base(oldFileName, prefix, type, p => p.profileName, (p, f) => p.FileName = f) { }

        /// <summary>
        /// The old area store is one AreaProfiles object.
        /// </summary>
        protected override IEnumerable<SingleAreaProfile> ReadOldProfiles()
        {
            var old = XMLDescriptionHandler.GetDataFromXml<AreaProfiles>(OldFileName);
            // Only the allProfiles list of the old object is carried over; a null result gives an
            // empty list.
            return old == null ? new List<SingleAreaProfile>() : old.allProfiles;
        }
    }

    public class RebuildStrategyXpertConfigImpl : RebuildStrategyListImpl<SingleXpertProfile>
    {
        public RebuildStrategyXpertConfigImpl(string oldFileName, string prefix, Type type)
            : base(oldFileName, prefix, type, p => p.profileName, (p, f) => p.FileName = f) { }
    }
}
