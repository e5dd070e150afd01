/*
 * Declares conversions of settings files, given as paths or as full text, into migration devices;
 * device and application settings may come from separate sources, and a flag marks standalone
 * migration.
 */
using System.Collections.Generic;

namespace Vector.HardwareConfigurator.Migration
{
    public interface IMigrationService
    {
        IEnumerable<MigrationDevice> Migrate(string vasetPath);
        IEnumerable<MigrationDevice> Migrate(string deviceVasetPath, string appSettingsVasetPath);
        IEnumerable<MigrationDevice> Migrate(string deviceVasetPath, string appSettingsVasetPath, bool isStandaloneMigration);
        IEnumerable<MigrationDevice> MigrateFromFullText(string deviceVasetText, string appSettingsVasetText, bool isStandaloneMigration);
    }
}
