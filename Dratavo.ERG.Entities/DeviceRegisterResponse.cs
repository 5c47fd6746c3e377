using System.Security.Cryptography;

namespace Dratavo.ERG.Entities
{
    /// <summary>        
    /// This class is designed to work with server reponse and deserialize JSON results.        
    /// </summary>        
    public class DeviceRegisterResponse
    {
        /// <summary>
        /// Time value from the server reply, held as a whole number.
        /// </summary>
        public int time { get; set; }

        /// <summary>
        /// Key delivered as a string in the registration reply; converting it to bytes happens
        /// elsewhere.
        /// </summary>
        public string key { get; set; }
    }
}
