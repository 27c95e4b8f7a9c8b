/*
 * The single stored sign-in row; id defaults to 1 so each save replaces it.
 */
using SQLite;

namespace edge
{
    public class LoginToken
    {
        [PrimaryKey]
        public int id { get; set; } = 1;
        public int MasterCowboyID { get; set; }
        public string Token { get; set; }

    }
}
