using System;
using System.Collections.Generic;
using System.Linq;

namespace DrariRel
{
    // A series' episodes in playing order, for previous/next and "continue". Episodes are matched
    // on Entry.Key.
    public sealed class EpisodeSequence
    {
        public EpisodeSequence(List<Entry> entries) : this(null, entries) { }

        public EpisodeSequence(string seriesId, List<Entry> entries)
        {
            // Seasons at 0 or below play with season 1, as the season list groups them; unnumbered
            // episodes (int.MaxValue) come last in their season.
            Entries = entries.Where(e => e != null && e.Kind == "episode").OrderBy(e => Math.Max(e.SeasonNumber, 1)).ThenBy(e => e.EpisodeNumber).ToList();
            SeriesId = seriesId ?? Entries.Select(e => e.SeriesId).FirstOrDefault() ?? "";
        }

        public string SeriesId { get; private set; }
        public List<Entry> Entries { get; private set; }
        public List<Entry> Items { get { return Entries; } }
        public int Count { get { return Entries.Count; } }
        public Entry Last { get { return Entries.LastOrDefault(); } }

        // The episode direction steps away (-1 previous, 1 next), or null past either end or for an
        // entry not in the sequence.
        public Entry Adjacent(Entry entry, int direction)
        {
            int index = entry == null ? -1 : Entries.FindIndex(e => e.Key == entry.Key);
            return index < 0 || index + direction < 0 || index + direction >= Entries.Count ? null : Entries[index + direction];
        }

        // The episode after the most recently watched one of this series; watched is ordered most
        // recent first. Null when none of them was watched or the last one was.
        public Entry AfterLast(IEnumerable<Entry> watched)
        {
            return Adjacent(watched == null ? null : watched.FirstOrDefault(w => w != null && Entries.Any(e => e.Key == w.Key)), 1);
        }
    }
}
