using System;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Gives the ids annotations (highlights, notes) carry to the server.
    /// </summary>
    public class AnnotationColorFormConversion
    {
        /// <summary>
        /// A new id, unique across devices (a GUID).
        /// </summary>
        public string GenerateUniqueAnnotationId()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
