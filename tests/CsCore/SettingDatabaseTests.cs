/*
 * Checks that settings written through one SettingDatabase instance are read back by later,
 * separate instances, covering the UI-language change flag, connection info,
 * per-tenant-and-employee ids and the selected certificate. The constructor points the static
 * DatabasePath at a new file in a new temporary directory, and xUnit builds a new class instance
 * for every test, so no test sees another's data.
 */
using System.Globalization;
using CsCore;
using Xunit;

namespace Tests.CsCore;

public class SettingDatabaseTests
{
    public SettingDatabaseTests()
    {
        SettingDatabase.DatabasePath = Path.Combine(TestSupport.NewTempDir(), "Setting.db");
    }

    [Fact]
    public void UILanguageIsChanged_ReportsAChangeOnce()
    {
        // CurrentUICulture is changed below, so the caller's culture is kept and put back in
        // finally; otherwise the tests that follow would run under ja-JP.
        var saved = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            Assert.False(new SettingDatabase().UILanguageIsChanged());
            Assert.False(new SettingDatabase().UILanguageIsChanged());
            // Trace: under en-US both calls report no change; after switching to ja-JP the first
            // call reports true and the next false, so a change is reported once and then counts
            // as the current language.
            CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
            Assert.True(new SettingDatabase().UILanguageIsChanged());
            Assert.False(new SettingDatabase().UILanguageIsChanged());
        }
        finally
        {
            CultureInfo.CurrentUICulture = saved;
        }
    }

    [Fact]
    public void ConnectionInfo_IsStoredAndReadBack()
    {
        // An empty database yields an object whose TenantCode is null rather than a null result.
        Assert.Null(new SettingDatabase().GetConnectionInfo(false).TenantCode);

        new SettingDatabase().SaveConnectionInfo(new ConnectionInfo { TenantCode = "T1", Server = "og.example", Port = 8443 });
        var read = new SettingDatabase().GetConnectionInfo(true);

        // Scheme was never saved, yet it reads back as "https".
        Assert.Equal(("T1", "og.example", 8443, "https"), (read.TenantCode, read.Server, read.Port, read.Scheme));
    }

    [Fact]
    public void ApId_IsOnePerTenantAndEmployee()
    {
        var db = new SettingDatabase();
        db.SaveApId("T1", "E1", "first");
        db.SaveApId("T1", "E2", "other");
        // A second save for T1/E1 replaces the first rather than adding another entry, and it
        // leaves E2 untouched.
        db.SaveApId("T1", "E1", "second");

        Assert.Equal("second", db.GetApId("T1", "E1"));
        Assert.Equal("other", db.GetApId("T1", "E2"));
        Assert.Null(db.GetApId("T2", "E1"));
    }

    [Fact]
    public void ClearSelectedCert_ForgetsTheChoice()
    {
        var db = new SettingDatabase();
        db.SaveSelectedCert(new SelectedCertInfo { Subject = "CN=a", Hash = "AB" });
        // Only the latest saved certificate is returned.
        db.SaveSelectedCert(new SelectedCertInfo { Subject = "CN=b", Hash = "CD" });
        Assert.Equal("CN=b", db.GetSelectedCert().Subject);

        db.ClearSelectedCert();

        Assert.Null(db.GetSelectedCert());
    }
}
