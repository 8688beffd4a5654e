namespace TorroLor.GameServer
{
    /// <summary>
    /// Base of the game's players manager; the game gives the kind of the players it keeps.
    /// </summary>
    public abstract class PlayersManager
    {
        protected abstract ServerPlayer CreateInstance();
    }
}
