/*
 * One access point bundling the providers and managers the model uses: game, configuration,
 * player, gaming, shop, alerts, ads, saving, properties and tutorial. Code that holds one
 * repository can reach each of these without keeping separate references.
 */
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Properties;
using DrasaRa.Bathyscapher.Model.Saving;
using DrasaRa.Bathyscapher.Model.Tutorial;

namespace DrasaRa.Bathyscapher.Model.Core.Providing
{
    public interface IProvidersRepository
    {
        IGameProvider GameProvider { get; }
        GameConfiguration GameConfiguration { get; }
        IPlayerProvider PlayerProvider { get; }
        IGamingManagerProvider GamingManagerProvider { get; }
        IShopingProvider ShopingProvider { get; }
        IAlertingProvider AlertingProvider { get; }
        IAdvertisementProvider AdvertisementProvider { get; }
        ISaveProvider SaveProvider { get; }
        PropertiesManager PropertiesManager { get; }
        TutorialManager TutorialManager { get; }
    }
}
