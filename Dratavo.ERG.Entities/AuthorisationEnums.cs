namespace Dratavo.ERG.Entities
{
    /// <summary>
    /// Numeric values are explicit and may be exchanged as numbers, so existing values must not be
    /// renumbered.
    /// </summary>
    public enum AuthorizeResult
    {
        /// <summary>
        /// All is OK, device can be registered.
        /// </summary>
        Accepted = 0,
        /// <summary>
        /// User is in Not Ok Exchange settings.
        /// </summary>
        BannedUser = 1,
        /// <summary>
        /// Platform is in Not Ok Exchange settings.
        /// </summary>
        BannedPlatform = 2,
        /// <summary>
        /// Device specific condition is in Not Ok Exchange settings.
        /// </summary>
        BannedDevice = 3,
        /// <summary>
        /// To many device is registered.
        /// </summary>
        TooManyDevices = 4,
        /// <summary>
        /// The device is registered however has been deactivated.
        /// </summary>
        Unregistered = 5,
        /// <summary>
        /// The device is in the database, but has no registered session.
        /// </summary>
        Unconfigured = 6,
        /// <summary>
        /// The device is requested in the wrong state.
        /// </summary>
        BadState = 7,
        /// <summary>
        /// Internal Server error happened.
        /// </summary>
        InternalError = 8,
        /// <summary>
        /// Server not configured.
        /// </summary>
        ServerNotConfigured = 9,
        /// <summary>
        /// Incorrect query.
        /// </summary>
        IncorrectQuery = 10,
    }

    /// <summary>
    /// Selects which rule set an authorization request is checked against; values are fixed
    /// numbers.
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Checking Exchange rules.
        /// </summary>
        Exchange = 0,
        /// <summary>
        /// Checking Content repository rules.
        /// </summary>
        ContentRepository = 1,
        /// <summary>
        /// Checking Secure Browser rules.
        /// </summary>
        SecureBrowser = 2,
    }
}
