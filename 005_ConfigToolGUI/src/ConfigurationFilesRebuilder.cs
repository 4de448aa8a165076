/*
 * Converts data files kept in the old format. The constructor registers five strategies, each with
 * an old file name, a profile prefix and a description type. Run goes through them in that order,
 * and each one whose old file still exists is rebuilt and then has its old file moved aside.
 */
using System.Collections.Generic;
using System.Linq;

namespace ConfigToolGUI
{
    internal class ConfigurationFilesRebuilder
    {
        private readonly List<RebuildStrategy> _rebuildStrategies = new List<RebuildStrategy> ();

        public ConfigurationFilesRebuilder()
        {
           // The list order is the processing order; every strategy is handed its source file, the
           // prefix for new profiles and the type used to read the data.
           _rebuildStrategies.Add(new RebuildStrategyBasicConfigImpl(XMLDescriptionHandler.CommonDeviceProfilesFileName, "conf_bas_", typeof(ProfilesDescriptions.CommonDeviceDescription)));
           _rebuildStrategies.Add(new RebuildStrategyApnConfigImpl(XMLDescriptionHandler.ApnProfilesFileName, "conf_apn_", typeof(ProfilesDescriptions.APNDescription)));
           _rebuildStrategies.Add(new RebuildStrategyIpConfigImpl(XMLDescriptionHandler.IpProfilesFileName, "conf_ip__", typeof(ProfilesDescriptions.IPDescription)));
           _rebuildStrategies.Add(new RebuildStrategyAreaConfigImpl(XMLDescriptionHandler.AreaProfilesFileName, "conf_are_", typeof(ProfilesDescriptions.SingleAreaProfile)));
           _rebuildStrategies.Add(new RebuildStrategyXpertConfigImpl(XMLDescriptionHandler.XpertProfilesFileName, "conf_xpe_", typeof(ProfilesDescriptions.SingleXpertProfile)));
        }

        public void Run()
        {
            // Where is evaluated lazily, so each strategy's file check happens just before that
            // strategy runs.
            foreach (var rebuildStrategy in _rebuildStrategies.Where(rebuildStrategy => rebuildStrategy.IsOldSolutionUsed()))
            {
                rebuildStrategy.Rebuild();
                // Runs only after Rebuild returns; if Rebuild throws, the old file stays in place
                // and the strategy is picked again on the next Run.
                rebuildStrategy.CleanOldSolution();
            }            
        } 
    }
}
