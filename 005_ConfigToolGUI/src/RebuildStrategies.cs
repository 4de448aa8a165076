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
        protected RebuildStrategyListImpl(string oldFileName, string newProfilePrefixName, Type type)
            : base(oldFileName, newProfilePrefixName, type)
        {
            GeneratePredefined = true;
        }

        protected abstract IEnumerable<T> ReadOldProfiles();
        protected abstract string GetName(T profile);
        protected abstract bool IsPredefined(T profile);
        protected abstract void SetFileName(T profile, string fileName);

        public override void Rebuild()
        {
            var index = 0;
            foreach (var profile in ReadOldProfiles())
            {
                index++;
                if (IsPredefined(profile) && !GeneratePredefined)
                {
                    continue;
                }
                var fileName = MakeValidFileName(NewProfilePrefixName + GetName(profile) + "_" + DateTime.UtcNow.Ticks + "_" + index + ".xml");
                SetFileName(profile, fileName);
                XMLDescriptionHandler.SetDataToXml(profile, fileName);
            }
        }
    }

    public class RebuildStrategyBasicConfigImpl : RebuildStrategyListImpl<CommonDeviceDescription>
    {
        public RebuildStrategyBasicConfigImpl(string oldFileName, string prefix, Type type) : base(oldFileName, prefix, type) { }
        protected override IEnumerable<CommonDeviceDescription> ReadOldProfiles() { return XMLDescriptionHandler.GetDataFromXml<List<CommonDeviceDescription>>(OldFileName) ?? new List<CommonDeviceDescription>(); }
        protected override string GetName(CommonDeviceDescription profile) { return profile.profileName; }
        protected override bool IsPredefined(CommonDeviceDescription profile) { return profile.isPredefined; }
        protected override void SetFileName(CommonDeviceDescription profile, string fileName) { profile.FileName = fileName; }
    }

    public class RebuildStrategyApnConfigImpl : RebuildStrategyListImpl<APNDescription>
    {
        public RebuildStrategyApnConfigImpl(string oldFileName, string prefix, Type type) : base(oldFileName, prefix, type) { }
        protected override IEnumerable<APNDescription> ReadOldProfiles() { return XMLDescriptionHandler.GetDataFromXml<List<APNDescription>>(OldFileName) ?? new List<APNDescription>(); }
        protected override string GetName(APNDescription profile) { return profile.profileName; }
        protected override bool IsPredefined(APNDescription profile) { return profile.isPredefined; }
        protected override void SetFileName(APNDescription profile, string fileName) { profile.FileName = fileName; }
    }

    public class RebuildStrategyIpConfigImpl : RebuildStrategyListImpl<IPDescription>
    {
        public RebuildStrategyIpConfigImpl(string oldFileName, string prefix, Type type) : base(oldFileName, prefix, type) { }
        protected override IEnumerable<IPDescription> ReadOldProfiles() { return XMLDescriptionHandler.GetDataFromXml<List<IPDescription>>(OldFileName) ?? new List<IPDescription>(); }
        protected override string GetName(IPDescription profile) { return profile.profileName; }
        protected override bool IsPredefined(IPDescription profile) { return profile.isPredefined; }
        protected override void SetFileName(IPDescription profile, string fileName) { profile.FileName = fileName; }
    }

    public class RebuildStrategyAreaConfigImpl : RebuildStrategyListImpl<SingleAreaProfile>
    {
        public RebuildStrategyAreaConfigImpl(string oldFileName, string prefix, Type type) : base(oldFileName, prefix, type) { }
        protected override IEnumerable<SingleAreaProfile> ReadOldProfiles() { var old = XMLDescriptionHandler.GetDataFromXml<AreaProfiles>(OldFileName); return old == null ? new List<SingleAreaProfile>() : old.allProfiles; }
        protected override string GetName(SingleAreaProfile profile) { return profile.profileName; }
        protected override bool IsPredefined(SingleAreaProfile profile) { return profile.isPredefined; }
        protected override void SetFileName(SingleAreaProfile profile, string fileName) { profile.FileName = fileName; }
    }

    public class RebuildStrategyXpertConfigImpl : RebuildStrategyListImpl<SingleXpertProfile>
    {
        public RebuildStrategyXpertConfigImpl(string oldFileName, string prefix, Type type) : base(oldFileName, prefix, type) { }
        protected override IEnumerable<SingleXpertProfile> ReadOldProfiles() { return XMLDescriptionHandler.GetDataFromXml<List<SingleXpertProfile>>(OldFileName) ?? new List<SingleXpertProfile>(); }
        protected override string GetName(SingleXpertProfile profile) { return profile.profileName; }
        protected override bool IsPredefined(SingleXpertProfile profile) { return profile.isPredefined; }
        protected override void SetFileName(SingleXpertProfile profile, string fileName) { profile.FileName = fileName; }
    }
}
