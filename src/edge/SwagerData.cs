/*
 * Data shapes for rating and statistics summaries, with computed per-slot values. Each stats item
 * holds parallel arrays of steers chased, steers caught and total time. Getters derive missed
 * counts, catch percentages and average times, and the per-slot getters return 0 where there is
 * nothing to divide by. MyEdgeStats pairs a cowboy's item with the all-entrants item and turns
 * each slot into a '+', '-' or ' ' mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace edge
{
    public class HeaderHeelerRatings
    {
        public string Header { get; set; }
        public string Heeler { get; set; }
    }
    /// <summary>
    /// Holds header and heeler halves side by side. Both progress objects are created with the
    /// field initializers, and their adjustment lists stay null until assigned.
    /// </summary>
    public class MyEdge {
        public MyEdgeStats headerStats { get; set; }
        public MyEdgeStats heelerStats { get; set; }

        public string HeaderRating { get; internal set; }
        public string HeelerRating { get; internal set; }

        public int latestHeaderScore { get; set; }
        public int latestHeelerScore { get; set; }

        public EdgeProgressInfo headerProgress = new EdgeProgressInfo(true); 
        public EdgeProgressInfo heelerProgress = new EdgeProgressInfo(false); 

    }

    public class EdgeProgressInfo
    {
        public bool isHeader { get; set; }

        public List<RatingsCowboyAdjustment> adjustmentsToShow { get; set; }
        /// <summary>
        /// isHeader defaults to true, so MyEdge passes false explicitly for the heeler side.
        /// </summary>
        public EdgeProgressInfo(bool isHeader = true) { this.isHeader = isHeader;  }
    }

    public class RatingsCowboyAdjustment
    {

        public int ropingId { get; set; }
        public int baseRating { get; set; }
        public int adjustment { get; set; }
        public DateTime startDate { get; set; }
        /// <summary>
        /// Formats with the current culture: abbreviated month, unpadded day and four-digit year.
        /// </summary>
        public string startDateShort { get => startDate.ToString("MMM d, yyyy"); }
        public int runningRating { get; set; }

        public int runningAverage10 { get; set; }
        public int runningAverage20 { get; set; }

    }

    public class MyEdgeStats
    {
        public const int maxRoundsToShow = 4;


        /// <summary>
        /// Both items must be set before CatchAboveBelow or ATRAboveBelow is read.
        /// </summary>
        public UploadedRopingStatsSummaryIndItem indStats  { get; set; }
        public UploadedRopingStatsSummaryAllItem allStats  { get; set; }

        public int masterCowboyId { get; set; }

        public bool isHeader { get; set; }

        public int totalEntries  { get; set; }

        public int totalEvents { get; set; }

        public string Title { get; internal set; }


        /// <summary>
        /// Gives one mark per slot of the cowboy's chased array, compared with the same slot of the
        /// all-entrants item, whose arrays must be at least that long. Example: your 75.0% against
        /// their 60.0% gives '+'.
        /// </summary>
        public char[] CatchAboveBelow { get {
                List<char> retVal = new List<char>();
                for (int i = 0; i < indStats.roundSteersChased.Length; i++)
                {
                    retVal.Add(AboveOrBelow(indStats.YourCatchPercent[i], allStats.AllCatchPercent[i]));
                }
                return retVal.ToArray();
            } }

        /// <summary>
        /// The arguments are in the opposite order to CatchAboveBelow, with the field average
        /// first, so a shorter average of yours gives '+'. Example: field 9.2 and yours 8.5 gives
        /// '+'.
        /// </summary>
        public char[] ATRAboveBelow
        {
            get
            {
                List<char> retVal = new List<char>();
                for (int i = 0; i < indStats.roundAverageTime.Length; i++)
                {
                    retVal.Add(AboveOrBelow(allStats.roundAverageTime[i], indStats.roundAverageTime[i]));
                }
                return retVal.ToArray();
            }
        }

        /// <summary>
        /// Equality is exact, so 50.0 against 50.000001 gives '-', not ' '.
        /// </summary>
        public char AboveOrBelow(double first, double second)
        {
            if (first == second) { return ' '; }
            if (first < second) { return '-'; }
            return '+';
        }

        public char AboveOrBelow(int first, int second)
        {
            if (first == second) { return ' '; }
            if (first < second) { return '-'; }
            return '+';
        }

    }

    public class UploadedRopingStatsSummaryIndItem
    {
        public const int MAX_ROUNDS = 4;

        public int cowboyId { get; set; }
        public int assocId { get; set; }

        public int uploadedRopingId { get; set; }

        public bool isHeader { get; set; }

        public int totalEntries { get; set; }

        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public int[] roundSteersChased { get; set; }
        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public int[] roundSteersCaught { get; set; }

        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public int[] roundSteersMissed
        {
            // Length follows roundSteersCaught, and roundSteersChased must be at least as long.
            // Example: 5 chased and 3 caught gives 2.
            get
            {
                List<int> vals = new List<int>();
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    vals.Add(roundSteersChased[i] - roundSteersCaught[i]);
                }
                return vals.ToArray();
            }
        }


        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public double[] YourCatchPercent
        {
            get
            {
                List<double> vals = new List<double>(); // value = 0 if nothing chased;
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    // The cast to double comes before the division, since in integer math 3 / 4
                    // would be 0. Example: 3 caught of 4 chased gives 75.0.
                    if (roundSteersChased[i] > 0)
                    {
                        vals.Add((double)roundSteersCaught[i] / roundSteersChased[i] * 100d);
                    }
                    else
                    {
                        vals.Add(0d);
                    }
                }
                return vals.ToArray();
            }
        }

        public double overallYourCatchPercent
        {
            get
            {
                // Pools all slots before dividing, so the result is not a mean of the slot
                // percentages. Example: 1 of 1 and 1 of 9 give 2 / 10 = 20%, not 55%.
                double runningCaught = 0;
                double runningChased = 0;
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    runningCaught += roundSteersCaught[i];
                    runningChased += roundSteersChased[i];
                }
                return runningCaught / runningChased * 100d;
            }
        }

        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public double[] roundTotalTime { get; set; }


        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public double[] roundAverageTime
        {
            get
            {
                List<double> vals = new List<double>(); // value = 0 if nothing chased;
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    // Divides by steers caught, not chased, so a slot with chases but no catches
                    // also gives 0. Example: 18.4 total over 2 caught gives 9.2.
                    if (roundSteersCaught[i] > 0)
                    {
                        vals.Add(roundTotalTime[i] / roundSteersCaught[i]);
                    }
                    else
                    {
                        vals.Add(0d);
                    }
                }
                return vals.ToArray();
            }
        }

        public double overallYourAverageTime
        {
            get
            {
                // Pooled across slots like overallYourCatchPercent, but returns 0 when nothing was
                // caught in any slot.
                double total = 0;
                double caught = 0;
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    total += roundTotalTime[i];
                    caught += roundSteersCaught[i];
                }
                if (caught > 0)
                {
                    return total / caught;
                }
                return 0d; 
            }
        }

        public int top5Wins { get; set; }
        public int top10Wins { get; set; }
        public int top20Wins { get; set; }

        public int totalEvents { get; set; }

        public string key { get; set; }
        public int overallSteersChased { get; set; }
        public int overallSteersCaught { get; set; }
        public int overallSteersMissed { get; set; }

        public double top5WinPercent { get; set; }
        public double top10WinPercent { get; set; }
        public double top20WinPercent { get; set; }
    }

    public class UploadedRopingStatsSummaryAllItem
    {
        public const int MAX_ROUNDS = 4;

        public int uploadedRopingId { get; set; }

        public bool isHeader { get; set; }

        public int totalEntries { get; set; }
        public int totalRopers { get; set; }

        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public int[] roundSteersChased { get; set; }
        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public int[] roundSteersCaught { get; set; }

        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public double[] roundTotalTime { get; set; }


        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public double[] AllCatchPercent
        {
            get
            {
                List<double> vals = new List<double>(); // value = 0 if nothing chased;
                // The same formula as YourCatchPercent, applied to the all-entrants totals.
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    if (roundSteersChased[i] > 0)
                    {
                        vals.Add((double)roundSteersCaught[i] / roundSteersChased[i] * 100d);
                    }
                    else
                    {
                        vals.Add(0d);
                    }
                }
                return vals.ToArray();
            }
        }

        public double overallAllCatchPercent
        {
            get
            {
                double runningCaught = 0;
                double runningChased = 0;
                // Total caught over total chased across every slot, times 100, matching the
                // individual item.
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    runningCaught += roundSteersCaught[i];
                    runningChased += roundSteersChased[i];
                }
                return runningCaught / runningChased * 100d;
            }
        }

        /// <summary>
        /// [0] value for heading
        /// [1..8] values for rounds 1-8
        /// </summary>
        public double[] roundAverageTime
        {
            get
            {
                List<double> vals = new List<double>(); // value = 0 if nothing chased;
                for (int i = 0; i < roundSteersCaught.Length; i++)
                {
                    if (roundSteersCaught[i] > 0)
                    {
                        vals.Add(roundTotalTime[i] / roundSteersCaught[i]);
                    }
                    else
                    {
                        vals.Add(0d);
                    }
                }
                return vals.ToArray();
            }
        }

        public double overallAllAverageTime
        {
            get
            {
                double total = 0;
                double caught = 0;
                // Iterates over roundTotalTime, so roundSteersCaught must be at least that long.
                for (int i = 0; i < roundTotalTime.Length; i++)
                {
                    total += roundTotalTime[i];
                    caught += roundSteersCaught[i];
                }
                if (caught > 0)
                {
                    return total / caught;
                }
                return 0d;
            }
        }

        public string key { get; set; }
        public int overallSteersChased { get; set; }
        public int overallSteersCaught { get; set; }
        public int overallSteersMissed { get; set; }
    }

    /// <summary>
    /// The date-of-birth, rating-date, user and membership fields are nullable and may be absent.
    /// The ratings here are decimal, while MyEdge carries them as strings.
    /// </summary>
    public class rdMasterCowboy
    {
        public int MasterCowboyID { get; set; }
        public int HeaderScore { get; set; }
        public int HeelerScore { get; set; }

        public string LastName { get; set; }
        public string FirstName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string MobilePhone { get; set; }
        public string NormalizedMobilePhone { get; set; }
        public string Email { get; set; }
        public decimal HeaderRating { get; set; }
        public decimal HeelerRating { get; set; }
        public DateTimeOffset? RatingUpdateDate { get; set; }
        public Guid? UserID { get; set; }
        public DateTime? membershipExpiresOn { get; set; }

        /// <summary>
        /// Null parts become empty text. Example: City "A", no State and PostalCode "1" give "A,
        /// 1" with two spaces.
        /// </summary>
        public string CityStateZip { get { return string.Format("{0}, {1} {2}", City, State, PostalCode); } }
    }
}
