using TorroLor.GameCore.Configurations;

namespace TorroLor.Clans
{
    /// <summary>
    /// Everything the clan screens are set up with: the inspector configuration, the params file,
    /// and the game's currency, score and subscription art.
    /// </summary>
    public class ClanFullSettings
    {
        public readonly ClanConfiguration configuration;
        public readonly ClanParams parameters;
        public readonly SpritePack hardCurrencyIcon;
        public readonly SpritePack scoreIcon;
        public readonly SubscriptionSpritesContainer subscriptionSprites;

        public ClanFullSettings(ClanConfiguration configuration, ClanParams parameters, SpritePack hardCurrencyIcon,
            SpritePack scoreIcon, SubscriptionSpritesContainer subscriptionSprites)
        {
            this.configuration = configuration ?? new ClanConfiguration();
            this.parameters = parameters;
            this.hardCurrencyIcon = hardCurrencyIcon;
            this.scoreIcon = scoreIcon;
            this.subscriptionSprites = subscriptionSprites;
        }
    }
}
