/*
 * Plain holders for a title's text metadata and for a series' details; the episode list and season
 * map start empty, while Information starts null until set.
 */
namespace DrariRel {
    public sealed class MediaInfo {
        public string Plot { get; set; }
        public string Genre { get; set; }
        public string Cast { get; set; }
        public string Director { get; set; }
        public string ReleaseDate { get; set; }
        public string Rating { get; set; }
    }
    public sealed class SeriesDetails {
        public MediaInfo Information;
        public System.Collections.Generic.List<Entry> Episodes = new System.Collections.Generic.List<Entry>();
        public System.Collections.Generic.Dictionary<int,string> Seasons = new System.Collections.Generic.Dictionary<int,string>();
    }
}
