/*
 * Turns listener initialization strings into a key/value settings dictionary and builds a storage
 * connection string from an account name and key.
 */
namespace CloudTrace
{
    using System.Collections.Specialized;

    internal static class Util
    {
        public static StringDictionary ParseInitData(string initializeData)
        {
            StringDictionary attributes = new StringDictionary();
            foreach (string s in initializeData.Split(',', ';'))
            {
                // Splitting at the first '=' only keeps any later ones in the value, so
                // "accessKey=ab==" stores "ab==".
                string[] pair = s.Split(new[] { '=' }, 2);
                if (pair.Length != 2)
                {
                    continue;
                }
                attributes.Add(pair[0], pair[1]);
            }
            return attributes;
        }

        public static string ComposeDefaultEndpointConnectionString(string account, string key, bool useHttps)
        {
            // Appending "s" to the trailing "http" turns the protocol into https.
            return string.Format("AccountName={0};AccountKey={1};DefaultEndpointsProtocol=http", account, key) +
                (useHttps ? "s" : string.Empty);
        }
    }
}
