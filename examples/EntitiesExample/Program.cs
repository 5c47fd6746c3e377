using System;
using System.IO;
using Dratavo.ERG.Entities;
using Newtonsoft.Json;

namespace EntitiesExample
{
    /// <summary>
    /// Deserializes a server reply held in a JSON file into the named entity class and prints its
    /// public properties.
    /// </summary>
    public class Program
    {
        static int Main(string[] args)
        {
            Type type = typeof(DeviceData).Assembly.GetType("Dratavo.ERG.Entities." + args[0]);
            if (type == null || !type.IsClass || type.IsSubclassOf(typeof(Delegate)))
            {
                Console.WriteLine("{0} is no class of Dratavo.ERG.Entities", args[0]);
                return 1;
            }

            object reply = JsonConvert.DeserializeObject(File.ReadAllText(args[1]), type);
            foreach (var property in type.GetProperties())
            {
                Console.WriteLine("{0} = {1}", property.Name, property.GetValue(reply));
            }

            return 0;
        }
    }
}
