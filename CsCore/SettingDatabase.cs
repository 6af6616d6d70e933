/*
 * Keeps per-user settings in a SQLite file and opens a fresh connection for every call. Each open
 * creates the folder and the tables when they are missing and writes the schema version row once.
 * The general info, connection and selected certificate are each kept as a single row. ApIds are
 * keyed by tenant code and employee id. When no tenant code is stored, GetConnectionInfo falls
 * back to a registry value.
 */
using System.Globalization;
using Microsoft.Win32;
using SQLite;

namespace CsCore
{
    /// <summary>
    /// The per-user settings in a SQLite file: the tables of IpcInfos.cs and the stored connection.
    /// </summary>
    public class SettingDatabase
    {
        public const int SchemaVersion = 1;

        public static string DatabasePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talvora", "SecureBrowser Pro", "Setting.db");

        private static SQLiteConnection Open()
        {
            // The folder must exist before SQLite can create the file on first use.
            Directory.CreateDirectory(Path.GetDirectoryName(DatabasePath));
            var db = new SQLiteConnection(DatabasePath);
            db.CreateTable<VersionInfo>();
            db.CreateTable<GeneralInfo>();
            db.CreateTable<ApIdInfo>();
            db.CreateTable<SelectedCertInfo>();
            db.CreateTable<ConnectionInfo>();
            // The version row is inserted only when no row with key 1 exists, so an existing value
            // is never rewritten.
            if (db.Find<VersionInfo>(1) == null)
            {
                db.Insert(new VersionInfo { Version = SchemaVersion });
            }
            return db;
        }

        /// <summary>
        /// Stores the current UI language and tells whether it differs from the one stored before.
        /// </summary>
        public bool UILanguageIsChanged()
        {
            using var db = Open();
            var culture = CultureInfo.CurrentUICulture.Name;
            var general = db.Find<GeneralInfo>(1);
            // A null general row compares unequal, so the first run stores the culture and returns
            // false. Example: stored "ja-JP" and current "en-US" stores "en-US" and returns true.
            if (general?.UICulture == culture)
            {
                return false;
            }
            db.InsertOrReplace(new GeneralInfo { UICulture = culture });
            return general != null;
        }

        /// <summary>
        /// The stored connection, never null. When none is stored, the tenant the installer
        /// provisioned is taken, unless ignoreUpdaterTenant.
        /// </summary>
        public ConnectionInfo GetConnectionInfo(bool ignoreUpdaterTenant)
        {
            using var db = Open();
            // Only the row with key 1 is read, matching the ID that SaveConnectionInfo forces.
            var info = db.Find<ConnectionInfo>(1) ?? new ConnectionInfo();
            if (string.IsNullOrEmpty(info.TenantCode) && !ignoreUpdaterTenant)
            {
                // The registry value is not saved here; it lives only in the returned object until
                // SaveConnectionInfo is called.
                info.TenantCode = ReadUpdaterTenantCode();
            }
            return info;
        }

        public void SaveConnectionInfo(ConnectionInfo info)
        {
            using var db = Open();
            // The ID is forced to 1, so saving replaces the single row instead of adding one.
            info.ID = 1;
            db.InsertOrReplace(info);
        }

        public SelectedCertInfo GetSelectedCert()
        {
            using var db = Open();
            return db.Table<SelectedCertInfo>().FirstOrDefault();
        }

        public void SaveSelectedCert(SelectedCertInfo info)
        {
            using var db = Open();
            // The delete-then-insert keeps at most one selected certificate row.
            db.DeleteAll<SelectedCertInfo>();
            db.Insert(info.SetDateTime());
        }

        public void ClearSelectedCert()
        {
            using var db = Open();
            db.DeleteAll<SelectedCertInfo>();
        }

        public string GetApId(string tenantCode, string employeeId)
        {
            using var db = Open();
            return db.Table<ApIdInfo>().FirstOrDefault(x => x.TenantCode == tenantCode && x.EmployeeId == employeeId)?.ApId;
        }

        public void SaveApId(string tenantCode, string employeeId, string apId)
        {
            using var db = Open();
            // The lookup matches both tenant code and employee id, so each pair keeps its own
            // ApId.
            var row = db.Table<ApIdInfo>().FirstOrDefault(x => x.TenantCode == tenantCode && x.EmployeeId == employeeId)
                ?? new ApIdInfo { TenantCode = tenantCode, EmployeeId = employeeId };
            row.ApId = apId;
            row.SetDateTime();
            // An ID of 0 marks the row built just above as not yet stored.
            if (row.ID == 0)
            {
                db.Insert(row);
            }
            else
            {
                db.Update(row);
            }
        }

        /// <summary>The tenant code the installer or updater wrote beside the sandbox service's settings.</summary>
        private static string ReadUpdaterTenantCode()
        {
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }
            // Registry32 reads the 32-bit registry view, the one used on 64-bit Windows for 32-bit
            // programs' keys.
            using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using var key = hklm.OpenSubKey(@"Software\Talvora Systems K.K.\WrappingBox");
            // Null when the key is missing or the value is not a string.
            return key?.GetValue("TenantCode") as string;
        }
    }
}
