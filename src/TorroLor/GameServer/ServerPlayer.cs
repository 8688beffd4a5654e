namespace TorroLor.GameServer
{
    /// <summary>
    /// Another player as the game server gives it. The game reads none of its data.
    /// </summary>
    public class ServerPlayer
    {
    }
}
