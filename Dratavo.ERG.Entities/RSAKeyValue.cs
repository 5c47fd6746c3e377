namespace Dratavo.ERG.Entities
{
    /// <summary>        
    /// This class is designed to work with server reponse and deserialize JSON results.        
    /// </summary>        
    public class RSAKeyValue
    {
        /// <summary>
        /// Modulus of an RSA public key, kept as the string received.
        /// </summary>
        public string Modulus { get; set; }

        /// <summary>
        /// Exponent paired with Modulus; both are needed to rebuild the key.
        /// </summary>
        public string Exponent { get; set; }
    }
}
