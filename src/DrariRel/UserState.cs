using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace DrariRel
{
    // Favourites, watch history with positions, and playback preferences of one account (or of the
    // local library), kept encrypted for this Windows account.
    public sealed class UserState
    {
        public int Volume = 80;
        public int BufferMs = 1400;
        public int AudioBoostPercent = 100;
        public bool SoundBoost;
        public string Aspect = "";
        public string AudioLanguage = "";
        public List<Entry> Favorites = new List<Entry>();
        // Most recent first.
        public List<WatchRecord> History = new List<WatchRecord>();

        // One file per account, named from its identity so the same account always finds its state
        // (and its downloads folder, named after this file).
        public static string FilePath(string dataDirectory, Account account)
        {
            if (account == null) return Path.Combine(dataDirectory, "state-local.bin");
            using (var sha = SHA256.Create())
                return Path.Combine(dataDirectory, "state-" + BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(account.Id.ToLowerInvariant()))).Replace("-", "").Substring(0, 16).ToLowerInvariant() + ".bin");
        }

        // A missing file, or one this user cannot decrypt, starts a fresh state.
        public static UserState Load(string path)
        {
            try { return File.Exists(path) ? Vault.Read<UserState>(path) ?? new UserState() : new UserState(); }
            catch { return new UserState(); }
        }

        public void Save(string path) { Vault.Write(path, this); }

        public bool Favorite(Entry entry) { return Favorites.Any(e => e.Key == entry.Key); }

        public void ToggleFavorite(Entry entry)
        {
            if (Favorite(entry)) Favorites.RemoveAll(e => e.Key == entry.Key); else Favorites.Insert(0, entry);
        }

        // Null for an entry never watched or only opened.
        public WatchRecord Progress(Entry entry)
        {
            var record = Find(entry);
            return record != null && (record.Completed || record.Time > 0) ? record : null;
        }

        public void Remember(Entry entry, long timeMs, long lengthMs, bool completed)
        {
            // A live channel has no position to return to; it is only listed as recent.
            if (entry.Kind == "live") timeMs = lengthMs = 0;
            History.RemoveAll(r => r.Entry.Key == entry.Key);
            History.Insert(0, new WatchRecord { Entry = entry, Time = Math.Max(0, timeMs), Length = Math.Max(0, lengthMs), Completed = completed });
            if (History.Count > 200) History.RemoveRange(200, History.Count - 200);
        }

        // Where to start the entry again, in milliseconds; a finished one starts over.
        public long Resume(Entry entry)
        {
            var record = Find(entry);
            return record == null || record.Completed ? 0 : record.Time;
        }

        WatchRecord Find(Entry entry) { return History.FirstOrDefault(r => r.Entry.Key == entry.Key); }
    }

    public sealed class WatchRecord
    {
        public Entry Entry;
        public long Time;
        public long Length;
        public bool Completed;

        [ScriptIgnore]
        public double Fraction { get { return Completed ? 1 : Length > 0 ? Math.Min(1, (double)Time / Length) : 0; } }
    }
}
