namespace DeSleeper.Client.Security
{
    /// <summary>
    /// Values are fixed by the native credential API and passed across as int, so existing numbers
    /// must not change; zero is not a member.
    /// </summary>
    internal enum CRED_TYPE : int
    {
        /// <remarks>
        ///     Generic credential
        /// </remarks>
        GENERIC = 1,

        /// <remarks>
        ///     Domain password credential
        /// </remarks>
        DOMAIN_PASSWORD = 2,

        /// <remarks>
        ///     Domain certificate credential
        /// </remarks>
        DOMAIN_CERTIFICATE = 3,

        /// <remarks>
        ///     Domain password credential with visible password
        /// </remarks>
        DOMAIN_VISIBLE_PASSWORD = 4,
    }
}
