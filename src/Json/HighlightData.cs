using System.Runtime.Serialization;

namespace WinOfflineReader.Json
{
    /// <summary>
    /// The "data" object of an annotation record (JSONAnnotationResponse.HighlightData). Nothing
    /// reads its contents yet, so it declares no members.
    /// </summary>
    [DataContract]
    public class HighlightData
    {
    }
}
