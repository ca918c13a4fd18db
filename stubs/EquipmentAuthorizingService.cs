// Stand-in for the licence service (EquipmentAuthorizingService): how many cabinets the licence
// lets the program show. It always refuses: it authorizes no cabinet. No key, setting or date passes it.
using Singleton;

namespace SI.ControllerMode.Equipment
{
    public class EquipmentAuthorizingService : NormalSingleton<EquipmentAuthorizingService>
    {
        /// <summary>
        /// Number of cabinets the licence authorizes (-1 would mean no limit): always 0.
        /// </summary>
        public int Authorizing()
        {
            return 0;
        }
    }
}
