/*
 * Empty payload type that fixes its block ID to the minimum maintenance data block.
 */
using WelvoVia.Centaur.Common;

namespace TrackingDevices.Velmefen.Maintenance
{
  public class MinimumMTPayload : BlockPayload
  {
    public MinimumMTPayload() : base(MaintenanceBlockID.MinimumMaintenanceData)
    {
    }
  }
}
