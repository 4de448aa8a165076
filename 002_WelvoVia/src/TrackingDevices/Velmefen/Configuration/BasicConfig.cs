/*
 * Describes the CONFIG payload, whose values run positionally from phoneWelvoVia to
 * eventMinSpeedDirChg; the constructor taking a set copies only the CIDs a BasicConfigSet supports
 * into the empty set the base constructor created.
 */
namespace TrackingDevices.Velmefen.Configuration
{
    /// <summary>
    /// Velmefen's CONFIG message class.
    /// </summary>
    public class BasicConfig : ConfigPayloadBase
    {
        public BasicConfig()
        {
        }

        public BasicConfig(BasicConfigSet set)
        {
            Configurations.AddSupported(set);
        }

        public new BasicConfigSet Configurations
        {
            // The cast holds only while configurations is a BasicConfigSet, as CreateConfigSubset
            // makes it.
            get { return (BasicConfigSet)configurations; }
            set { configurations = value; }
        }

        public override ConfigID FirstCID
        {
            get { return ConfigID.phoneWelvoVia; }
        }

        public override ConfigID LastCID
        {
            get { return ConfigID.eventMinSpeedDirChg; }
        }

        public override string ToString()
        {
            return "CONFIG";
        }

        protected override void CreateConfigSubset()
        {
            Configurations = new BasicConfigSet();
        }
    }
}
