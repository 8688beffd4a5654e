/*
 * Creates the game server connection from the configured address when the storage starts the
 * feature, and keeps the players manager the game injects. Connection stays null until that start
 * has run, and a repeated Initialize after success does not make a second connection.
 */
using TorroLor.GameServer;

namespace TorroLor.GameCore.Features.GameServer
{
    /// <summary>
    /// Holds the connection to the game server and the game's players manager it serves.
    /// </summary>
    public sealed class GameServerFeature : Feature
    {
        private GameServerFeatureConfig config;
        private PlayersManager playersManager;

        internal GameServerFeature(GameServerFeatureConfig config)
            : base((int)FeaturePriority.GameServer, "GameServer Feature")
        {
            this.config = config;
        }

        public Connection Connection { get; private set; }

        public void Inject(PlayersManager playersManager)
        {
            this.playersManager = playersManager;
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            Connection = new Connection(config.Url);
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }
    }
}
