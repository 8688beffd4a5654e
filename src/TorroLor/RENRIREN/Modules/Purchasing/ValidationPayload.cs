namespace TorroLor.RENRIREN.Modules.Purchasing
{
    /// <summary>
    /// Who buys and in which currency; sent with the purchase for remote validation.
    /// </summary>
    public class ValidationPayload
    {
        public ValidationPayload(string playerId, string currency)
        {
            PlayerId = playerId;
            Currency = currency;
        }

        public string PlayerId { get; private set; }

        public string Currency { get; private set; }
    }
}
