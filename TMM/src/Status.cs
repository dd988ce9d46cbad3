namespace TMM
{
    /// <summary>
    /// App-wide status flags.
    /// </summary>
    public class Status
    {
        /// <summary>
        /// Set when a sign-in or token refresh failed on the server side, cleared by the next
        /// successful one or when the network gate lets the checks go on to sign-in again.
        /// </summary>
        public bool HadRecentServerError { get; set; }
    }
}
