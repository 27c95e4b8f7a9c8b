/*
 * Estimates the download time left from a sliding window of progress samples fed in by Record, and
 * turns a job's counters into a whole percentage.
 */
using System;
using System.Collections.Generic;

namespace DrariRel
{
    public sealed class DownloadProgress
    {
        private struct Sample { public DateTime Time; public double Units; }
        private readonly List<Sample> samples = new List<Sample>();
        private double total, last = -1;
        private DateTime changed;
        public void Record(double units, double count, DateTime now)
        {
            total = count;
            if (units != last) { changed = now; last = units; }
            if (samples.Count == 0 || (now - samples[samples.Count - 1].Time).TotalMilliseconds >= 250)
                samples.Add(new Sample { Time = now, Units = units });
            // Drops the oldest sample while the one after it is over 20 seconds old, keeping at
            // least two, so the rate covers roughly the last 20 seconds.
            while (samples.Count > 2 && (now - samples[1].Time).TotalSeconds > 20)
                samples.RemoveAt(0);
        }
        public double Remaining(DateTime now)
        {
            if (samples.Count < 2 || total <= 0 || (now - changed).TotalSeconds >= 10) return -1;
            var first = samples[0]; var recent = samples[samples.Count - 1];
            double elapsed = (recent.Time - first.Time).TotalSeconds;
            if (elapsed < 2 || recent.Units <= first.Units) return -1;
            // Seconds left at the window's average rate: 50 units gained over 10 seconds with 50
            // still remaining gives 10.
            return Math.Max(1, (total - recent.Units) * elapsed / (recent.Units - first.Units));
        }
        public static double Percent(DownloadJob j, double partial = 0)
        {
            if (j.Status == "ready") return 100;
            double total = j.HlsCount > 0 ? j.HlsCount : j.Total;
            double done = j.HlsCount > 0 ? j.HlsCompleted + partial : j.Received;
            // Capped at 99 until the status is ready, so 3.5 of 4 segments floors to 87.
            return !(total > 0) ? -1 : Math.Max(0, Math.Min(99, Math.Floor(done * 100 / total)));
        }
    }
}
