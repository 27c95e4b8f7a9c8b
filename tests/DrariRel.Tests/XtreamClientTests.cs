/*
 * Runs XtreamClient against the StandIns Xtream provider, signed in as demo/demo123 unless a test
 * changes the password or server. Covered: sign-in and its three refusal messages, category and
 * entry listing for live, movie and series, series details, movie details, catch-up programmes,
 * and stream URLs of each kind. The stream URLs are fetched over HTTP to confirm the provider
 * serves them. Each test creates and disposes its own client.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DrariRel.Tests
{
    [Collection("StandIns")]
    public sealed class XtreamClientTests
    {
        readonly StandIns servers;
        public XtreamClientTests(StandIns servers) { this.servers = servers; }

        [Fact]
        public async Task SignInReadsTheAccount()
        {
            using (var client = new XtreamClient(servers.Account())) {
                // Sign-in fills the client's Account with values read from the provider.
                await client.AuthenticateAsync(CancellationToken.None);
                Assert.Equal("ts", client.Account.LiveExtension);
                Assert.Equal(2, client.Account.MaxConnections);
                // The expiry must lie after the current time as given by EdgeLicense.UtcNow.
                Assert.True(client.Account.ExpirationEpoch > EdgeLicense.UtcNow);
                Assert.NotEqual("Not provided", client.Account.Expiration);
            }
        }

        /// <summary>
        /// The three refusals come from the real provider with a wrong password and from
        /// StandIns.Other, which answers paths under /json/ with unrelated JSON and any other path
        /// with an HTML page.
        /// </summary>
        [Theory]
        [InlineData(null, "Sign-in was refused. Check your details, subscription status and support for external players.")]
        [InlineData("/html", "The server response is not compatible with Xtream Codes. Check the server URL.")]
        [InlineData("/json", "The sign-in details are incorrect or the subscription is unavailable.")]
        public async Task SignInRefusesWrongPasswordAndOtherServers(string other, string message)
        {
            // The wrong password is used only for the provider case; the Other cases keep the good
            // password so only the server differs.
            var account = servers.Account(other == null ? "wrong" : "demo123");
            if (other != null) account.Server = servers.Other + other;
            using (var client = new XtreamClient(account)) {
                var e = await Assert.ThrowsAsync<PlayerException>(() => client.AuthenticateAsync(CancellationToken.None));
                Assert.Equal(message, e.Message);
            }
        }

        [Theory]
        [InlineData("live")]
        [InlineData("movie")]
        [InlineData("series")]
        public async Task CategoriesAndTheirEntries(string kind)
        {
            using (var client = new XtreamClient(servers.Account())) {
                var categories = await client.CategoriesAsync(kind, CancellationToken.None);
                Assert.NotEmpty(categories);
                // An empty category id lists every entry of the kind, and the per-category lists
                // must add up to that total.
                var all = await client.EntriesAsync(kind, "", CancellationToken.None); int count = 0;
                foreach (var category in categories) {
                    var entries = await client.EntriesAsync(kind, category.Id, CancellationToken.None);
                    Assert.NotEmpty(entries); count += entries.Count;
                    Assert.All(entries, x => { Assert.Equal(category.Id, x.Category); Assert.Equal(kind, x.Kind); Assert.NotEqual("", x.Id); });
                }
                Assert.Equal(all.Count, count);
                // Catch-up days are checked in listing order, including a channel with none.
                if (kind == "live") Assert.Equal(new[] { 3, 1, 0 }, all.Select(x => x.ArchiveDays));
                if (kind == "movie") Assert.Equal("mkv", all.Single(x => x.Id == "202").Extension);
            }
        }

        [Fact]
        public async Task SeriesInfoGroupsEpisodesBySeason()
        {
            using (var client = new XtreamClient(servers.Account())) {
                var details = await client.SeriesDetailsAsync("301", CancellationToken.None);
                // Seasons are keyed by number, and the episodes come back flattened in
                // season-then-episode order.
                Assert.Equal(new[] { 1, 2 }, details.Seasons.Keys.OrderBy(x => x));
                Assert.Equal(new[] { "1:1", "1:2", "2:1", "2:2", "2:3" }, details.Episodes.Select(x => x.SeasonNumber + ":" + x.EpisodeNumber));
                Assert.All(details.Episodes, x => { Assert.Equal("episode", x.Kind); Assert.Equal("301", x.SeriesId); });
                // Index 2 is episode 2:1 in that order.
                Assert.Equal(1620, details.Episodes[2].DurationSeconds);
                Assert.Equal("A night porter solves small mysteries.", details.Information.Plot);
            }
        }

        [Fact]
        public async Task MovieInformationFillsTheEntry()
        {
            using (var client = new XtreamClient(servers.Account())) {
                var movie = new Entry { Id = "202", Kind = "movie" };
                // The entry passed in is filled in place, with no new entry returned.
                await client.LoadMovieInformation(movie, CancellationToken.None);
                Assert.True(movie.InformationLoaded);
                Assert.Equal("mkv", movie.Extension);
                Assert.Equal(6240, movie.DurationSeconds);
                Assert.Equal("Two brothers race the tide.", movie.Information.Plot);
                Assert.Equal("2021-09-30", movie.Information.ReleaseDate);
            }
        }

        [Fact]
        public async Task CatchUpListsEndedProgrammesWithDecodedTitles()
        {
            using (var client = new XtreamClient(servers.Account())) {
                // Channel 101 gives six ended 60-minute programmes whose titles arrive encoded and
                // must come back as plain text.
                var programmes = await client.ArchiveAsync(new Entry { Id = "101", Kind = "live" }, CancellationToken.None);
                Assert.Equal(6, programmes.Count);
                Assert.All(programmes, x => {
                    Assert.Equal("archive", x.Kind);
                    Assert.Equal(60, x.ArchiveMinutes);
                    Assert.Contains(x.Name, new[] { "Morning Desk", "World Today", "Market Watch", "Evening Bulletin" });
                });
                // A channel without catch-up gives an empty list rather than an error.
                Assert.Empty(await client.ArchiveAsync(new Entry { Id = "103", Kind = "live" }, CancellationToken.None));
            }
        }

        [Fact]
        public async Task StreamUrlsOfEachKindAreServed()
        {
            using (var client = new XtreamClient(servers.Account()))
            using (var http = new HttpClient()) {
                await client.AuthenticateAsync(CancellationToken.None);
                // The last catch-up programme supplies the archive case below.
                var archive = (await client.ArchiveAsync(new Entry { Id = "101", Kind = "live" }, CancellationToken.None)).Last();
                // The live entry has no Extension, unlike the movie and the episode.
                var entries = new[] {
                    new Entry { Id = "101", Kind = "live" }, new Entry { Id = "201", Kind = "movie", Extension = "mp4" },
                    new Entry { Id = "3021", Kind = "episode", Extension = "mp4" }, archive
                };
                foreach (var entry in entries) {
                    string url = client.StreamUrl(entry);
                    // The path segment is "series" for episodes, "timeshift" for archive and the
                    // kind itself otherwise, followed by the credentials.
                    Assert.StartsWith(servers.Provider.Url + "/" + (entry.Kind == "episode" ? "series" : entry.Kind == "archive" ? "timeshift" : entry.Kind) + "/demo/demo123/", url);
                    using (var response = await http.GetAsync(url)) {
                        // Each URL must answer with success and a non-empty body.
                        Assert.True(response.IsSuccessStatusCode, url);
                        Assert.NotEmpty(await response.Content.ReadAsByteArrayAsync());
                    }
                }
            }
        }
    }
}
