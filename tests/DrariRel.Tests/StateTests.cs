/*
 * Exercises local state kept between runs. Vault stores an account so that the password is not
 * readable in the file, and Forget removes it. UserState keeps per-account positions, favourites,
 * history and buffer size across a save and load. EpisodeSequence orders a series' episodes for
 * next and previous steps. Each test writes under its own GUID-named temp directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DrariRel.Tests
{
    public sealed class StateTests
    {
        /// <summary>
        /// Returns a path inside a directory that has not been created yet.
        /// </summary>
        static string Fresh(string name) { return Path.Combine(Path.GetTempPath(), "edge-state-" + Guid.NewGuid().ToString("N"), name); }

        /// <summary>
        /// The Id joins season, "0" and episode, so Episode(1, 2) has Id "102" and Episode(2, 1)
        /// has "201".
        /// </summary>
        static Entry Episode(int season, int number) { return new Entry { Kind = "episode", Id = season + "0" + number, SeriesId = "301", SeasonNumber = season, EpisodeNumber = number, Name = "E" + number }; }

        [Fact]
        public void VaultKeepsTheSignInEncryptedUntilForgotten()
        {
            string path = Fresh("vault.bin");
            Vault.Save(path, new Account { Name = "Home", Server = "http://127.0.0.1:1", Username = "demo", Password = "secret", ExpirationEpoch = 42 });
            // Reading the file as text must not reveal the password, though Load below recovers
            // it.
            Assert.DoesNotContain("secret", File.ReadAllText(path));
            var back = Vault.Load(path);
            // The loaded Id is rebuilt as username@server, not taken from the Name.
            Assert.Equal("demo@http://127.0.0.1:1", back.Id);
            Assert.Equal("secret", back.Password);
            Assert.Equal(42, back.ExpirationEpoch);
            // After Forget, Load returns null rather than an empty account.
            Vault.Forget(path);
            Assert.Null(Vault.Load(path));
        }

        [Fact]
        public void UserStateRemembersPositionsAndFavouritesAcrossSaves()
        {
            // The file name depends on server and username only: a different Name maps to the same
            // file, while a null account gets a different one.
            string directory = Path.GetDirectoryName(Fresh("x")), path = UserState.FilePath(directory, new Account { Server = "http://a", Username = "u" });
            Assert.Equal(path, UserState.FilePath(directory, new Account { Server = "http://a", Username = "u", Name = "other name" }));
            Assert.NotEqual(path, UserState.FilePath(directory, null));
            var movie = new Entry { Kind = "movie", Id = "201", Name = "The Quiet Field" };
            var state = UserState.Load(path);
            Assert.Null(state.Progress(movie));
            // 60000 of 240000 ms watched gives the Fraction 0.25 checked after reloading.
            state.Remember(movie, 60000, 240000, false);
            state.ToggleFavorite(movie);
            state.BufferMs = 3000;
            state.Save(path);

            var back = UserState.Load(path);
            // Lookup goes by kind and Id alone, so a bare entry without a Name still finds the
            // saved position.
            Assert.Equal(60000, back.Resume(new Entry { Kind = "movie", Id = "201" }));
            Assert.Equal(0.25, back.Progress(movie).Fraction);
            Assert.True(back.Favorite(movie));
            Assert.Equal(3000, back.BufferMs);
            // History keeps a copy of the entry's name, so it can be shown without reloading the
            // catalogue.
            Assert.Equal("The Quiet Field", back.History.Single().Entry.Name);
            back.ToggleFavorite(movie);
            Assert.False(back.Favorite(movie));
            // A finished title starts over.
            back.Remember(movie, 240000, 240000, true);
            // Finishing sets Completed and resets the resume point to 0.
            Assert.True(back.Progress(movie).Completed);
            Assert.Equal(0, back.Resume(movie));
        }

        [Fact]
        public void EpisodeSequenceStepsThroughSeasonsAndStopsAtTheEnds()
        {
            // The series entry is dropped, leaving 3 episodes, and the unordered input is sorted
            // by season and then episode into 101, 102, 201.
            var sequence = new EpisodeSequence(new List<Entry> { Episode(2, 1), new Entry { Kind = "series", Id = "301" }, Episode(1, 2), Episode(1, 1) });
            Assert.Equal(3, sequence.Count);
            Assert.Equal("301", sequence.SeriesId);
            // Stepping forward from 1:1 gives 1:2 ("E2"), from 1:2 it crosses into season 2
            // ("201"), and stepping back from 2:1 returns "102".
            Assert.Equal("E2", sequence.Adjacent(Episode(1, 1), 1).Name);
            Assert.Equal("201", sequence.Adjacent(Episode(1, 2), 1).Id);
            Assert.Equal("102", sequence.Adjacent(Episode(2, 1), -1).Id);
            // Stepping past either end yields null instead of wrapping around.
            Assert.Null(sequence.Adjacent(Episode(1, 1), -1));
            Assert.Null(sequence.Adjacent(Episode(2, 1), 1));
            Assert.Equal("201", sequence.Last.Id);
            // From a mixed list the movie is ignored, and the expected result is "102", the later
            // of the two listed episodes.
            Assert.Equal("102", sequence.AfterLast(new[] { new Entry { Kind = "movie", Id = "9" }, Episode(1, 1), Episode(1, 2) }).Id);
        }
    }
}
