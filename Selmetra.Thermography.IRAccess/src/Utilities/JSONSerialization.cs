using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selmetra.Thermography.IRAccess.Utilities
{
    /// <summary>
    /// Text form of the string dictionaries kept in the image files (presentation settings and
    /// other named text segments).
    /// </summary>
    public static class JSONSerialization
    {
        public static string Serialize(Dictionary<string, string> dictionary)
        {
            return JsonConvert.SerializeObject(dictionary);
        }

        public static Dictionary<string, string> Deserialize(string text)
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(text) ?? new Dictionary<string, string>();
        }
    }
}
