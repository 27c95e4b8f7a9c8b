/*
 * Keeps the app's session in one object: a local database file, edge.db3, for terms, registration
 * and login, and an HttpClient for the roping server. InitializeModel must run first, because
 * every method that loads or saves locally uses the database it opens. Server calls go through Get
 * or Post, and both hand the response to Read, which returns default on an error status. Paths for
 * a single cowboy are built from LoginToken, so those methods need a login. Fetched values land in
 * notifying properties or observable collections that screens bind to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using edge.Model;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace edge
{
    /// <summary>
    /// State shared by every screen: what is kept on the device (terms, registration, login) and
    /// what comes from the roping server. Server calls answered with an error status give null.
    /// </summary>
    public class PrimaryModel : BaseModel
    {
        /// <summary>
        /// Base address of the roping server, e.g. "http://127.0.0.1:5080/"; taken from the
        /// EDGE_SERVER environment variable unless the host sets it.
        /// </summary>
        public static string ServerAddress { get; set; } = Environment.GetEnvironmentVariable("EDGE_SERVER");

        /// <summary>
        /// Created on first use by Client, so ServerAddress must be set before the first server
        /// call.
        /// </summary>
        HttpClient client;
        /// <summary>
        /// Null until InitializeModel runs; the methods that load or save locally use it without
        /// checking.
        /// </summary>
        EdgeDatabase database;
        rdMasterCowboy cowboy;
        List<RatingsCowboyAdjustment> ratingTrendData;

        public AcceptTerms AcceptTerms { get; private set; }
        public Registration Registration { get; set; }
        public LoginToken LoginToken { get; set; }
        public string UserName { get; set; }
        public Theme CurrentTheme { get; } = new Theme() { SymbolFont = "Wingdings 2" };
        /// <summary>
        /// Raises a change notification, so bound views refresh when GetProfile or Logout replaces
        /// the profile.
        /// </summary>
        public rdMasterCowboy Cowboy { get => cowboy; private set { cowboy = value; OnPropertyChanged(); } }
        public MyEdge MyEdge { get; private set; }
        public List<RatingsCowboyAdjustment> RatingTrendData { get => ratingTrendData; private set { ratingTrendData = value; OnPropertyChanged(); } }
        public ObservableCollection<RDMatchCowboyInfo> PossibleMatches { get; } = new ObservableCollection<RDMatchCowboyInfo>();
        /// <summary>
        /// The ropings claimed as this cowboy's own.
        /// </summary>
        public IEnumerable<RDMatchCowboyInfo> Associations => PossibleMatches.Where(m => m.OwnThisRoping == OwnRoping.Yes);
        /// <summary>
        /// UpdateMyResults refills this collection in place, so bindings keep the same instance.
        /// </summary>
        public ObservableCollection<ComprehensiveResults> MyResults { get; } = new ObservableCollection<ComprehensiveResults>();

        /// <summary>
        /// Relative paths such as "login" resolve against ServerAddress; a null address makes the
        /// Uri constructor throw on first use.
        /// </summary>
        HttpClient Client => client ?? (client = new HttpClient() { BaseAddress = new Uri(ServerAddress) });
        /// <summary>
        /// Requires a login, because LoginToken must be non-null; for example, ID 42 gives
        /// "cowboys/42".
        /// </summary>
        string CowboyPath => "cowboys/" + LoginToken.MasterCowboyID;

        public void InitializeModel()
        {
            // The database is opened and its tables are set up only once; later calls just reload
            // the stored records.
            if (database == null)
            {
                database = new EdgeDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("edge.db3"));
                database.SetupTables();
            }
            AcceptTerms = database.LoadAcceptTerms();
            Registration = database.LoadRegistration();
            LoadLogin();
        }

        public void TermsAccepted()
        {
            // The ID is fixed at 1, so one acceptance record is kept, stamped with local time.
            AcceptTerms = new AcceptTerms() { AcceptTermsID = 1, DateAccepted = DateTime.Now };
            database.SaveAcceptTerms(AcceptTerms);
        }

        public void LoadLogin()
        {
            LoginToken = database.LoadLogin();
        }

        public async Task<LoginToken> Login(string user, string password)
        {
            // An error status yields null, so token?.Token covers both a rejected call and a reply
            // without a token.
            var token = await Post<LoginToken>("login", new { UserName = user, Password = password });
            if (token?.Token != null)
            {
                LoginToken = token;
                // The token is stored only on success; a failed attempt keeps any earlier login in
                // memory.
                database.SaveLogin(token);
            }
            return token;
        }

        public void Logout()
        {
            // The stored token is deleted first, then every cached server value is dropped, so the
            // next user sees none of it.
            database.DeleteLogin();
            LoginToken = null;
            Cowboy = null;
            MyEdge = null;
            RatingTrendData = null;
            PossibleMatches.Clear();
            MyResults.Clear();
        }

        /// <summary>
        /// A new account is logged in at once.
        /// </summary>
        public async Task<bool> SignUp(string firstName, string lastName, string cellPhone, string email, string user, string password)
        {
            var created = await Post<bool>("signup", new { FirstName = firstName, LastName = lastName, CellPhone = cellPhone, Email = email, UserName = user, Password = password });
            // This is false on an error status too, since Read returns default(bool); the result
            // of the follow-up login is not checked.
            if (created)
                await Login(user, password);
            return created;
        }

        /// <summary>
        /// The server texts a code to the cell number and returns the request's correlation ID.
        /// </summary>
        public Task<string> RequestActivationToken(string cellNumber)
        {
            return Post<string>("activation/request", new { CellNumber = cellNumber });
        }

        /// <summary>
        /// Returns the new device ID, or an empty string when the code is wrong.
        /// </summary>
        public Task<string> ClaimActivationToken(string deviceName, string token, string correlationId)
        {
            // An error status gives null rather than an empty string.
            return Post<string>("activation/claim", new { DeviceName = deviceName, Token = token, CorrelationId = correlationId });
        }

        public void CompleteActivation(Registration registration)
        {
            // The ID is fixed at 1, as with terms, before the registration is saved and cached.
            registration.RegistrationID = 1;
            database.SaveRegistration(registration);
            Registration = registration;
        }

        public async Task<IEnumerable<LiveRoping>> GetLiveRopings()
        {
            // Null on an error status.
            return await Get<List<LiveRoping>>("ropings");
        }

        public async Task<WatchInfo> GetLiveRopingDetails(string ropingKey)
        {
            var info = await Get<WatchInfo>("ropings/" + Uri.EscapeDataString(ropingKey));
            // ParseAverage runs only on a received reply.
            info?.ParseAverage();
            return info;
        }

        public Task<List<TeamCowboy>> GetLiveRopingTeams(string ropingKey)
        {
            // The key is escaped, so spaces or slashes in it stay inside one path segment.
            return Get<List<TeamCowboy>>("ropings/" + Uri.EscapeDataString(ropingKey) + "/teams");
        }

        public async Task GetProfile()
        {
            Cowboy = await Get<rdMasterCowboy>(CowboyPath);
        }

        public async Task<MyEdge> GetMyEdge()
        {
            var edge = await Get<MyEdge>(CowboyPath + "/myedge");
            // The ratings are copied from Cowboy, so GetProfile must have run first; "0.#" writes
            // 5 as "5" and 4.5 as "4.5".
            if (edge != null && Cowboy != null)
            {
                edge.HeaderRating = Cowboy.HeaderRating.ToString("0.#");
                edge.HeelerRating = Cowboy.HeelerRating.ToString("0.#");
            }
            MyEdge = edge;
            return edge;
        }

        /// <summary>
        /// Fetches the rating trend, then hands the current MyEdge (null until fetched) to onUpdated.
        /// </summary>
        public async Task UpdateLatestRatingTrendData(Action<MyEdge> onUpdated)
        {
            RatingTrendData = await Get<List<RatingsCowboyAdjustment>>(CowboyPath + "/trend");
            onUpdated?.Invoke(MyEdge);
        }

        /// <summary>
        /// Entries entered under a name; null names mean this cowboy's own.
        /// </summary>
        public async Task<IEnumerable<RDMatchCowboyInfo>> GetMatchingCowboys(string firstName, string lastName)
        {
            // When both names are null, no query is added; otherwise both keys are sent, so first
            // "Sam" and last null give "?first=Sam&last=".
            var query = firstName == null && lastName == null ? "" : "?first=" + Uri.EscapeDataString(firstName ?? "") + "&last=" + Uri.EscapeDataString(lastName ?? "");
            // An error status becomes an empty list, so callers never get null here.
            return await Get<List<RDMatchCowboyInfo>>(CowboyPath + "/matches" + query) ?? new List<RDMatchCowboyInfo>();
        }

        public Task<bool> ClaimRoping(int assocId, int assocCowboyId, OwnRoping own)
        {
            // The anonymous member keeps its source name, so the JSON key is MasterCowboyID.
            return Post<bool>("claims", new { LoginToken.MasterCowboyID, AssocId = assocId, AssocCowboyId = assocCowboyId, Own = own });
        }

        public async Task UpdateMyResults()
        {
            // Results are fetched before the list is cleared, so old results stay shown until the
            // reply arrives; an error status leaves the list empty.
            var results = await Get<List<ComprehensiveResults>>(CowboyPath + "/results");
            MyResults.Clear();
            foreach (var result in results ?? new List<ComprehensiveResults>())
                MyResults.Add(result);
        }

        async Task<T> Get<T>(string path)
        {
            return await Read<T>(await Client.GetAsync(path));
        }

        async Task<T> Post<T>(string path, object body)
        {
            // The body is serialized with Json.NET and sent as UTF-8 JSON.
            return await Read<T>(await Client.PostAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")));
        }

        static async Task<T> Read<T>(HttpResponseMessage response)
        {
            // Transport failures still throw from GetAsync or PostAsync; only an answered error
            // status maps to default, which is null for objects and false for bool.
            if (!response.IsSuccessStatusCode)
                return default(T);
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
    }
}
