namespace DrariRel
{
    // One item of the provider's library, a local file or a catch-up programme. Kept free of WPF
    // types: favourites, history and the download index store it through JavaScriptSerializer.
    public sealed class Entry
    {
        /// <summary>
        /// Strings default to empty, so a field the stored data lacks still reads as "" after
        /// deserialising.
        /// </summary>
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Kind { get; set; } = "";
        public string Detail { get; set; } = "";
        public string Category { get; set; } = "";
        public string Extension { get; set; } = "";
        public string Artwork { get; set; } = "";
        public string ArchiveStart { get; set; } = "";
        public string SeriesId { get; set; } = "";
        public string PreviousWindow { get; set; } = "";
        public string Plot { get; set; } = "";
        public string Rating { get; set; } = "";
        public string Logo { get; set; } = "";
        public string Poster { get; set; } = "";
        public string Thumb { get; set; } = "";
        public string Group { get; set; } = "";
        public string Url { get; set; } = "";
        public string Stream { get; set; } = "";
        public int ArchiveDays { get; set; }
        public int ArchiveMinutes { get; set; }
        public int SeasonNumber { get; set; }
        public int EpisodeNumber { get; set; }
        public int ReleaseYear { get; set; }
        public long DurationSeconds { get; set; }
        public MediaInfo Information { get; set; }
        public bool InformationLoaded { get; set; }
        public bool DetailLoaded { get; set; }
        public bool IsCategory { get; set; }

        // Stable identity across sessions: a catch-up programme is its channel plus its start.
        public string Key { get { return Kind + ":" + Id + (string.IsNullOrEmpty(ArchiveStart) ? "" : "@" + ArchiveStart); } }
    }

    public sealed class Category
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
    }

    public sealed class Account
    {
        public string Name { get; set; } = "";
        public string Server { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>
        /// Live streams default to the "ts" extension.
        /// </summary>
        public string LiveExtension { get; set; } = "ts";
        public string Expiration { get; set; } = "";
        public int MaxConnections { get; set; }
        public int ActiveConnections { get; set; }
        public long ExpirationEpoch { get; set; }

        /// <summary>
        /// The same username on two servers gives two different accounts, e.g. "anna@host1" and
        /// "anna@host2".
        /// </summary>
        public string Id { get { return Username + "@" + Server; } }
    }
}
