using System.Collections.Generic;

namespace Vector.HardwareConfigurator.ConfigurationCommon
{
    public interface IXlApiService
    {
        /// <summary>
        /// Stores the settings of every attached channel based network access device as a backup.
        /// </summary>
        void BackUpAllV2Devices();

        /// <summary>
        /// The text of each backed up .vaset file.
        /// </summary>
        IEnumerable<string> GetBackupVasetContents();
    }
}
