using System.Collections.Generic;

namespace CloudDrive.Installer.Win.Util
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A new dictionary with the pairs of both. On a key in both, the second's value wins. A
        /// null first counts as empty.
        /// </summary>
        public static Dictionary<string, string> Merge(
            this IEnumerable<KeyValuePair<string, string>> first,
            IEnumerable<KeyValuePair<string, string>> second)
        {
            var merged = new Dictionary<string, string>();
            if (first != null)
            {
                foreach (var pair in first)
                {
                    merged[pair.Key] = pair.Value;
                }
            }

            foreach (var pair in second)
            {
                merged[pair.Key] = pair.Value;
            }

            return merged;
        }
    }
}
