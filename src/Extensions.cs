/*
 * Dictionary lookup that yields an empty string for an absent key instead of throwing.
 */
using System.Windows.Forms;

namespace Zeus.Logic
{
    public static class Extensions
    {

        public static string GetCaptionValue(this System.Collections.Generic.Dictionary<string,string> captions, string key)
        {
            // Checking first keeps missing keys away from the indexer, which would throw.
            if(!captions.ContainsKey(key))
            {
                return string.Empty;
            }
            return captions[key];
        }
    }
}
