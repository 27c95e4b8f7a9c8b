/*
 * Declares two plain data classes with settable properties and no behaviour; nothing here reads,
 * checks or fills them.
 */
namespace DrariRel
{
    public sealed class ActivationState
    {
        public string Code { get; set; }
        public string Secret { get; set; }
        public string Token { get; set; }
        public long LastClock { get; set; }
        public EnrollmentDraft Draft { get; set; }
        public CheckoutSession Checkout { get; set; }
        public string LicenseId { get; set; }
        public string AccessStatus { get; set; }
        public string OrderStatus { get; set; }
        public bool AutoManaged { get; set; }
    }

    /// <summary>
    /// Property names stay lowercase, with an underscore in valid_until, and any code that binds to
    /// these members by name depends on this exact spelling.
    /// </summary>
    public sealed class LicenseClaims
    {
        public int v { get; set; }
        public string id { get; set; }
        public string device { get; set; }
        public string plan { get; set; }
        public long issued { get; set; }
        public long valid_until { get; set; }
        public long expires { get; set; }
        public string nonce { get; set; }
        public string referral { get; set; }
    }
}
