namespace CloudStorage
{
    /// <summary>Wasabi bucket compliance settings (BucketComplianceConfiguration), as text the way the service sends them.</summary>
    internal class BucketComplianceSettings
    {
        /// <summary>
        /// Setters turn null into "", so no string getter in this class ever returns null.
        /// </summary>
        private string status = "", lockTime = "", isLocked = "", conditionalHold = "", deleteAfterRetention = "";
        private int retentionDays = -1;

        /// <summary>Clears every value (RetentionDays -1: not sent).</summary>
        public void T()
        {
            status = lockTime = isLocked = conditionalHold = deleteAfterRetention = "";
            retentionDays = -1;
        }

        public string v() => status;
        public void F(string value) => status = value ?? "";
        public string k() => lockTime;
        public void A(string value) => lockTime = value ?? "";
        public void p(string value) => isLocked = value ?? "";
        public int B() => retentionDays;
        /// <summary>
        /// Same name as the clearing T(); this overload only stores the days, taking any int as
        /// given, -1 included.
        /// </summary>
        public void T(int value) => retentionDays = value;
        public string O() => conditionalHold;
        public void S(string value) => conditionalHold = value ?? "";
        public string D() => deleteAfterRetention;
        public void y(string value) => deleteAfterRetention = value ?? "";
    }

    /// <summary>Wasabi object compliance settings (ObjectComplianceConfiguration).</summary>
    internal class ObjectComplianceSettings
    {
        private string retentionTime = "", conditionalHold = "", legalHold = "", sha256 = "";

        /// <summary>
        /// Resets all four strings to empty; this class has no numeric field to reset.
        /// </summary>
        public void M() => retentionTime = conditionalHold = legalHold = sha256 = "";

        public string B() => retentionTime;
        public void A(string value) => retentionTime = value ?? "";
        public string H() => conditionalHold;
        public void r(string value) => conditionalHold = value ?? "";
        public string k() => legalHold;
        public void E(string value) => legalHold = value ?? "";
        public void g(string value) => sha256 = value ?? "";
    }
}
