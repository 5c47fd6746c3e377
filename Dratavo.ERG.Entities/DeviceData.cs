using System;

namespace Dratavo.ERG.Entities
{
    /// <summary>        
    /// This class is designed to work with server reponse and deserialize JSON results.        
    /// </summary>        
    [Serializable]
    public class DeviceData
    {
        // Device ID        
        public string DeviceID { get; set; }

        /// <summary>
        /// Registration time of the device, kept beside its identifier and key in the serialized
        /// record.
        /// </summary>
        public DateTime DeviceRegisterTime { get; set; }

        /// <summary>
        /// Raw key bytes; the property name is lowercase and kept as it stands.
        /// </summary>
        public byte[] key { get; set; }
    }
}
