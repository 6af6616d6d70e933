/*
 * Stores application settings as a flat name-to-string JSON dictionary in a per-user file under
 * the common application data folder. Every read reloads the whole file through Load. Every save
 * reloads it, overlays the given values and rewrites the whole file, all under one static lock so
 * saves within the process don't interleave. A missing or unreadable file reads as an empty
 * dictionary, so every property then falls back to its default value.
 */
using System.Collections.Specialized;
using System.Configuration;
using Newtonsoft.Json;

namespace VALDADEX
{
    /// <summary>
    /// ユーザー設定の保存先。App がパスを決める前にも読めるよう、保存先（ユーザーごとの JSON ファイル）を自分で決める。
    /// </summary>
    public class SSBSettingProvider : SettingsProvider
    {
        /// <summary>
        /// Built from the current user and domain names, e.g. user x in domain D gets a folder
        /// named x.D; being public and static, a change affects every later load and save.
        /// </summary>
        public static string SettingsFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talvora SecureBrowser Pro",
            Environment.UserName + "." + Environment.UserDomainName, "UserSettings.json");

        private static readonly object FileLock = new object();

        public override string ApplicationName { get; set; } = "SecureBrowser";

        public override void Initialize(string name, NameValueCollection config)
        {
            // Falls back to the class name when no name is given, because the base Initialize
            // rejects a null or empty name.
            base.Initialize(string.IsNullOrEmpty(name) ? nameof(SSBSettingProvider) : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var stored = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property) { IsDirty = false };
                // 保存されていない値は既定値
                value.SerializedValue = stored.TryGetValue(property.Name, out var text) ? text : property.DefaultValue;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            lock (FileLock)
            {
                // Reloading inside the lock keeps entries this collection does not contain, so
                // they stay in the file.
                var stored = Load();
                foreach (SettingsPropertyValue value in collection)
                {
                    // A null serialized value is stored as null, and GetPropertyValues later
                    // returns that null rather than the default, since the key exists.
                    stored[value.Name] = value.SerializedValue?.ToString();
                }
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
                File.WriteAllText(SettingsFilePath, JsonConvert.SerializeObject(stored, Formatting.Indented));
            }
        }

        private static Dictionary<string, string> Load()
        {
            // The lock is re-entrant, so SetPropertyValues can call Load while already holding it.
            lock (FileLock)
            {
                try
                {
                    if (File.Exists(SettingsFilePath))
                    {
                        // A file holding JSON null deserializes to null and is replaced by an
                        // empty dictionary.
                        return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(SettingsFilePath)) ?? new Dictionary<string, string>();
                    }
                }
                catch (Exception e)
                {
                    CsCore.Logger.Instance.WriteErrorLog(e.ToString());
                }
                return new Dictionary<string, string>();
            }
        }
    }
}
