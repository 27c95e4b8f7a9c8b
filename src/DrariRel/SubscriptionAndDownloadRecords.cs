/*
 * Plain data holders for an enrollment draft, country choices, checkout configuration, session and
 * result, access results, referral rewards with payout requests, and download job progress. They
 * have no behavior of their own, except that a country choice formats itself for display and an
 * enrollment error carries a code as its message.
 */
using System;
using System.Collections.Generic;

namespace DrariRel
{
    public sealed class EnrollmentDraft
    {
        public string Name {get;set;}
        public string ContactKind {get;set;}
        public string Contact {get;set;}
        public string Country {get;set;}
        public string Plan {get;set;}
        public string Referral {get;set;}
        public bool Consent {get;set;}
        public string ReceiptPath {get;set;}
        public string InstructionVersion {get;set;}
    }
    public sealed class CountryChoice
    {
        public string code {get;set;}
        public string dial {get;set;}
        public string name {get;set;}
        public string arabic {get;set;}
        /// <summary>
        /// Uses the arabic text when UiText.IsArabic is true and the name otherwise, then appends
        /// the dial value in parentheses; a dial of "+20" gives a result ending in " (+20)". A null
        /// label leaves only the parenthesised dial.
        /// </summary>
        public override string ToString() { return (UiText.IsArabic ? arabic : name) + " (" + dial + ")"; }
    }
    public sealed class CheckoutConfig
    {
        public string country {get;set;}
        public CountryChoice[] countries {get;set;}
        /// <summary>
        /// Both dictionaries are keyed by string and hold string values; nothing here ties their
        /// keys to the country codes in the list above.
        /// </summary>
        public Dictionary<string,string> payment_instructions {get;set;}
        public Dictionary<string,string> instruction_versions {get;set;}
    }
    public sealed class CheckoutSession
    {
        public string id {get;set;}
        public string request_token {get;set;}
        public string order_id {get;set;}
        public string plan {get;set;}
        public int amount {get;set;}
        public string currency {get;set;}
        public string payment_instructions {get;set;}
        public string user_code {get;set;}
        public string contact_kind {get;set;}
        public string contact {get;set;}
        public string State {get;set;}
        public string ReceiptPath {get;set;}
        public bool ReceiptUploaded {get;set;}
        public string TrialStatus {get;set;}
        public long TrialExpires {get;set;}
        public bool automatic {get;set;}
        /// <summary>
        /// The only members mixing upper-case names with the lower-case ones are State,
        /// ReceiptPath, ReceiptUploaded, TrialStatus, TrialExpires and FormSnapshot.
        /// </summary>
        public string FormSnapshot {get;set;}
    }
    public sealed class CheckoutResult
    {
        public string state {get;set;}
        public string status {get;set;}
        public string token {get;set;}
        public string trial_status {get;set;}
        public long trial_expires {get;set;}
    }
    public sealed class EnrollmentException : Exception
    {
        /// <summary>
        /// The code string becomes the exception's Message, so callers read the code back from
        /// Message.
        /// </summary>
        public EnrollmentException(string code) : base(code) {}
    }
    public sealed class AccessResult
    {
        public string access {get;set;}
        public string status {get;set;}
        public string token {get;set;}
        public string plan {get;set;}
        public long expires {get;set;}
    }
    public sealed class ReferralRate
    {
        public string plan {get;set;}
        public int amount {get;set;}
    }
    public sealed class RewardRequest
    {
        public string id {get;set;}
        public string status {get;set;}
        public int amount {get;set;}
        public int paid_amount {get;set;}
        public string message {get;set;}
        public long created {get;set;}
        /// <summary>
        /// Nullable, so a request with no resolved value keeps null rather than zero.
        /// </summary>
        public long? resolved {get;set;}
        public string closed_note {get;set;}
    }
    public sealed class RewardRequestResult
    {
        public bool created {get;set;}
        public RewardRequest request {get;set;}
    }
    public sealed class ReferralRewards
    {
        public string referral_code {get;set;}
        public int balance {get;set;}
        /// <summary>
        /// These counts are nullable, so an unset value stays null and can be told apart from a
        /// real zero.
        /// </summary>
        public int? subscribers {get;set;}
        public int? pending_subscribers {get;set;}
        public int? earned {get;set;}
        public int? paid {get;set;}
        public ReferralRate[] rates {get;set;}
        public RewardRequest payout_request {get;set;}
    }
    public sealed class DownloadJob
    {
        public string Id;
        public string Status;
        public string Error;
        public string Validator;
        public string SeriesName;
        public Entry Entry;
        public long Received;
        public long Total;
        public long Created;
        public long ProviderExpires;
        public long CompletedUtc;
        public bool TelemetrySent;
        public bool Hls;
        public string HlsSignature;
        public string HlsResumeSignature;
        /// <summary>
        /// Internal, unlike the other fields, so only code in the same assembly can read or set it.
        /// </summary>
        internal double HlsPartial;
        public int HlsCompleted;
        public int HlsCount;
        public Dictionary<string,long> HlsFiles;
        /// <summary>
        /// Both fields start at -1 rather than 0, so a job with no value yet set differs from one
        /// at zero.
        /// </summary>
        public double ProgressPercent=-1;
        public double RemainingSeconds=-1;
    }
}
