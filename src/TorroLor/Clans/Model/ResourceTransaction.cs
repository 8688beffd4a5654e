/*
 * Parses two resource-help records from clans-server JSON, each once in its constructor: a request
 * for an amount of one resource, with the amount received so far, and a transfer toward a request,
 * which names that request by request_id.
 */
using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// Resource help inside a clan: a member's request, and a transfer made for one.
    /// </summary>
    internal static class ResourceTransaction
    {
        internal class ClanResourceRequest
        {
            internal ClanResourceRequest(JSONNode node)
            {
                Id = node["id"];
                PlayerId = node["player_id"];
                Resource = node["resource"];
                // Amounts are doubles, so fractional values survive; a missing field reads as 0.
                Amount = node["amount"].AsDouble;
                Received = node["received"].AsDouble;
            }

            internal string Id { get; private set; }
            internal string PlayerId { get; private set; }
            internal string Resource { get; private set; }
            internal double Amount { get; private set; }
            internal double Received { get; private set; }
        }

        internal class ResourceTransition
        {
            internal ResourceTransition(JSONNode node)
            {
                // Links the transfer to the request whose Id it holds.
                RequestId = node["request_id"];
                Resource = node["resource"];
                Amount = node["amount"].AsDouble;
            }

            internal string RequestId { get; private set; }
            internal string Resource { get; private set; }
            internal double Amount { get; private set; }
        }
    }
}
