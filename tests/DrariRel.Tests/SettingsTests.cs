/*
 * Covers three independent pieces. AppPreferences stores the interface language. UiText switches
 * the process-wide language and translates error messages. DownloadProgress estimates the time
 * remaining and the percentage done. Preferences that are unknown or unreadable fall back to
 * English. UiText keeps its language in static state, so its test runs in a non-parallel
 * collection and restores English in a finally block.
 */
using System;
using System.IO;
using Xunit;

namespace DrariRel.Tests
{
    public sealed class AppPreferencesTests
    {
        [Fact]
        public void SaveAndLoadKeepOnlyKnownLanguages()
        {
            // The GUID directory does not exist yet, so the first Load finds no file and the first
            // Save has to write into a missing folder.
            string path = Path.Combine(Path.GetTempPath(), "edge-prefs-" + Guid.NewGuid().ToString("N"), "preferences.json");
            Assert.Equal("en", AppPreferences.Load(path).Language);
            new AppPreferences { Language = "ar" }.Save(path);
            Assert.Equal("ar", AppPreferences.Load(path).Language);
            // A language outside the known set is written but not honoured on load.
            new AppPreferences { Language = "fr" }.Save(path);
            Assert.Equal("en", AppPreferences.Load(path).Language);
            // A corrupt file also loads as English instead of throwing.
            File.WriteAllText(path, "{ not json");
            Assert.Equal("en", AppPreferences.Load(path).Language);
        }
    }

    /// <summary>
    /// UiText's language is static, so tests that switch it must not run alongside others.
    /// </summary>
    [CollectionDefinition("UiText", DisableParallelization = true)]
    public sealed class UiTextCollection { }

    [Collection("UiText")]
    public sealed class UiTextTests
    {
        [Fact]
        public void LanguageSwitchTranslatesTextAndErrors()
        {
            const string http = "The server could not load the requested data (HTTP 503). Please try again.";
            try {
                UiText.SetLanguage("ar");
                Assert.True(UiText.IsArabic);
                Assert.Equal("تسجيل الخروج", UiText.Get("Sign out"));
                // The Arabic form of this HTTP error keeps the status code but drops the English
                // retry sentence, and text not in the table passes through unchanged.
                string error = UiText.Error(http);
                Assert.Contains("503", error);
                Assert.DoesNotContain("Please try again", error);
                Assert.Equal("Not in the table", UiText.Error("Not in the table"));
                // An unsupported language resets the switch to English instead of keeping Arabic.
                UiText.SetLanguage("de");
                Assert.Equal("en", UiText.Language);
                Assert.Equal("Sign out", UiText.Get("Sign out"));
                Assert.Equal(http, UiText.Error(http));
            } finally { UiText.SetLanguage("en"); }
        }
    }

    public sealed class DownloadProgressTests
    {
        [Fact]
        public void EstimateUsesTheRecentWindowAndStopsWhenStalled()
        {
            var t = new DateTime(2024, 1, 1); var p = new DownloadProgress();
            p.Record(0, 100, t);
            // A single sample gives no rate yet, so the estimate is -1.
            Assert.Equal(-1, p.Remaining(t));
            p.Record(40, 100, t.AddSeconds(8));
            // 40 bytes in 8 s is 5 per second, and 60 bytes left at that rate gives 12 s.
            Assert.Equal(12, p.Remaining(t.AddSeconds(8)));
            // Ten seconds with no new sample counts as stalled, so the estimate returns -1 again.
            Assert.Equal(-1, p.Remaining(t.AddSeconds(18)));
            // Samples older than 20 s drop out: 10 at 1 s and 70 at 30 s give 30 left * 29 s / 60.
            p = new DownloadProgress();
            p.Record(0, 100, t); p.Record(10, 100, t.AddSeconds(1)); p.Record(70, 100, t.AddSeconds(30));
            Assert.Equal(14.5, p.Remaining(t.AddSeconds(30)), 6);
        }

        [Fact]
        public void PercentCountsSegmentsOrBytesBelowReady()
        {
            Assert.Equal(100, DownloadProgress.Percent(new DownloadJob { Status = "ready" }));
            // Received equal to Total while still running is capped at 99, because only the ready
            // status reports 100.
            Assert.Equal(99, DownloadProgress.Percent(new DownloadJob { Status = "running", Received = 500, Total = 500 }));
            // HLS counts segments: (1 completed + 0.5 of the current one) / 4 = 37.5%, reported as
            // 37.
            Assert.Equal(37, DownloadProgress.Percent(new DownloadJob { HlsCount = 4, HlsCompleted = 1 }, 0.5));
            // With no Total and no segment count the percentage is unknown, and -1 is returned.
            Assert.Equal(-1, DownloadProgress.Percent(new DownloadJob { Received = 10 }));
        }
    }
}
