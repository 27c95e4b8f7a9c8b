/*
 * Keeps a device-bound license for this install. A device hash and a random per-install secret are
 * sent to a server, and only RSA-signed tokens whose claims match this device, a fresh nonce and
 * the current clock are accepted. Request and RefreshAccess verify each returned token before
 * storing it in the persisted state, and on a failed call they can fall back to a token that is
 * still valid. A checkout flow (CreateCheckout, UploadReceipt, then SubmitCheckout or
 * RefreshCheckout) moves an enrollment request along through AppApi, which reports failures as
 * EnrollmentException codes. All methods share the mutable saved state and Claims, and Save keeps
 * the highest clock value seen, so later checks reject a clock that has been turned back.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Security.Cryptography;

namespace DrariRel {
    public sealed class EdgeLicense {
        public const string Website = "https://activation.example";
        public const string PublicKeyXml = "<RSAKeyValue><Modulus>vw3jSlTW13oL6OVG2NxphK86hdEBrWv41IPiSexc0ZoxPS9YJHgNRR9zbITa9FNcf2U75iICNwigJjVtcHxZiKHbBbthEj1ALMSdA0f2nmpRtKJEKvwla49Eu+EFtpSTQiX3UFzPT4yijTZ8bXpPhHY2hGBC1WbpBPPrydBiyWnkcdaXEIOXKzTCnYbRtDgQqjNIDh/gN+tUTzN2CMR8kPi7oWipaf3VPMwhf2SbuiN6ZO10jPtGVcwHQYwhDiqK4rFMcvLhQq8eCmlflh7H/Arp2SrqcysWV8IK3CffMGCxsabkdB+gdmu/0ltj+i1GEe4+nN3Q3g+upFx8VE06tw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// The EDGE_LICENSE_SERVER environment variable overrides the server base URL, and Website
        /// is the fallback; file is set only in the constructor.
        /// </summary>
        private readonly string server = Environment.GetEnvironmentVariable("EDGE_LICENSE_SERVER") ?? Website, publicKey = PublicKeyXml, file;
        /// <summary>
        /// saved is never null after the constructor, which builds a fresh state when reading
        /// fails; lastCheck is what Ensure uses to limit online checks to one per hour.
        /// </summary>
        private ActivationState saved; private DateTime lastCheck = DateTime.MinValue;
        /// <summary>
        /// Random for each instance and the same on every heartbeat that instance sends.
        /// </summary>
        private readonly string operationsSession = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Set by RefreshAccess on every attempt, so Ensure can skip repeat access calls made
        /// within 30 seconds.
        /// </summary>
        private DateTime lastAccessAttempt = DateTime.MinValue;
        public LicenseClaims Claims { get; private set; }
        public string Error { get; private set; }
        public readonly string Device;
        /// <summary>
        /// Also rejects a clock more than 300 seconds behind the highest one saved: with LastClock
        /// 1000 and now 600, 600 + 300 = 900 &lt; 1000, so the license is inactive; expires 0 means
        /// there is no hard expiry.
        /// </summary>
        public bool Active { get { return Claims != null && Claims.valid_until > UtcNow && (Claims.expires == 0 || Claims.expires > UtcNow) && UtcNow + 300 >= saved.LastClock; } }
        /// <summary>
        /// Trial claims never allow downloads, even while active.
        /// </summary>
        public bool DownloadsAllowed { get { return Active && (Claims.plan == "year" || Claims.plan == "two_years" || Claims.plan == "lifetime"); } }
        /// <summary>
        /// Verifies the stored token with no nonce, so it works offline; if Verify throws (a
        /// missing token included), Claims keeps its previous value and the result is false, and
        /// Save runs only on success.
        /// </summary>
        public bool CheckOfflineDownloads() {
            try {
                Claims = Verify(saved.Token, Device, null, publicKey, UtcNow, saved.LastClock);
                if (!DownloadsAllowed) return false;
                Save();
                return true;
            } catch { return false; }
        }
        /// <summary>
        /// Whole seconds since the Unix epoch, in UTC; claims and LastClock use the same unit.
        /// </summary>
        public static long UtcNow { get { return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; } }
        public EdgeLicense(string directory) {
            file = Path.Combine(directory, "activation.bin");
            string machine = null;
            // Reads MachineGuid through the 64-bit registry view, so a 32-bit process sees the
            // same value.
            using (var k = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography")) if (k != null) machine = k.GetValue("MachineGuid") as string;
            // Fallback when there is no registry value, so Device then depends on both the machine
            // name and the OS version string.
            if (string.IsNullOrEmpty(machine)) machine = Environment.MachineName + "|" + Environment.OSVersion.VersionString;
            // Device is 64 lowercase hex characters: SHA-256 of a fixed prefix plus the machine
            // identifier. UserCode slices its first 12.
            using (SHA256 sha = SHA256.Create()) Device = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes("Edge.Player.v2|" + machine))).Replace("-", "").ToLowerInvariant();
            // Any read failure throws the state away, which gives the install a new secret below.
            try { if (File.Exists(file)) saved = Vault.Read<ActivationState>(file); } catch { saved = null; }
            if (saved == null || string.IsNullOrEmpty(saved.Secret)) saved = new ActivationState { Secret = RandomValue(), LastClock = UtcNow };
            // Starts from the stored token without a network call; a missing or invalid token
            // leaves Claims null.
            try { Claims = Verify(saved.Token, Device, null, publicKey, UtcNow, saved.LastClock); } catch { Claims = null; }
        }
        static string RandomValue() { byte[] b = new byte[32]; using (RandomNumberGenerator r = RandomNumberGenerator.Create()) r.GetBytes(b); return Encode(b); }
        /// <summary>
        /// Base64url without padding, as used on both parts of a token.
        /// </summary>
        static string Encode(byte[] bytes) { return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_'); }
        /// <summary>
        /// Puts the padding back: a 43-character value rounds up to (43 + 3) / 4 * 4 = 44, so one
        /// '=' is appended.
        /// </summary>
        static byte[] Decode(string value) { string s = value.Replace('-', '+').Replace('_', '/'); return Convert.FromBase64String(s.PadRight((s.Length + 3) / 4 * 4, '=')); }
        /// <summary>
        /// A token is base64url(JSON claims) + "." + base64url(signature). The signature is checked
        /// over the literal first part as UTF-8 text, using RSA with SHA-256. Each failure throws
        /// InvalidDataException with a short code.
        /// </summary>
        public static LicenseClaims Verify(string token, string device, string nonce, string publicKey, long now, long lastClock) {
            if (string.IsNullOrEmpty(token) || token.Length > 16000) throw new InvalidDataException("invalid_token");
            string[] parts = token.Split('.'); if (parts.Length != 2) throw new InvalidDataException("invalid_token");
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider()) { rsa.PersistKeyInCsp = false; rsa.FromXmlString(publicKey); if (!rsa.VerifyData(Encoding.UTF8.GetBytes(parts[0]), CryptoConfig.MapNameToOID("SHA256"), Decode(parts[1]))) throw new InvalidDataException("invalid_signature"); }
            LicenseClaims c = Json.Serializer().Deserialize<LicenseClaims>(Encoding.UTF8.GetString(Decode(parts[0])));
            // A null nonce skips the nonce match. issued may be at most 300 seconds ahead of now,
            // and valid_until at most 259260 seconds after issued: issued 1000 allows valid_until
            // up to 260260.
            if (c == null || c.v != 1 || c.device != device || (nonce != null && c.nonce != nonce) || c.valid_until <= now || (c.expires != 0 && c.expires <= now) || c.issued > now + 300 || now + 300 < lastClock || c.valid_until > c.issued + 259200 + 60) throw new InvalidDataException("invalid_claims");
            if (c.plan != "trial" && c.plan != "year" && c.plan != "two_years" && c.plan != "lifetime") throw new InvalidDataException("invalid_plan");
            return c;
        }
        void Save() {
            // LastClock only moves forward, which lets the clock-rollback test in Verify and
            // Active work.
            saved.LastClock = Math.Max(saved.LastClock, UtcNow);
            // Vault writes a temporary file first and then swaps it in, so a failed write never
            // leaves a truncated activation.bin behind.
            Vault.Write(file, saved);
        }
        public async Task<bool> Ensure(bool force = false) {
            // Direct and manual transactions are operator-managed: never consume a shared device trial.
            if (HasSubmittedRequest) {
                // Unless forced, calls within 30 seconds of the last access attempt reuse the
                // cached Active result.
                if (!force && DateTime.UtcNow - lastAccessAttempt < TimeSpan.FromSeconds(30)) return Active;
                return await RefreshAccess(true);
            }
            // With no claims and no code there is nothing to renew, so no request is made.
            if (Claims == null && string.IsNullOrEmpty(saved.Code)) return false;
            // A license checked within the last hour is accepted without a network call.
            if (!force && Active && DateTime.UtcNow - lastCheck < TimeSpan.FromHours(1)) { Save(); return true; }
            // With no code, the trial is requested again; allowGrace lets a still-valid token
            // outlast an outage.
            return await Request(saved.Code, string.IsNullOrEmpty(saved.Code) ? "/api/license/trial" : "/api/license/check", true);
        }
        /// <summary>
        /// The code is trimmed and upper-cased, and null becomes empty. With no grace, any failure
        /// returns false even when an older license is still active.
        /// </summary>
        public Task<bool> Activate(string code) { return Request((code ?? "").Trim().ToUpperInvariant(), "/api/license/activate", false); }
        public Task<bool> StartTrial() { return Request(null, "/api/license/trial", false); }
        async Task<bool> Request(string code, string path, bool allowGrace) {
            // A fresh nonce for each call must come back in the claims, which ties the token to
            // this request.
            string nonce = RandomValue(); Error = null;
            try {
                // Saves before the network call, so a newly generated secret is on disk before it
                // is sent.
                Save();
                using (HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = false })
                using (HttpClient client = new HttpClient(handler)) {
                    client.Timeout = TimeSpan.FromSeconds(18); client.DefaultRequestHeaders.UserAgent.ParseAdd("EdgePlayer/2.0");
                    string body = Json.Serializer().Serialize(new { code, device = Device, secret = saved.Secret, nonce });
                    using (HttpResponseMessage r = await client.PostAsync(server + path, new StringContent(body, Encoding.UTF8, "application/json"))) {
                        // Server errors and 429 count as an outage and reach the grace path; other
                        // non-success codes are rejections.
                        if ((int)r.StatusCode >= 500 || (int)r.StatusCode == 429) throw new HttpRequestException("activation_service_unavailable");
                        string raw = await r.Content.ReadAsStringAsync();
                        if (raw.Length > 32000) throw new InvalidDataException("invalid_response");
                        object parsed = null; try { parsed = Json.Serializer().DeserializeObject(raw); } catch { throw new InvalidDataException("invalid_response"); }
                        // During renewal (allowGrace) a rejection revokes the stored token at
                        // once, while a rejected explicit activation leaves the current license as
                        // it is.
                        if (!r.IsSuccessStatusCode) { Error = Json.Text(parsed, "error"); if (allowGrace) { Claims = null; saved.Token = null; Save(); } return false; }
                        string token = Json.Text(parsed, "token"); LicenseClaims got = Verify(token, Device, nonce, publicKey, UtcNow, saved.LastClock);
                        // The code is stored only once its token has been verified.
                        saved.Code = code; saved.Token = token; Claims = got; lastCheck = DateTime.UtcNow; Save(); return true;
                    }
                }
            } catch (HttpRequestException) { Error = "activation_service_unavailable"; } catch (TaskCanceledException) { Error = "activation_service_unavailable"; } catch (InvalidDataException) { Error = "license_verification_failed"; Claims = null; } catch (Exception) { Error = "activation_storage_error"; return false; }
            // After a failure, claims that are still active count as success when grace is
            // allowed.
            if (allowGrace && Active) { Save(); return true; }
            return false;
        }
        /// <summary>
        /// Sends the heartbeat first; downloads go only if it succeeds and completed is not empty.
        /// Any exception, a null list included, returns false.
        /// </summary>
        public async Task<bool> ReportOperations(bool watching, List<DownloadJob> completed) {
            using (HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = false })
            using (HttpClient client = new HttpClient(handler)) {
                client.Timeout = TimeSpan.FromSeconds(8);
                try {
                    var heartbeat = new {
                        device = Device, secret = saved.Secret, platform = "windows",
                        session = operationsSession, watching
                    };
                    using (HttpResponseMessage r = await client.PostAsync(server + "/api/telemetry/heartbeat", new StringContent(Json.Serializer().Serialize(heartbeat), Encoding.UTF8, "application/json"))) if (!r.IsSuccessStatusCode) return false;
                    if (completed.Count == 0) return true;
                    var downloads = new {
                        device = Device, secret = saved.Secret, platform = "windows",
                        downloads = completed.Select(j => new {
                            visitor = j.Id, kind = j.Entry.Kind == "movie" ? "movie" : "series",
                            bytes = j.Received, completedUtc = j.CompletedUtc
                        }).ToArray()
                    };
                    // Any kind other than "movie" is reported as "series".
                    using (HttpResponseMessage r = await client.PostAsync(server + "/api/telemetry/downloads", new StringContent(Json.Serializer().Serialize(downloads), Encoding.UTF8, "application/json"))) return r.IsSuccessStatusCode;
                } catch { return false; }
            }
        }
        /// <summary>True after a direct/manual request has been accepted by the backend.</summary>
        public bool HasSubmittedRequest { get { return saved.AutoManaged || (saved.Checkout != null && saved.Checkout.State == "submitted") || !string.IsNullOrEmpty(saved.LicenseId); } }
        /// <summary>Backend access state for a submitted transaction.</summary>
        public string AccessStatus { get { return saved.AccessStatus; } }
        /// <summary>Payment/review state of the submitted order.</summary>
        public string OrderStatus { get { return saved.OrderStatus; } }
        /// <summary>
        /// Returns the stored object itself; changes made through it reach disk only at the next
        /// Save.
        /// </summary>
        public EnrollmentDraft Draft { get { return saved.Draft; } }
        public CheckoutSession Checkout { get { return saved.Checkout; } }
        /// <summary>
        /// Groups the first 12 hex characters of Device: a Device starting "ab12cd34ef56" gives
        /// EG-AB12-CD34-EF56.
        /// </summary>
        public string UserCode { get { return "EG-" + Device.Substring(0, 4).ToUpperInvariant() + "-" + Device.Substring(4, 4).ToUpperInvariant() + "-" + Device.Substring(8, 4).ToUpperInvariant(); } }
        public void SaveDraft(EnrollmentDraft draft) { saved.Draft = draft; Save(); }
        /// <summary>
        /// Ignored when there is no checkout; a new path marks the receipt as not uploaded.
        /// </summary>
        public void SetReceipt(string path) { if (saved.Checkout != null) { saved.Checkout.ReceiptPath = path; saved.Checkout.ReceiptUploaded = false; Save(); } }
        /// <summary>Loads the current checkout configuration without entering the checkout.</summary>
        public Task<CheckoutConfig> GetCheckoutConfig() { return AppApi<CheckoutConfig>("/api/app/config", null, null); }
        /// <summary>Reads this device's referral rewards.</summary>
        public Task<ReferralRewards> GetReferralRewards() {
            // Sending data makes AppApi use POST; only the config call uses GET.
            return AppApi<ReferralRewards>("/api/app/referrals", new { device = Device, secret = saved.Secret, nonce = RandomValue() }, null);
        }
        /// <summary>Submits a referral payout request.</summary>
        public Task<RewardRequestResult> RequestReferralPayout(string message, string requestId) {
            // The length is checked on the trimmed text, 3 to 1000 characters, before any network
            // call.
            if (string.IsNullOrWhiteSpace(message) || message.Trim().Length < 3 || message.Trim().Length > 1000) throw new EnrollmentException("invalid_message");
            return AppApi<RewardRequestResult>("/api/app/referrals/request", new { device = Device, secret = saved.Secret, nonce = RandomValue(), requestId, message = message.Trim() }, null);
        }
        public Task<object> SendFollowup(string message) {
            if (saved.Checkout == null) throw new EnrollmentException("invalid_request_token");
            // The checkout's request_token is sent as the bearer token.
            return AppApi<object>("/api/app/requests/" + saved.Checkout.id + "/message", new { device = Device, secret = saved.Secret, nonce = RandomValue(), message }, saved.Checkout.request_token);
        }
        public async Task<CheckoutSession> CreateCheckout(EnrollmentDraft draft) {
            // A request that was already submitted stays marked, so HasSubmittedRequest remains
            // true after a new checkout.
            if (HasSubmittedRequest) saved.AutoManaged = true;
            // The draft is saved even if the API call below fails.
            SaveDraft(draft);
            string formSnapshot = Json.Serializer().Serialize(draft);
            // An unsubmitted checkout for an identical serialized draft is reused; a changed or
            // submitted one leads to a new checkout.
            if (saved.Checkout != null && saved.Checkout.State != "submitted" && saved.Checkout.FormSnapshot == formSnapshot) return saved.Checkout;
            var result = await AppApi<CheckoutSession>("/api/app/checkout", new {
                device = Device, secret = saved.Secret, consent = draft.Consent, name = draft.Name, contactKind = draft.ContactKind,
                contact = draft.Contact, country = draft.Country, plan = draft.Plan, referral = draft.Referral,
                code = string.IsNullOrEmpty(saved.LicenseId) ? saved.Code : null, licenseId = saved.LicenseId,
                language = UiText.Language, appInstructions = true, instructionVersion = draft.InstructionVersion
            }, null);
            // Stored locally as "draft" whatever the server state, with the snapshot used for the
            // reuse test above.
            result.State = "draft"; result.FormSnapshot = formSnapshot;
            saved.Checkout = result; Save();
            return result;
        }
        public async Task UploadReceipt() {
            var check = saved.Checkout; if (check == null || string.IsNullOrEmpty(check.ReceiptPath) || !File.Exists(check.ReceiptPath)) throw new EnrollmentException("receipt_required");
            string ext = Path.GetExtension(check.ReceiptPath).ToLowerInvariant();
            // The content type comes only from the extension; anything other than png, jpg/jpeg or
            // pdf is rejected.
            string type = ext == ".png" ? "image/png" : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : ext == ".pdf" ? "application/pdf" : null;
            if (type == null) throw new EnrollmentException("invalid_receipt_type");
            using (FileStream stream = File.OpenRead(check.ReceiptPath)) {
                // The limit of 8 MiB is checked before anything is sent.
                if (stream.Length > 8 * 1024 * 1024) throw new EnrollmentException("receipt_too_large");
                using (HttpClient client = AppHttp()) {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", check.request_token);
                    using (StreamContent content = new StreamContent(stream)) {
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(type);
                        // ReadAppResponse throws on non-success, so ReceiptUploaded is set only
                        // after an accepted upload.
                        using (HttpResponseMessage response = await client.PutAsync(server + "/api/app/requests/" + check.id + "/receipt", content))
                            await ReadAppResponse<object>(response);
                    }
                }
            }
            check.ReceiptUploaded = true; Save();
        }
        /// <summary>
        /// Submit and status share FinishCheckout; the action is the last segment of the path.
        /// </summary>
        public Task<CheckoutResult> SubmitCheckout() { return FinishCheckout("submit"); }
        public Task<CheckoutResult> RefreshCheckout() { return FinishCheckout("status"); }
        async Task<CheckoutResult> FinishCheckout(string action) {
            var check = saved.Checkout; if (check == null) throw new EnrollmentException("invalid_request_token");
            string nonce = RandomValue();
            var result = await AppApi<CheckoutResult>("/api/app/requests/" + check.id + "/" + action, new { device = Device, secret = saved.Secret, nonce }, check.request_token);
            check.State = result.state; check.TrialStatus = result.trial_status; check.TrialExpires = result.trial_expires;
            // A token from checkout is taken only when there is no activation code and no paid
            // claims, so it never replaces a paid license.
            if (!string.IsNullOrEmpty(result.token) && string.IsNullOrEmpty(saved.Code) && (Claims == null || Claims.plan == "trial")) {
                var got = Verify(result.token, Device, nonce, publicKey, UtcNow, saved.LastClock);
                saved.Token = result.token; Claims = got; lastCheck = DateTime.UtcNow;
            }
            if (check.State == "submitted") {
                // Once accepted, the receipt file is no longer kept with this device's state.
                saved.AutoManaged = true;
                check.ReceiptPath = null;
                if (saved.Draft != null) saved.Draft.ReceiptPath = null;
            }
            // The state is saved before RefreshAccess; its result is not used here.
            Save(); if (check.State == "submitted") await RefreshAccess(true);
            return result;
        }
        public async Task<bool> RefreshAccess(bool allowGrace) {
            lastAccessAttempt = DateTime.UtcNow;
            string nonce = RandomValue();
            try {
                var result = await AppApi<AccessResult>("/api/app/access", new { device = Device, secret = saved.Secret, nonce }, null);
                saved.AccessStatus = result.access; saved.OrderStatus = result.status; Error = null;
                // A reply with no token means no access: the token and claims are dropped, and
                // Error carries the access status.
                if (string.IsNullOrEmpty(result.token)) { Claims = null; saved.Token = null; Error = result.access; Save(); return false; }
                var got = Verify(result.token, Device, nonce, publicKey, UtcNow, saved.LastClock);
                // LicenseId is recorded only for non-trial tokens, which makes HasSubmittedRequest
                // true.
                saved.Token = result.token; Claims = got; if (got.plan != "trial") saved.LicenseId = got.id; lastCheck = DateTime.UtcNow; Save(); return true;
            } catch (EnrollmentException e) {
                Error = e.Message;
                // On server or network errors, claims that are still active are kept when grace is
                // allowed.
                if (allowGrace && Active) { Save(); return true; }
                return false;
            } catch (InvalidDataException) {
                // An invalid token from the server removes the stored token as well; other
                // exception types reach the caller.
                Error = "license_verification_failed"; Claims = null; saved.Token = null; Save(); return false;
            }
        }
        /// <summary>
        /// A 30-second timeout, no redirects, and its own user agent, separate from the one Request
        /// uses.
        /// </summary>
        HttpClient AppHttp() { HttpClient c = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(30) }; c.DefaultRequestHeaders.UserAgent.ParseAdd("EdgePlayer/2.2"); return c; }
        /// <summary>
        /// A null data value sends a GET, and anything else is POSTed as JSON. Transport errors and
        /// timeouts become network_unavailable, and EnrollmentException from ReadAppResponse passes
        /// through unchanged.
        /// </summary>
        async Task<T> AppApi<T>(string path, object data, string bearer) {
            using (HttpClient client = AppHttp()) {
                if (bearer != null) client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", bearer);
                try {
                    if (data == null) using (HttpResponseMessage response = await client.GetAsync(server + path)) return await ReadAppResponse<T>(response);
                    using (StringContent content = new StringContent(Json.Serializer().Serialize(data), Encoding.UTF8, "application/json"))
                    using (HttpResponseMessage response = await client.PostAsync(server + path, content)) return await ReadAppResponse<T>(response);
                } catch (HttpRequestException) { throw new EnrollmentException("network_unavailable"); } catch (TaskCanceledException) { throw new EnrollmentException("network_unavailable"); }
            }
        }
        static async Task<T> ReadAppResponse<T>(HttpResponseMessage response) {
            // Replies longer than 512000 characters are rejected before parsing.
            string raw = await response.Content.ReadAsStringAsync(); if (raw.Length > 512000) throw new EnrollmentException("invalid_response");
            if (!response.IsSuccessStatusCode) {
                object parsed; try { parsed = Json.Serializer().DeserializeObject(raw); } catch { throw new EnrollmentException("network_unavailable"); }
                // The server's "error" field becomes the exception message; an error body that
                // cannot be parsed is reported as network_unavailable.
                throw new EnrollmentException(Json.Text(parsed, "error"));
            }
            try { return Json.Serializer().Deserialize<T>(raw); } catch { throw new EnrollmentException("invalid_response"); }
        }
    }
}
