namespace TorroLor.RENRIREN
{
    /// <summary>
    /// The player's privacy policy agreement as the server keeps it.
    /// </summary>
    public enum GDPRStatus
    {
        NotSigned,
        Signed
    }
}
