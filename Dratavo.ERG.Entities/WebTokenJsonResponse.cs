namespace Dratavo.ERG.Entities
{
    /// <summary>        
    /// This class is designed to work with server reponse and deserialize JSON results.        
    /// </summary>        
    public class WebTokenJsonResponse
    {
        /// <summary>
        /// Property names use the JSON field names, so renaming them breaks deserialization.
        /// </summary>
        public string access_token { get; set; }

        public string token_type { get; set; }

        /// <summary>
        /// Token lifetime as an integer count from the reply.
        /// </summary>
        public int expires_in { get; set; }
    }
}
