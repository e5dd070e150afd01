// Stand-in for the host program's device driver service (see README): no device is attached here,
// so nothing is backed up, and the backups are the .vaset files of the folder it is given.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vector.HardwareConfigurator.ConfigurationCommon;

namespace Host
{
    public class XlApiService : IXlApiService
    {
        private readonly string mBackupFolder;

        public XlApiService(string backupFolder)
        {
            mBackupFolder = backupFolder;
        }

        public void BackUpAllV2Devices()
        {
        }

        public IEnumerable<string> GetBackupVasetContents()
        {
            return Directory.GetFiles(mBackupFolder, "*.vaset").OrderBy(path => path).Select(File.ReadAllText).ToList();
        }
    }
}
