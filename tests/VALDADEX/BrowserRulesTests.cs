/*
 * Unit checks for SysUtil's text helpers, MessagingCenter delivery, and user settings that
 * SSBSettingProvider saves to a JSON file. Each test calls these APIs directly and asserts on what
 * they return.
 */
using System.Text;
using ABSG_CORE3;
using VALDADEX;
using VALDADEX.Event;
using Xunit;

namespace Tests.VALDADEX;

public class BrowserRulesTests
{
    [Fact]
    public void CheckUrl_TellsAddressesFromSearchWords()
    {
        // Surrounding spaces are trimmed from an address, and about:blank counts as one.
        Assert.True(SysUtil.CheckUrl(" https://example.com/a?b=1 ", out var url));
        Assert.Equal("https://example.com/a?b=1", url);
        Assert.True(SysUtil.CheckUrl("about:blank", out _));

        // Text that is not an address returns false and comes back unchanged; a leading "?" or a
        // missing scheme also rules out an address.
        Assert.False(SysUtil.CheckUrl("secure browser", out var words));
        Assert.Equal("secure browser", words);
        Assert.False(SysUtil.CheckUrl("?https://example.com", out words));
        Assert.Equal("?https://example.com", words);
        Assert.False(SysUtil.CheckUrl("example.com", out _));
    }

    [Fact]
    public void EncryptString_RoundTripsOnlyWithTheSameKey()
    {
        var secret = SysUtil.EncryptString("proxy-pässword", "key");

        Assert.NotEqual("proxy-pässword", secret);
        // Two encryptions of the same text differ, yet both decrypt with the key; decrypting with
        // a different key throws rather than returning wrong text.
        Assert.NotEqual(secret, SysUtil.EncryptString("proxy-pässword", "key"));
        Assert.Equal("proxy-pässword", SysUtil.DecryptString(secret, "key"));
        Assert.ThrowsAny<Exception>(() => SysUtil.DecryptString(secret, "other"));
        Assert.Null(SysUtil.EncryptString(null, "key"));
    }

    [Fact]
    public void ByteLength_CountsShiftJisAndCutsWholeCharacters()
    {
        // Each kana counts as two bytes and each ASCII letter as one: 3×2+3 = 9. A 5-byte cut
        // stops after "あい" (4 bytes) because the third kana would need 6; a 7-byte cut takes all
        // three kana plus "a".
        Assert.Equal(9, SysUtil.GetByteLength("あいうabc"));
        Assert.Equal("あい", SysUtil.CutByteLength("あいうabc", 5));
        Assert.Equal("あいうa", SysUtil.CutByteLength("あいうabc", 7));
        Assert.Equal("あいう", SysUtil.CutCharLength("あいうabc", 3));
        Assert.Equal("ab", SysUtil.CutCharLength("ab", 3));
        // Null counts as zero bytes.
        Assert.Equal(0, SysUtil.GetByteLength(null));
    }

    [Fact]
    public void MessagingCenter_DeliversAtOnce_UntilUnsubscribed()
    {
        var received = new List<object>();
        Action<object> handler = received.Add;
        var zoom = new ZoomChangedEventArgs { ZoomRatio = 1.5 };
        // Publish calls the handler before returning, and publishing on another channel does not
        // reach it.
        MessagingCenter.Instance.ZoomChanged.Subscribe(handler);

        MessagingCenter.Instance.ZoomChanged.Publish(zoom);
        MessagingCenter.Instance.HistoryChanged.Publish(new HistoryChangedEventArgs());
        Assert.Same(zoom, Assert.Single(received));

        MessagingCenter.Instance.ZoomChanged.Unsubscribe(handler);
        MessagingCenter.Instance.ZoomChanged.Publish(zoom);
        Assert.Single(received);
    }

    [Fact]
    public void UserSettings_SavedAreReadBackByANewProvider()
    {
        // The static path points at a new file, so the default search engine value 1 is read
        // first, and the saved values must come from that file.
        SSBSettingProvider.SettingsFilePath = Path.Combine(TestSupport.NewTempDir(), "UserSettings.json");
        var settings = new global::VALDADEX.Properties.Settings();
        Assert.Equal(1, settings.SerrchEngine);

        settings.SerrchEngine = 2;
        settings.BrowserZoomRatio = 1.25;
        settings.Save();

        var again = new global::VALDADEX.Properties.Settings();
        Assert.Equal(2, again.SerrchEngine);
        Assert.Equal(1.25, again.BrowserZoomRatio);
        Assert.Contains("SerrchEngine", File.ReadAllText(SSBSettingProvider.SettingsFilePath));
    }
}
