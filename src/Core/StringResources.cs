/*
 * Maps a fixed set of message keys to English texts, and hands back any key it has no text for
 * unchanged, so a missing key shows up as itself.
 */
using System.Collections.Generic;

namespace JalvaLix.Core
{
    /// <summary>
    /// Texts looked up by key; an unknown key is returned as it is.
    /// </summary>
    public static class StringResources
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string> {
            {"FILE_DOWNLOAD_CANCELLED", "The file download was cancelled."},
            {"REQUEST_CANCELLED", "The request was cancelled."},
            {"SERVER_REQUEST_TIMED_OUT", "The server did not respond in time. Please try again."},
            {"OPERATION_FAILURE", "Unable to reach the server. Please check your connection and try again."}
        };

        public static string LocalizedString(string key)
        {
            string text;
            // For example, "NETWORK_DOWN" has no entry here and comes back as "NETWORK_DOWN". A
            // null key makes TryGetValue throw instead of returning null.
            return Texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
