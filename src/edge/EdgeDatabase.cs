/*
 * Wraps one local SQLite file through two connections: a static synchronous one used by most
 * methods and an asynchronous one used only for registration. Construction creates all five
 * tables. Registration, AcceptTerms and LoginToken are each read from key 1, so each is treated as
 * a single row. SetupTables seeds the action rows that AddCowboyAction later flags.
 */
using System;
using System.Threading.Tasks;

using SQLite;
using Xamarin.Forms;

namespace edge
{
    public class EdgeDatabase
    {

        /// <summary>
        /// Static, so every instance shares it and each new EdgeDatabase replaces it; the
        /// transaction methods act on whichever connection was opened last.
        /// </summary>
        static SQLiteConnection conn;

        SQLiteAsyncConnection database;


        public EdgeDatabase(string dbPath)
        {
            // The true argument stores DateTime values as ticks, and both connections pass it so
            // they read each other's rows alike.
            conn = new SQLiteConnection(dbPath, true);
            database = new SQLiteAsyncConnection(dbPath, true);

            conn.CreateTable<Registration>();
            conn.CreateTable<CowboyProfile>();
            conn.CreateTable<CowboyActions>();
            conn.CreateTable<LoginToken>();
            conn.CreateTable<AcceptTerms>();
        }
        internal async Task<Registration> LoadRegistrationAsync()
        {
            return await database.FindAsync<Registration>(1);
        }

        public async Task<int> SaveRegistrationAsync(Registration item)
        {
            // A nonzero key counts as already saved, so the row is updated in place and the update
            // count is returned, which is 0 if no such row exists.
            if (item.RegistrationID != 0)
            {
                return await database.UpdateAsync(item);
            }
            else
            {
                // With key 0 the item is stored as row 1 only if that row is absent. Otherwise the
                // item is not written, and the existing row's RegistrationID is returned instead
                // of a count.
                var reg = await database.FindAsync<Registration>(1);
                if (reg == null)
                {
                    item.RegistrationID = 1;
                    return await database.InsertAsync(item);
                }
                else
                {
                    return reg.RegistrationID;
                }
            }
        }



        public void BeginTransaction()
        {
            conn.BeginTransaction();
        }
        public void CommitTransaction()
        {
            conn.Commit();
        }

        public void RollbackTransaction()
        {
            conn.Rollback();
        }

        internal Registration LoadRegistration()
        {
            return conn.Find<Registration>(1);
        }
        /// <summary>
        /// Commits when the action returns; if it throws, rolls back and rethrows.
        /// </summary>
        public void RunInTransaction(Action action)
        {
            conn.RunInTransaction(action);
        }
        /// <summary>
        /// Writes under the item's own RegistrationID, so an item with ID 0 lands apart from row 1,
        /// the only row the loads read.
        /// </summary>
        public int SaveRegistration(Registration item)
        {
            return conn.InsertOrReplace(item);
        }


        internal AcceptTerms LoadAcceptTerms()
        {
            return conn.Find<AcceptTerms>(1);
        }

        public int SaveAcceptTerms(AcceptTerms item)
        {
            return conn.InsertOrReplace(item);
        }

        /// <summary>
        /// LoginToken.id defaults to 1, so each save replaces the one stored token; the cached
        /// LoginToken property changes only in LoadLogin.
        /// </summary>
        public int SaveLogin(LoginToken item)
        {
            return conn.InsertOrReplace(item);
        }


        public int DeleteLogin()
        {
            return conn.Delete<LoginToken>(1);
        }

        LoginToken mLoginToken = null;
        public LoginToken LoginToken { get => mLoginToken; private set => mLoginToken = value; }

        public LoginToken LoadLogin()
        {
            var retVal = conn.Find<LoginToken>(1);
            LoginToken = retVal;
            return retVal;
        }

        public CowboyProfile GetProfile(int cowboyID)
        {
            return conn.Find<CowboyProfile>(cowboyID);
        }

        public void SetupDemoData()
        {
            // Inserts only when no profile with ID 1 exists, so repeated calls keep a profile that
            // was edited.
            var demoProfile = conn.Find<CowboyProfile>(1);
            if (demoProfile == null)
            {
                var pic = new byte[0];

                demoProfile = new CowboyProfile()
                {
                    ID = 1,
                    FirstName = "Sam",
                    LastName = "Ridgeway",
                    DayOfBirth = new DateTime(1971, 7, 12),
                    CellNumber = "555-010-0199",
                    Email = "sam.ridgeway@roper.example",
                    Picture = pic
                };
                conn.InsertOrReplace(demoProfile);
            }

        }

        internal void AddCowboyAction(Actions currentAction)
        {
            // The enum value is the row key; if SetupTables has not seeded that row, nothing is
            // recorded.
            CowboyActions rec = conn.Find<CowboyActions>((int)currentAction);
            if (rec != null)
            {
                rec.Retrieved = true;
                conn.InsertOrReplace(rec);
            }
        }

        /// <summary>
        /// Unlike the constructor, this does not create the LoginToken table. CreateTable keeps
        /// existing tables and rows, so repeat calls keep stored data.
        /// </summary>
        public void SetupTables()
        {
            conn.CreateTable<CowboyProfile>();
            conn.CreateTable<CowboyActions>();
            conn.CreateTable<Registration>();
            conn.CreateTable<AcceptTerms>();

            CowboyActions act = null;
            // Each action row is seeded only when it is missing, so a Retrieved flag already set
            // to true survives later runs.
            if (conn.Find<CowboyActions>((int)Actions.ActivateDevice) == null)
            {

                act = new CowboyActions() { ID = (int)Actions.ActivateDevice, Description = "Activate device", Retrieved = false, Name = "ActivateDevice" };
                conn.InsertOrReplace(act);
            }

            if (conn.Find<CowboyActions>((int)Actions.CreateProfile) == null)
            {
                act = new CowboyActions() { ID = (int)Actions.CreateProfile, Description = "Create profile", Retrieved = false, Name = "CreateProfile" };
                conn.InsertOrReplace(act);
            }

            if (conn.Find<CowboyActions>((int)Actions.FindRopings) == null)
            {
                act = new CowboyActions() { ID = (int)Actions.FindRopings, Description = "Find ropings", Retrieved = false, Name = "FindRopings" };
                conn.InsertOrReplace(act);
            }

            if (conn.Find<CowboyActions>((int)Actions.AcceptTerms) == null)
            {
                act = new CowboyActions() { ID = (int)Actions.AcceptTerms, Description = "Accept terms of use", Retrieved = false, Name = "AcceptTerms" };
                conn.InsertOrReplace(act);
            }

        }


    }
}
