// Stand-in for the host program's plug-in API (see README): a table of the four hardware types
// that the migration knows, each with the Hwtype number that settings files use here.
using System.Collections.Generic;
using Vector.HardwareConfigurator.Plugins;

namespace Host
{
    public class PluginApiService : IPluginApiService
    {
        private static readonly Dictionary<int, IHWType> HwTypes = new Dictionary<int, IHWType>
        {
            { 1, new HardwareType("VN5610", 1) },
            { 2, new HardwareType("VN5610A", 2) },
            { 3, new HardwareType("VN5640", 3) },
            { 4, new HardwareType("VT6306", 4) }
        };

        /// <summary>
        /// Throws KeyNotFoundException for a number that is not in the table.
        /// </summary>
        public IHWType GetHWType(int hwType)
        {
            return HwTypes[hwType];
        }

        private class HardwareType : IHWType
        {
            public HardwareType(string hwName, uint hwType)
            {
                HWName = hwName;
                HWType = hwType;
            }

            public string HWName { get; }
            public uint HWType { get; }
        }
    }
}
