/*
 * Holds one roping's snapshot for a watch display and turns its raw text lists into bindable rows.
 * Callers fill AverageWinners, RoundWinners and RoundWinnersList with space-separated strings,
 * then call ParseAverage. ParseAverage rebuilds AverageLeaders and RoundLeaders as Place rows, and
 * appends RoundHeader and Place items, grouped by round, to RoundLeadersList. Place and
 * RoundHeader are the row types those lists hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace edge.Model
{
    /// <summary>
    /// Collected information about a roping that will be provided to the Watch
    /// </summary>
    public class WatchInfo : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        // Fields
        private string m_ropingId = "";
        /// <summary>
        /// Defaults to 100 minutes before the instance was created, so a fresh snapshot time is
        /// already in the past.
        /// </summary>
        private DateTime m_snapshotTime = DateTime.Now.AddMinutes(-100);
        /// <summary>
        /// Stays null until set; the LastTeamPlacement getter turns null into an empty string.
        /// </summary>
        private string m_lastTeamPlacement = null;
        private string ropingTitle = "";
        private int currentRound = 0;
        private int currentRotation = 0;
        private int nextToRopeTeamId = 0;
        private string timeToBeat = "";
        private int teamsInAverage = 0;
        private double consolationCutoff = 0.0;
        private bool isShortGo = false;
        private bool isRopingComplete = false;
        private string utcString = "";

        private ObservableCollection<string> averageWinners = new ObservableCollection<string> { };
        private ObservableCollection<string> consolationWinners = new ObservableCollection<string> { };
        private ObservableCollection<string> roundWinners = new ObservableCollection<string> { };
        /// <summary>
        /// Plain list of round-prefixed entries; ParseAverage groups it by first character into
        /// RoundLeadersList.
        /// </summary>
        private List<string> roundWinnersList = new List<string> { };
        private ObservableCollection<string> nextToRopeTeamInfo = new ObservableCollection<string> { };
        private ObservableCollection<string> nextTeamsUp = new ObservableCollection<string> { };
        /// <summary>
        /// Typed as object because it mixes RoundHeader items with the Place items that follow each
        /// header.
        /// </summary>
        private ObservableCollection<object> roundLeadersList = new ObservableCollection<object> { };
        private ObservableCollection<Place> averageLeaders = new ObservableCollection<Place> { };
        private ObservableCollection<Place> roundLeaders = new ObservableCollection<Place> { };

        public string RopingId { get { return m_ropingId; } set { m_ropingId = value; } }
        public DateTime SnapshotTime { get { return m_snapshotTime; } set { m_snapshotTime = value; } }
        /// <summary>
        /// Never returns null: an unset or null-assigned value reads as an empty string.
        /// </summary>
        public string LastTeamPlacement { get { if (m_lastTeamPlacement != null) { return m_lastTeamPlacement; } return ""; } set { m_lastTeamPlacement = value; } }
        public string RopingTitle { get { return ropingTitle; } set { ropingTitle = value; } }
        public int CurrentRound { get { return currentRound; } set { currentRound = value; } }
        public int CurrentRotation { get { return currentRotation;} set { currentRotation = value; } }
        public int NextToRopeTeamId { get { return nextToRopeTeamId; } set { nextToRopeTeamId = value; } }
        public string TimeToBeat { get { return timeToBeat; } set { timeToBeat = value; } }
        public int TeamsInAverage { get { return teamsInAverage; } set { teamsInAverage = value; } }

        public Boolean HasProducer { get; set; }
        public Boolean HasTeamsInRoping { get; set; }
        public int TeamsInRoping { get; set; }
        public int TeamsRemaining { get; set; }
        public int WaitingToStart { get; set; }

        public double ConsolationCutoff { get { return consolationCutoff; } set { consolationCutoff = value; } }
        public bool IsShortGo { get { return isShortGo; } set { isShortGo = value; } }
        public bool IsRopingComplete { get { return isRopingComplete; } set { isRopingComplete = value; } }
        public string UtcString { get { return utcString;} set { utcString = value; } }

        public ObservableCollection<string> AverageWinners { get { return averageWinners; } set { averageWinners = value; } }
        public ObservableCollection<string> ConsolationWinners { get { return consolationWinners; } set { consolationWinners = value; } }
        public ObservableCollection<string> RoundWinners { get { return roundWinners; } set { roundWinners = value; } }
        public List<string> RoundWinnersList { get { return roundWinnersList; } set { roundWinnersList = value; } }
        public ObservableCollection<string> NextToRopeTeamInfo { get { return nextToRopeTeamInfo; } set { nextToRopeTeamInfo = value; } }
        public ObservableCollection<string> NextTeamsUp { get { return nextTeamsUp; } set { nextTeamsUp = value; } }
        public ObservableCollection<Place> AverageLeaders { get { return averageLeaders; } set { averageLeaders = value; } }
        public ObservableCollection<Place> RoundLeaders { get { return roundLeaders; } set { roundLeaders = value; } }
        public ObservableCollection<object> RoundLeadersList { get { return roundLeadersList; } set { roundLeadersList = value; } }


        public WatchInfo(string theRopingId, string data)
        {
            RopingId = theRopingId;
            AverageLeaders = new ObservableCollection<Place>();
        }

        /// <summary>
        /// Rebuilds the Place rows from the current string lists. AverageLeaders and RoundLeaders
        /// are cleared first, but RoundLeadersList is not, so each call appends another full set of
        /// headers and places to it.
        /// </summary>
        internal void ParseAverage()
        {
            AverageLeaders.Clear();
            RoundLeaders.Clear();
            foreach(string item in AverageWinners)
            {
                // Splits at the first space only: "3 Team A" gives Position "3" and Team "Team A",
                // and an entry with no space is skipped.
                int index = item.IndexOf(' ');
                if (index >= 0)
                {
                    string position = item.Substring(0, index);
                    string team = item.Substring(index + 1);
                    AverageLeaders.Add(new Place() { Position = position, Team = team });
                }
            }
            // Uses the same split as above, applied to round winners; entries without a space are
            // skipped.
            foreach (string item in RoundWinners)
            {
                int index = item.IndexOf(' ');
                if (index >= 0)
                {
                    string position = item.Substring(0, index);
                    string team = item.Substring(index + 1);
                    RoundLeaders.Add(new Place() { Position = position, Team = team });
                }
            }
            // Groups entries by their first character and turns each one into a Place through
            // GetPlace. For "23 Team B" the key is '2' and the Place has Position "3" and Team
            // "Team B". An empty string throws on x[0]. Groups come out in the order their keys
            // first appear.
            var lookup = RoundWinnersList.ToLookup(x => x[0], y => GetPlace(y));
            foreach (var grouping in lookup)
            {
                // Each group starts with a header whose Round is the key character as text,
                // followed by that group's sorted places.
                RoundLeadersList.Add(new RoundHeader { Round = string.Format("{0}", grouping.Key) });
                // Positions are ordered by length, then as strings, so "2" sorts before "10". A
                // null Place from GetPlace throws at this point.
                foreach(Place item in grouping.OrderBy(x=>x.Position.Length).ThenBy(x=>x.Position))
                {
                    RoundLeadersList.Add(item);
                }
            }
        }

        /// <summary>
        /// Given "MValue Name" as data
        /// return a Place with the Value after the M as the position and the Name as the team
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Place GetPlace(string data)
        {
            // Position is everything between the first character and the first space; that first
            // character is the round marker ParseAverage groups on.
            int i = data.IndexOf(' ');
            // Requires at least one character before the space. With i == 1, as in "2 Team",
            // Position is an empty string; with no space, or a space at index 0, the result is
            // null.
            if (i >= 1)
            {
                string pos = data.Substring(1, i - 1);
                string name = data.Substring(i + 1);
                return new Place() { Position = pos, Team = name };
            }
            return null;
        }
    }

    /// <summary>
    /// One leaderboard row: the position text and the team text split from a raw entry.
    /// </summary>
    public class Place
    {
        public string Position { get; set; }
        public string Team { get; set; }
    }

    /// <summary>
    /// Header row placed in RoundLeadersList before each round's places.
    /// </summary>
    public class RoundHeader
    {
        public string Round { get; set; }
    }


}
