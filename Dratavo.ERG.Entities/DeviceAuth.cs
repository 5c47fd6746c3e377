namespace Dratavo.ERG.Entities
{
    /// <summary>        
    /// This class is designed to work with server reponse and deserialize JSON results.        
    /// </summary>        
    public class DeviceProperty
    {
        public string UserName { get; set; }

        public string ExchangeId { get; set; }

        public string DeviceId { get; set; }
    }

    /// <summary>
    /// Authorization query sent for one device against one rule set.
    /// </summary>
    public class DeviceAuthRequest
    {
        /// <summary>
        /// Request details packed into a single string.
        /// </summary>
        public string RequestProperties { get; set; }

        /// <summary>
        /// Chooses whether mail, content store or secure browser rules apply.
        /// </summary>
        public FilterType FilterType { get; set; }

        public string Platform { get; set; }
    }

    public class DeviceAuthResponce
    {
        /// <summary>
        /// Outcome of the check; only Accepted allows registration.
        /// </summary>
        public AuthorizeResult Code { get; set; }

        public string EventId { get; set; }      

        public string EventValue { get; set; }
    }
}
