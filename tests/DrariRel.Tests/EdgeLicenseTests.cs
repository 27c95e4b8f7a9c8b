/*
 * Checks EdgeLicense against the licence server of the shared StandIns fixture, which refuses
 * requests. Activation, trial, referral, checkout, access refresh and operation reporting must
 * fail with the server's code and leave the licence inactive. Each test builds its licence on a
 * fresh temp directory, so nothing carries between tests. A third test calls the static Verify
 * directly, with malformed tokens and with a correctly shaped token signed by a newly generated
 * RSA key, and expects a different error message for each case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DrariRel.Tests
{
    /// <summary>
    /// Joining the StandIns collection gives the constructor the shared fixture, which sets
    /// EDGE_LICENSE_SERVER before any licence is built.
    /// </summary>
    [Collection("StandIns")]
    public sealed class EdgeLicenseTests
    {
        readonly StandIns servers;
        public EdgeLicenseTests(StandIns servers) { this.servers = servers; }

        /// <summary>
        /// A new GUID-named directory on every call means each licence starts from an empty folder.
        /// </summary>
        static EdgeLicense Fresh() { return new EdgeLicense(Path.Combine(Path.GetTempPath(), "edge-license-" + Guid.NewGuid().ToString("N"))); }

        [Fact]
        public async Task RefusedActivationAndTrialLeaveItInactive()
        {
            var license = Fresh();
            // The code is passed with its surrounding spaces, and the refusal is expected back as
            // invalid_code in Error rather than as an exception.
            Assert.False(await license.Activate(" abc-123 "));
            Assert.Equal("invalid_code", license.Error);
            Assert.False(await license.StartTrial());
            Assert.Equal("trial_unavailable", license.Error);
            // After both refusals nothing may be left half-enabled: not active, no claims, and
            // offline downloads not allowed.
            Assert.False(license.Active);
            Assert.Null(license.Claims);
            Assert.False(license.CheckOfflineDownloads());
        }

        [Fact]
        public async Task RefusedAppCallsGiveTheServerCode()
        {
            var license = Fresh();
            Assert.Equal("paid_subscription_required", (await Assert.ThrowsAsync<EnrollmentException>(() => license.GetReferralRewards())).Message);
            Assert.Equal("checkout_unavailable", (await Assert.ThrowsAsync<EnrollmentException>(() => license.GetCheckoutConfig())).Message);
            // RefreshAccess reports refusal through its return value and Error, unlike the two Get
            // calls above, which throw EnrollmentException carrying the server code.
            Assert.False(await license.RefreshAccess(true));
            Assert.Equal("access_denied", license.Error);
            Assert.False(await license.ReportOperations(true, new List<DownloadJob>()));
        }

        /// <summary>
        /// Produces Base64url without padding: standard Base64, then trailing '=' stripped and '+'
        /// and '/' swapped for '-' and '_'. For example, the single byte 0xFB encodes as "+w==" and
        /// becomes "-w".
        /// </summary>
        static string Encode(byte[] bytes) { return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }

        [Fact]
        public void VerifyRefusesMalformedAndForeignTokens()
        {
            long now = EdgeLicense.UtcNow; var device = Fresh().Device;
            // The four inputs cover null, empty, no separator and one separator too many, and each
            // must fail as invalid_token before any signature work.
            foreach (string malformed in new[] { null, "", "no-dot", "a.b.c" })
                Assert.Equal("invalid_token", Assert.Throws<InvalidDataException>(() => EdgeLicense.Verify(malformed, device, null, EdgeLicense.PublicKeyXml, now, now)).Message);
            // The payload names this device and is valid for the next hour, so the signature is
            // the only thing that can fail.
            string claims = Encode(Encoding.UTF8.GetBytes("{\"v\":1,\"id\":\"x\",\"device\":\"" + device + "\",\"plan\":\"lifetime\",\"issued\":" + now + ",\"valid_until\":" + (now + 3600) + ",\"expires\":0}"));
            // A freshly generated 2048-bit key is not the one in PublicKeyXml, so a SHA-256
            // signature made with it cannot verify.
            using (var other = new RSACryptoServiceProvider(2048)) {
                // What is signed is the encoded claims text, not the raw JSON, and the token is
                // that text, a dot, and the encoded signature.
                string token = claims + "." + Encode(other.SignData(Encoding.UTF8.GetBytes(claims), CryptoConfig.MapNameToOID("SHA256")));
                Assert.Equal("invalid_signature", Assert.Throws<InvalidDataException>(() => EdgeLicense.Verify(token, device, null, EdgeLicense.PublicKeyXml, now, now)).Message);
            }
        }
    }
}
