/*
 * These tests call model rules directly, without Host. They cover a database round trip on a new
 * temp file, WatchInfo parsing winner lines from JSON, and the RDMatchCowboyInfo choice commands.
 * Those commands call the static ClaimRoping hook, which each test must set and then clear.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using edge.Model;
using Newtonsoft.Json;
using Xunit;

namespace edge.Tests
{
    // The rules the jobs rest on.
    public class RuleTests
    {
        [Fact]
        public async Task EdgeDatabaseRoundTrips()
        {
            // A fresh file name means no terms row exists yet.
            var db = new EdgeDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db3"));
            Assert.Null(db.LoadAcceptTerms());
            var accepted = new DateTime(2024, 4, 6, 9, 30, 0);
            db.SaveAcceptTerms(new AcceptTerms() { AcceptTermsID = 1, DateAccepted = accepted });
            Assert.Equal(accepted, db.LoadAcceptTerms().DateAccepted);

            // Two logins with different IDs are saved, and loading returns the later one.
            db.SaveLogin(new LoginToken() { MasterCowboyID = 1, Token = "a" });
            db.SaveLogin(new LoginToken() { MasterCowboyID = 2, Token = "b" });
            Assert.Equal("b", db.LoadLogin().Token);
            db.DeleteLogin();
            Assert.Null(db.LoadLogin());

            // Both saves report 1, and the first registration is kept, so a second save does not
            // replace it.
            Assert.Equal(1, await db.SaveRegistrationAsync(new Registration() { DeviceName = "first" }));
            Assert.Equal(1, await db.SaveRegistrationAsync(new Registration() { DeviceName = "second" }));
            Assert.Equal("first", (await db.LoadRegistrationAsync()).DeviceName);

            // Running the demo setup twice must not throw or change profile 1.
            db.SetupDemoData();
            db.SetupDemoData();
            Assert.Equal("Sam", db.GetProfile(1).FirstName);
        }

        [Fact]
        public void WatchInfoParsesLeadersFromWinnerLines()
        {
            // Newtonsoft accepts single-quoted JSON here. The line "1st Smith/Jones 14.1" splits
            // at its first space into position 1st and team "Smith/Jones 14.1", while "late"
            // yields no leader.
            var info = JsonConvert.DeserializeObject<WatchInfo>("{'RopingId':'R9','AverageWinners':['1st Smith/Jones 14.1','late'],'RoundWinners':['2nd Ames/Bo']}");
            // The first digit is the round and the rest is the place. "12 B" is round 1, place 2;
            // "110 C" is round 1, place 10; "21 D" is round 2, place 1.
            info.RoundWinnersList.AddRange(new[] { "12 B", "110 C", "11 A", "21 D" });
            info.ParseAverage();

            Assert.Equal("R9", info.RopingId);
            Assert.Equal("1st=Smith/Jones 14.1", string.Join(",", info.AverageLeaders.Select(p => p.Position + "=" + p.Team)));
            Assert.Equal("2nd=Ames/Bo", string.Join(",", info.RoundLeaders.Select(p => p.Position + "=" + p.Team)));
            // Each round gets one RoundHeader, and places are sorted as numbers, so 2 comes before
            // 10.
            Assert.Equal("1,1=A,2=B,10=C,2,1=D", string.Join(",", info.RoundLeadersList.Select(x => x is RoundHeader h ? h.Round : ((Place)x).Position + "=" + ((Place)x).Team)));
        }

        [Fact]
        public void RDMatchCowboyInfoChoicesSetTheStateThenClaim()
        {
            RDMatchCowboyInfo claimed = null;
            // The hook is static, so this test sets its own recorder and clears it at the end.
            RDMatchCowboyInfo.ClaimRoping = i => { claimed = i; return Task.CompletedTask; };
            var info = new RDMatchCowboyInfo() { startDate = new DateTime(2021, 3, 5) };
            // A new info starts as a maybe, and MonthYear renders 5 March 2021 as "2021-Mar".
            Assert.True(info.IsMaybe);
            Assert.False(info.hasChildren);
            Assert.Equal("2021-Mar", info.MonthYear);

            // Choosing No both sets the state and passes this same info to the hook.
            info.OnSelectNo.Execute(info);
            Assert.True(info.IsNo);
            Assert.Same(info, claimed);
            info.OnSelectYes.Execute(info);
            Assert.Equal(OwnRoping.Yes, info.OwnThisRoping);
            // Clearing the hook keeps later tests from calling this recorder.
            RDMatchCowboyInfo.ClaimRoping = null;
        }
    }
}
