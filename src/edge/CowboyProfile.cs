/*
 * SQLite table shapes for a locally stored profile and for a fixed list of app actions, each
 * action with a retrieved flag.
 */
using System;
using SQLite;

namespace edge
{
    public class CowboyProfile
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public System.Guid MasterCowboyID { get; set; }

        [MaxLength(64)]
        public string FirstName { get; set; }
        [MaxLength(64)]
        public string LastName { get; set; }
        public string CellNumber { get; set; }
        public string Email { get; set; }
        public DateTime DayOfBirth { get; set; }
        public byte[] Picture { get; set; }
    }

    /// <summary>
    /// Rows are keyed by the integer value of an Actions member rather than auto-numbered.
    /// EdgeDatabase seeds one row per action with Retrieved false and later sets it true.
    /// </summary>
    internal class CowboyActions
    {
        [PrimaryKey]
        public int ID { get; set; }
        [MaxLength(64)]
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Retrieved{ get; set; }
    }
}
