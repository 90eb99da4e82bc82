// Stand-in for the patient card reader, a device: instead of reading a card, it reads the card's
// fields from a text file whose path is in the appSettings key CardReaderFile, one "Name=value"
// line per field (LastName, FirstName, BirthDate as dd/MM/yyyy, SecurityNumber).
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace PodosatControls.SecondaryControls
{
    internal static class CardReader
    {
        /// <summary>
        /// The fields of the card in the reader.
        /// </summary>
        public static Dictionary<string, string> Read()
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(ConfigurationManager.AppSettings["CardReaderFile"]))
            {
                int equal = line.IndexOf('=');
                if (equal > 0)
                    fields[line.Substring(0, equal).Trim()] = line.Substring(equal + 1).Trim();
            }
            return fields;
        }
    }
}
