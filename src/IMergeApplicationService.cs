/*
 * Declares the merge step that combines the tool's hardware configuration with devices converted
 * during migration and returns the merged devices.
 */
using System.Collections.Generic;
using Vector.HardwareConfigurator.Model;
using Vector.HardwareConfigurator.Model.AbstractDataModel;

namespace Vector.HardwareConfigurator.Migration
{
    public interface IMergeApplicationService
    {
        IEnumerable<MigrationDevice> Merge(HardwareConfiguration vectorToolCfg, IEnumerable<MigrationDevice> convertedDevices);
    }
}
