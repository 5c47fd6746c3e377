using System;

namespace Dratavo.ERG.Entities
{
    /// <summary>        
    /// Base Device Information.        
    /// </summary>        
    public class DeviceInfo
    {
        /// <summary>        
        /// Gets or sets the Identifier of the device.        
        /// </summary>        
        public string DeviceID { get; set; }

        public DateTime DeviceRegisterTime { get; set; }

        /// <summary>
        /// Holds a live RijndaelManaged instance rather than key bytes, so this type is not marked
        /// serializable.
        /// </summary>
        public System.Security.Cryptography.RijndaelManaged IPRijndaelObj { get; set; }
    }
}
