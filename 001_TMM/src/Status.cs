namespace TMM
{
    /// <summary>
    /// App-wide status flags.
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Set when a sign-in or token refresh failed on the server side, cleared by the next
        /// successful one.
        /// </summary>
        public bool HadRecentServerError { get; set; }
    }
}
