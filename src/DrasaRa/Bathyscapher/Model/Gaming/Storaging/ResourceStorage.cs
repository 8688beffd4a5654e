/*
 * Keeps the player's mined resources within a capacity and turns them into currency. Incoming
 * packs are trimmed to the free space, and lowering Capacity scales stored amounts down through
 * DumpOverload. totalAmount is a cached sum kept in step by each add, spend and takeout. Selling
 * and hard-currency purchases are priced through the Licensor's licenses, with per-resource sell
 * multipliers rebuilt between PrepareForRecalculate and ApplyParameters. Subjects report becoming
 * full, regaining free space, first sight of a resource, capacity changes, sales and added packs.
 * ToJSON and InitializeWithSave round-trip the pack, capacity, known resource ids and licensor
 * state.
 */
using TorroLor;
using TorroLor.Utils.Collections;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Core.Providing;
using DrasaRa.Bathyscapher.Model.Saving;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Storaging
{
    /// <summary>
    /// Хранилище ресурсов игрока (вместилище добытых ресурсов).
    /// </summary>
    public class ResourceStorage : IEncodable
    {
        /// <summary>
        /// Save keys. Capacity and the known ids are written as strings and read back with
        /// ResourceAmount.Parse and AsInt.
        /// </summary>
        private const string packKey = "pck";
        private const string capacityKey = "cpct";
        private const string appearedResourcesKey = "apprd";
        private const string licensorKey = "lcnsr";

        private readonly ResourceFactory factory;
        private readonly IProvidersRepository repository;
        private readonly GameConfiguration config;

        private BathyscapheModule module;
        private IGamingState gamingState;

        private ResourceAmount capacity = ResourceAmount.zero;
        /// <summary>
        /// Cached sum of the pack's amounts. The mutating methods adjust it by the same delta they
        /// apply to the pack, and UpdateTotalAmount and loading recompute it from the pack.
        /// </summary>
        private ResourceAmount totalAmount = ResourceAmount.zero;
        private ResourcePack pack;
        /// <summary>
        /// The set and the list track the same resources: the set gives duplicate checks, the list
        /// keeps order for AppearedResources and saving.
        /// </summary>
        private HashSet<int> appearedResourcesIds = new HashSet<int>();
        private List<Resource> appearedResources = new List<Resource>();

        /// <summary>
        /// True between PrepareForRecalculate and ApplyParameters; the recalc getters and setters
        /// act only inside that window.
        /// </summary>
        private bool isRecalculate;
        private float rewardCoefficientRecalc;
        /// <summary>
        /// Back buffer for sell multipliers. It is filled during recalculation and swapped with
        /// sellMultipliers on apply, so prices keep using the old values until then.
        /// </summary>
        private Dictionary<int, float> recalculateSellMultipliers = new Dictionary<int, float>();

        /// <summary>
        /// Applied multipliers; a resource with no entry sells at multiplier 1.
        /// </summary>
        private Dictionary<int, float> sellMultipliers = new Dictionary<int, float>();

        /// <summary>
        /// Subscription to the current pack's new-resource events; SetPack replaces it whenever the
        /// pack changes.
        /// </summary>
        private IDisposable packSubscription;

        private Subject<ResourceStorage> onFreeSpace = new Subject<ResourceStorage>();
        private Subject<ResourceStorage> onFillUp = new Subject<ResourceStorage>();
        private Subject<Resource> onNewResource = new Subject<Resource>();
        private Subject<ResourceAmount> onCapacityUpdate = new Subject<ResourceAmount>();
        private Subject<Null> onSellResurces = new Subject<Null>();
        private Subject<ResourcePack> onAddResourcePack = new Subject<ResourcePack>();

        /// <summary>
        /// Конструктор для загрузки из файла сохранения.
        /// </summary>
        public ResourceStorage(IGamingState gamingState, BathyscapheModule module, ResourceFactory factory, IProvidersRepository repository, GameConfiguration config, JSONNode saveData)
        {
            this.gamingState = gamingState;
            this.factory = factory;
            this.repository = repository;
            this.config = config;
            this.module = module;
            // A null save means a first launch; any other node is loaded as a previous save.
            if (saveData == null)
            {
                FirstInitialize();
            }
            else
            {
                InitializeWithSave(saveData);
            }
            // Each transition from full to not full attempts a save; a null repository skips it.
            OnFreeSpace.Subscribe(_ => repository?.SaveProvider.TryToSave());
        }

        /// <summary>
        /// Конструктор для копирования.
        /// </summary>
        public ResourceStorage(ResourceStorage other, ResourceFactory factory)
        {
            // Copies only capacity, the known resources and the pack. Licensor, the repository,
            // the configuration and the module are not assigned in this constructor.
            capacity = other.capacity;
            appearedResourcesIds = new HashSet<int>(other.appearedResourcesIds);
            // The known resource list is rebuilt from the copied ids through the factory, not
            // shared with other.
            appearedResources = appearedResourcesIds.Select(factory.CreateResourceWithId).ToList();
            SetPack(new ResourcePack(other.pack, factory));
            totalAmount = pack.TotalAmount;
        }

        /// <summary>
        /// Коэффициент, влияющий на получаемые за осмотр месторождения мягкой валюты и лицензий. 1 — максимальный, 0 — минимальный.
        /// </summary>
        public float RewardCoefficientRecalc
        {
            get { return rewardCoefficientRecalc; }
            set { rewardCoefficientRecalc = value; }
        }

        /// <summary>
        /// Текущий коэффициент, влияющий на получаемые за осмотр месторождения мягкой валюты и лицензий. 1 — максимальный, 0 — минимальный.
        /// </summary>
        public float RewardCoefficient { get; private set; }

        /// <summary>
        /// Объем хранилища. Это необходимо значение, когда объем добываемых ресурсов станет больше Capacity — начнется переполнение и обрезание излишков.
        /// </summary>
        public ResourceAmount Capacity
        {
            get { return capacity; }
            set
            {
                // Equal capacity returns early, so no update or free-space event fires.
                if (capacity == value)
                    return;
                // Fullness is captured before the change. For example, raising capacity from 100
                // to 150 with 100 stored goes from full to not full and fires onFreeSpace.
                // Lowering it to 80 makes UpdateTotalAmount scale the stored amounts down to fit.
                var isFull = IsFull;
                capacity = value;
                UpdateTotalAmount();
                onCapacityUpdate.OnNext(capacity);
                if (isFull && !IsFull)
                    onFreeSpace.OnNext(this);
            }
        }

        /// <summary>
        /// Список известных игроку ресурсов
        /// </summary>
        public IList<Resource> AppearedResources { get { return appearedResources.ToImmutable(); } }

        /// <summary>
        /// Текущее наполнение хранилища. 
        /// </summary>
        public ResourceAmount TotalAmount { get { return totalAmount; } }

        /// <summary>
        /// Процент заполенния игровки<br/>
        /// Равен TotalAmount / Capacity.
        /// </summary>
        public float FillPercentage { get { return (float)(totalAmount / capacity); } }

        /// <summary>
        /// Equal counts as full, so with capacity at zero an empty storage is full as well.
        /// </summary>
        public bool IsFull { get { return totalAmount >= capacity; } }

        /// <summary>
        /// Ссобственник хранилища. Имеет список лицензий игрока и настройки влияющие на поведение игровых объектов
        /// </summary>
        public Licensor Licensor { get; private set; }

        /// <summary>
        /// Реакция на опустошение хранилища<br/>
        /// Срабатывает сразу после опустошения хранилища.
        /// </summary>
        public IObservable<ResourceStorage> OnFreeSpace { get { return onFreeSpace; } }
        /// <summary>
        /// Реакция на заполнение хранилища
        /// </summary>
        public IObservable<ResourceStorage> OnFillUp { get { return onFillUp; } }
        /// <summary>
        /// Реакция на первом появлении ресурса в игре<br/>
        /// Т.е. срабатывает всего раз для каждого ресурса за всю игру
        /// </summary>
        public IObservable<Resource> OnNewResource { get { return onNewResource; } }

        /// <summary>
        /// Реакция на изменение ёмкости хранилища
        /// </summary>
        public IObservable<ResourceAmount> OnCapacityUpdate { get { return onCapacityUpdate; } }

        /// <summary>
        /// Реакция на продажу ресурсов мягкой валюте порталом
        /// </summary>
        public IObservable<Null> OnSellResurces { get { return onSellResurces; } }

        public IObservable<ResourcePack> OnAddResourcePack { get { return onAddResourcePack; } }

        public CurrencyAmount SoftCurrencyPerSecond { get; private set; }

        /// <summary>
        /// Количество уникальных ресурсов в игре
        /// </summary>
        public int AllResourcesCount { get { return factory.ItemsCount; } }

        /// <summary>
        /// Инициализация при первом запуске игры
        /// </summary>
        private void FirstInitialize()
        {
            // Capacity is not set here and stays zero until the Capacity setter is used. Until
            // then AddResourcePack rejects every pack because IsFull is true.
            SetPack(new ResourcePack(factory));
            Licensor = new Licensor(this, config.collections.licenses, config.data.InitialResourceLicenses, repository, null);
        }

        /// <summary>
        /// Инициализация из файла сохранения
        /// </summary>
        private void InitializeWithSave(JSONNode saveData)
        {
            // Capacity and the pack are loaded first. totalAmount is then taken from the pack
            // without being trimmed to the loaded capacity.
            capacity = ResourceAmount.Parse(saveData[capacityKey].Value);
            SetPack(new ResourcePack(factory, saveData[packKey]));
            totalAmount = pack.TotalAmount;
            // Ids the factory cannot turn into a resource are dropped from the known list. The id
            // set is then built only from the survivors.
            appearedResources.AddRange(saveData[appearedResourcesKey].Children.Select(id => factory.CreateResourceWithId(id.AsInt)).Where(res => res != null));
            foreach (var resource in appearedResources)
            {
                appearedResourcesIds.Add(resource.Id);
            }
            // The Licensor is created last with this storage, after the pack and the known
            // resources are in place.
            Licensor = new Licensor(this, config.collections.licenses, config.data.InitialResourceLicenses, repository, saveData[licensorKey]);
        }

        /// <summary>
        /// Получить список ресурсов, которые есть у игрока<br/>
        /// Это ресурсы, которые куплены в лицензии
        /// </summary>
        /// <returns></returns>
        public IList<Resource> GetRewardResources()
        {
            // Works from every resource ever seen, not the current pack, keeping those whose
            // license is bought.
            List<Resource> rewardResources = new List<Resource>();
            foreach (var resource in appearedResources)
            {
                if (!Licensor.IsBought(resource.Id))
                    continue;
                rewardResources.Add(resource);
            }
            return rewardResources;
        }

        /// <summary>
        /// Ищет сброшенный в хранилище ресурс по его Id
        /// </summary>
        public Resource GetResource(int resourceId)
        {
            return pack.GetResource(resourceId);
        }

        /// <summary>
        /// Ищет количество сброшенных в хранилище ресурса по его Id
        /// </summary>
        public ResourceAmount GetResourceAmount(int resourceId)
        {
            return pack.GetResourceAmount(resourceId);
        }

        /// <summary>
        /// Попытка начисления ресурсов в обмен на просмотр рекламы
        /// </summary>
        public bool TryGiveSoftRewardForPack(ResourcePack pack)
        {
            // The pack's contents are not used beyond the null check. The reward depends only on
            // the journey's currency rate, RewardCoefficient and the module's reward coefficient.
            if (pack == null || RewardCoefficient <= 0f || IsFull)
            {
                return false;
            }
            CurrencyAmount amount = gamingState.Journey.SoftCurrencyPerSecond;
            amount *= RewardCoefficient;
            amount *= module.CoefficientOfReward;
            // The result is raised to at least one. For example, a rate of 2 times 0.3 times 1
            // gives 0.6, which pays 1.
            amount = amount < CurrencyAmount.one ? CurrencyAmount.one : amount;
            repository.ShopingProvider.AddSoftCurrency(amount);

            return true;
        }

        /// <summary>
        /// Добавляет ресурсы в хранилище
        /// </summary>
        public void AddResourcePack(ResourcePack pack)
        {
            if (pack == null)
            {
                return;
            }

            // A full storage discards the whole pack and fires no events.
            if (IsFull)
            {
                return;
            }

            var packAmount = pack.TotalAmount;
            if (packAmount == ResourceAmount.zero)
            {
                return;
            }

            var newTotalAmount = totalAmount + packAmount;
            // For example, with capacity 100, 80 stored and a pack of 50, free space is 20 and the
            // coefficient is 0.4. The pack is rebuilt scaled to that free space.
            if (newTotalAmount > capacity)
            {
                var freeSpace = capacity - totalAmount;
                float coefByFreeSpace = (float)(freeSpace / packAmount);
                pack = new ResourcePack(pack, coefByFreeSpace, freeSpace, null);
                // The scaled pack fills the free space; the float coefficient may fall a hair short,
                // so the total is set to the capacity itself.
                newTotalAmount = capacity;
            }

            // The possibly trimmed pack is what gets stored and published through
            // onAddResourcePack.
            this.pack.AddResourcePack(pack);
            totalAmount = newTotalAmount;
            onAddResourcePack.OnNext(pack);
            // onFillUp fires on every add that leaves the storage full, not only the first, and
            // each such add tries to save.
            if (IsFull)
            {
                onFillUp.OnNext(this);
                if (repository != null)
                {
                    repository.SaveProvider.TryToSave();
                }
            }
        }

        /// <summary>
        /// Проверка, можно ли потратить указанный набор ресурсов.
        /// </summary>
        public bool CanSpendResourcePack(IDictionary<int, ResourceAmount> resourcePack)
        {
            foreach (var pair in resourcePack)
            {
                // A resource the storage does not hold compares against GetResourceAmount for that
                // id, so any positive request for it fails.
                if (pair.Value > pack.GetResourceAmount(pair.Key))
                    return false;
            }
            return true;
        }

        public bool AllLicensesAreAvailable(IDictionary<int, ResourceAmount> resourcePack)
        {
            foreach (var pair in resourcePack)
            {
                // Each key of the dictionary is used as a license id.
                License license = Licensor.GetLicenseById(pair.Key);
                if (!Licensor.IsBought(license))
                {
                    return false;
                }
            }
            return true;

        }

        /// <summary>
        /// Потратить указанный набор ресурсов. Возвращает true, если трата прошла успешно.
        /// </summary>
        /// <param name="pack">Указанный набор ресурсов.</param>
        /// <param name="withoutСhecking"> true - Траcтись безусловно, false - обязательная проверка наличия ресурсов </param>
        /// <returns></returns>
        public bool SpendResourcePack(IDictionary<int, ResourceAmount> pack, bool withoutСhecking = false)
        {
            // The dictionary is first turned into a ResourcePack through the factory.
            return SpendResourcePack(new ResourcePack(pack, factory), withoutСhecking);
        }

        /// <summary>
        /// Потратить указанный набор ресурсов. Возвращает true, если трата прошла успешно.
        /// </summary>
        /// <param name="pack">Указанный набор ресурсов.</param>
        /// <param name="withoutСhecking"> true - Траcтись безусловно, false - обязательная проверка наличия ресурсов </param>
        /// <returns></returns>
        public bool SpendResourcePack(ResourcePack pack, bool withoutСhecking)
        {
            // With withoutСhecking true the availability check is skipped, and the loop below caps
            // each spend at what is stored.
            if (!withoutСhecking && !CanSpendResourcePack(pack))
                return false;

            var wasFull = IsFull;
            bool spend = false;
            foreach (var resource in pack.NotEmptyResources)
            {
                var storedResource = GetResource(resource.Id);
                if (storedResource == null)
                    continue;
                var existResource = storedResource.Amount;
                // For example, 5 stored and 8 requested removes 5 and lowers totalAmount by 5.
                // Resources not in the storage are skipped.
                var resourceForSpend = -(resource.Amount > existResource ? existResource : resource.Amount);
                this.pack.AddResource(resource.Id, resourceForSpend);
                totalAmount += resourceForSpend;
                // spend becomes true once any listed resource has a positive amount, even if
                // nothing was actually stored.
                spend = spend || resource.Amount > ResourceAmount.zero;
            }
            // Fullness is not re-checked here: a storage that was full fires onFreeSpace as soon
            // as spend is true.
            if (wasFull && spend)
                onFreeSpace.OnNext(this);
            // Every call that passes the check returns true, including when nothing was removed.
            return true;
        }

        /// <summary>
        /// Считает цену ресурса (мягкой валюты) при продаже
        /// </summary>
        /// <param name="license">Лицензия</param>
        /// <param name="resourceId">ID ресурса</param>
        /// <param name="amount">Количество ресурсов</param>
        public CurrencyAmount GetSellResourcePrice(License license, int resourceId, ResourceAmount amount)
        {
            if (license == null || amount <= ResourceAmount.zero)
                return CurrencyAmount.zero;
            // Prices use the applied multipliers only. Values set during a recalculation take
            // effect after ApplyParameters.
            return license.CalculateSellPrice(amount, GetSellMultiplierFromDictionary(resourceId, sellMultipliers));
        }

        /// <summary>
        /// Считает цену ресурса (мягкой валюты) при продаже
        /// </summary>
        /// <param name="resource">Сброшенный ресурс</param>
        public CurrencyAmount GetSellResourcePrice(Resource resource)
        {
            if (resource == null)
                return CurrencyAmount.zero;
            var license = Licensor.GetLicenseById(resource.LicenseId);
            return GetSellResourcePrice(license, resource.Id, resource.Amount);
        }

        /// <summary>
        /// Рассчитывает количество ресурса для покупки за указанное количество хард валюты.
        /// </summary>
        public ResourceAmount GetPurchaseAmountOfResourcesForHardCurrency(int resourceId, CurrencyAmount hardCurrency)
        {
            CurrencyAmount amounOfHardCurrencyPerResource = GetAmounOfHardCurrencyPerResource(resourceId);
            // The rate is resources per unit of hard currency, rounded up. With a rate of 6, 5
            // hard currency buys 30 resources. An unknown resource or an unbought license gives a
            // rate of zero and so buys zero.
            return new ResourceAmount(Mathf.Ceil((float)(hardCurrency.value * amounOfHardCurrencyPerResource.value)));
        }
        public CurrencyAmount GetPricePurchaseResurces(int resourceId, ResourceAmount amount)
        {
            CurrencyAmount amounOfHardCurrencyPerResource = GetAmounOfHardCurrencyPerResource(resourceId);
            // The inverse of the purchase formula, rounded up: at a rate of 6, 31 resources cost
            // ceil(31/6) = 6.
            return new CurrencyAmount(Mathf.Ceil((float)(amount.value / amounOfHardCurrencyPerResource.value)));
        }
        public CurrencyAmount GetPricePurchaseResurces(IDictionary<int, ResourceAmount> resourcePack, bool withStorage = true)
        {
            CurrencyAmount totalPrice = CurrencyAmount.zero;
            foreach (var resource in resourcePack)
            {
                ResourceAmount amount = resource.Value;
                // With withStorage, amounts already stored are subtracted, so only the shortfall
                // is priced. For example, needing 30 with 10 stored prices 20, and a fully covered
                // resource adds nothing.
                if (withStorage && pack != null && pack.GetResource(resource.Key) != null)
                    amount -= pack.GetResource(resource.Key).Amount;
                if (amount > 0)
                    totalPrice += GetPricePurchaseResurces(resource.Key, amount);
            }
            // Each price is already rounded up, and the sum is rounded up once more before
            // returning.
            return Mathf.Ceil((float)totalPrice.value);
        }

        /// <summary>
        /// Возвращает true, если есть возможность продать ресурс
        /// </summary>
        public bool CanSellResource(int id)
        {
            Resource resource = pack.GetResource(id);
            return CanSellResource(resource);
        }

        /// <summary>
        /// Продажа сброшенного ресурса порталом в мягкой валюте. По завершению - onSuccess; в случае ошибки - onFail.
        /// </summary>
        public void SellResource(int id, bool part, Block onSuccess = null, FailBlock onFail = null)
        {
            Resource resource = pack.GetResource(id);
            if (resource == null)
            {
                DelegateUtils.SafeInvoke(onFail);
                return;
            }
            var license = Licensor.GetLicenseById(resource.LicenseId);
            if (!Licensor.IsBought(license))
            {
                DelegateUtils.SafeInvoke(onFail);
                return;
            }

            var subscription = repository.ShopingProvider.SubscriptionModule;
            // A partial sale uses the subscription's sellResourcesPart fraction; otherwise the
            // whole stored amount is sold.
            float sellPart = part ? subscription.Data.sellResourcesPart : 1f;
            // The resource is taken out first, because the price is computed from the amount
            // actually removed.
            ResourceAmount resourceAmount = TakeoutResource(id, sellPart);
            CurrencyAmount price = GetSellResourcePrice(license, resource.Id, resourceAmount);
            repository.ShopingProvider.AddSoftCurrency(price);
            onSellResurces.OnNext(null);
            DelegateUtils.SafeInvoke(onSuccess);
        }

        /// <summary>
        /// Покупка для резервации ресурсов за хард валюту. По завершению - onSuccess; в случае ошибки - onFail
        /// </summary>
        public void PurchaseResources(int resourceId, CurrencyAmount hardCurrencyAmount, Block onSuccess = null, FailBlock onFail = null)
        {
            Resource resource = pack.GetResource(resourceId);
            if (resource == null)
            {
                DelegateUtils.SafeInvoke(onFail);
                return;
            }
            License license = Licensor.GetLicenseById(resource.LicenseId);
            if (!Licensor.IsBought(license))
            {
                DelegateUtils.SafeInvoke(onFail);
                return;
            }

            ResourceAmount resourceAmount = GetPurchaseAmountOfResourcesForHardCurrency(resourceId, hardCurrencyAmount);
            // The pack is built before the spend, but it is only added in the success callback.
            // AddResourcePack may then trim it to the free space, or drop it if the storage is
            // full.
            ResourcePack resourcePack = new ResourcePack(resourceId, resourceAmount, factory);
            repository.ShopingProvider.SpendHardCurrency(hardCurrencyAmount, () =>
            {
                AddResourcePack(resourcePack);
                DelegateUtils.SafeInvoke(onSuccess);
            }, onFail);
        }

        /// <summary>
        /// Забрать (опустошить) ресурсы для запуска в обработку (Добавление в летящую игровую сущность)
        /// </summary>
        public ResourceAmount TakeoutResource(int resourceId, float part = 1f)
        {
            // For example, 40 stored with part 0.5 removes 20 and returns 20. A resource that is
            // not stored yields whatever GetResourceAmount reports.
            ResourceAmount amount = pack.GetResourceAmount(resourceId) * part;
            ResourceAmount AmountForTakeout = -amount;
            bool wasFull = IsFull;
            pack.AddResource(resourceId, AmountForTakeout);
            totalAmount += AmountForTakeout;
            // onFreeSpace fires only when this takeout moves the storage from full to not full.
            if (wasFull && !IsFull)
                onFreeSpace.OnNext(this);
            return amount;
        }

        /// <summary>
        /// Подготовка к пересчету параметров
        /// </summary>
        public void PrepareForRecalculate()
        {
            // A second call during a recalculation returns early and keeps the values already
            // collected.
            if (isRecalculate)
            {
                return;
            }
            isRecalculate = true;
            RewardCoefficientRecalc = 0;
            recalculateSellMultipliers.Clear();
        }

        /// <summary>
        /// Завершение пересчета параметров
        /// </summary>
        public void ApplyParameters()
        {
            if (!isRecalculate)
            {
                return;
            }
            isRecalculate = false;
            RewardCoefficient = RewardCoefficientRecalc;
            // The dictionaries are swapped rather than reallocated. The back buffer, which now
            // holds the old applied values, is cleared for the next recalculation.
            var t = sellMultipliers;
            sellMultipliers = recalculateSellMultipliers;
            recalculateSellMultipliers = t;
            recalculateSellMultipliers.Clear();
        }

        public float GetRecalcSellMultiplierForResource(int resourceId)
        {
            if (!isRecalculate)
            {
                // Outside a recalculation this returns 0, not the default multiplier of 1.
                return 0f;
            }
            return GetSellMultiplierFromDictionary(resourceId, recalculateSellMultipliers);
        }

        public void SetRecalcSellMultiplierForResource(int resourceId, float multiplier)
        {
            if (!isRecalculate)
            {
                return;
            }
            // Ignored outside a recalculation, so a value set without PrepareForRecalculate is
            // lost.
            recalculateSellMultipliers[resourceId] = multiplier;
        }

        /// <summary>
        /// Получение множителя цены для ресурса
        /// </summary>
        /// <param name="resourceId">Id ресурса</param>
        private float GetSellMultiplierFromDictionary(int resourceId, Dictionary<int, float> dictionary)
        {
            // Shared by the applied and recalculation lookups; a missing entry means multiplier 1.
            if (dictionary.ContainsKey(resourceId))
            {
                return dictionary[resourceId];
            }
            return 1f;
        }

        /// <summary>
        /// Проверяет возможность продажи ресурса
        /// </summary>
        private bool CanSellResource(Resource resource)
        {
            // A null resource cannot be sold; otherwise the answer depends only on whether its
            // license is bought.
            return resource != null ? Licensor.IsBought(resource.LicenseId) : false;
        }

        /// <summary>
        /// Проверяет возможность потратить указанный набор ресурсов
        /// </summary>
        private bool CanSpendResourcePack(ResourcePack pack)
        {
            // A stored amount below any non-empty request fails the whole pack.
            foreach (var resource in pack.NotEmptyResources)
            {
                if (this.pack.GetResourceAmount(resource.Id) < resource.Amount)
                {
                    return false;
                }
            }
            return true;
        }

        private void UpdateTotalAmount()
        {
            // Recomputes from the pack. When the stored total exceeds capacity, it trims and then
            // recomputes again after the trim.
            totalAmount = pack.TotalAmount;
            if (totalAmount > capacity)
            {
                DumpOverload();
                totalAmount = pack.TotalAmount;
            }
        }

        /// <summary>
        /// Отбрасываем переполнение.
        /// </summary>
        private void DumpOverload()
        {
            // A total below capacity needs no trimming.
            if (totalAmount < capacity)
            {
                return;
            }
            // First pass: every non-empty resource is scaled by capacity/total and rounded up.
            // With capacity 10 and amounts 7 and 8 (total 15), they become ceil(4.67) = 5 and
            // ceil(5.33) = 6, so the sum of 11 overshoots by 1.
            ResourceAmount freeSpaceMultiplier = capacity / totalAmount;
            var resources = pack.NotEmptyResources;
            ResourceAmount[] resourceAmounts = new ResourceAmount[resources.Count];
            ResourceAmount newTotalAmount = ResourceAmount.zero;
            {
                int i = 0;
                foreach (var pair in resources)
                {
                    ResourceAmount amount = (pair.Amount * freeSpaceMultiplier).Ceil();
                    resourceAmounts[i] = amount;
                    newTotalAmount += amount;
                    ++i;
                }
            }
            // Second pass: from each resource it subtracts the smaller of that resource's original
            // amount and the fixed overshoot. In the example both lose 1, giving 4 and 5.
            ResourceAmount overloadResourceAmount = newTotalAmount - capacity;
            {
                int i = 0;
                foreach (var resource in resources)
                {
                    ResourceAmount value = ResourceAmount.Min(resource.Amount, overloadResourceAmount);
                    resourceAmounts[i] -= value;
                    newTotalAmount -= value;
                    ++i;
                }
            }
            {
                int i = 0;
                foreach (var resource in resources)
                {
                    // totalAmount is not recomputed here; UpdateTotalAmount recomputes it after
                    // the trim.
                    pack.SetResourceAmount(resource.Id, resourceAmounts[i]);
                    ++i;
                }
            }
        }

        private void SetPack(ResourcePack value)
        {
            // The old pack's subscription is disposed, so only the current pack reports new
            // resources.
            if (packSubscription != null)
            {
                packSubscription.Dispose();
                packSubscription = null;
            }

            pack = value;
            packSubscription = this.pack.OnNewResource.Subscribe(OnNewResourceAppeared);
        }

        private void OnNewResourceAppeared(Resource resource)
        {
            // A resource seen before is ignored, so onNewResource fires once per resource id.
            if (appearedResourcesIds.Contains(resource.Id))
            {
                return;
            }
            appearedResourcesIds.Add(resource.Id);
            // The known list stores a new Resource built from the event's resource, not the stored
            // instance itself.
            appearedResources.Add(new Resource(resource, null));
            onNewResource.OnNext(resource);
        }

        private bool CanAddAmount(ResourceAmount amount)
        {
            // Fitting exactly up to capacity counts as allowed.
            return totalAmount + amount <= capacity;
        }

        private CurrencyAmount GetAmounOfHardCurrencyPerResource(int resourceId)
        {
            Resource resource = pack.GetResource(resourceId);
            if (resource == null)
            {
                return CurrencyAmount.zero;
            }

            License license = Licensor.GetLicenseById(resource.LicenseId);
            if (!Licensor.IsBought(license))
            {
                return CurrencyAmount.zero;
            }
            // Multiplies the production speeds of every meta-level provider producing this
            // resource; with no such provider the factor stays 1.
            var providers = gamingState.Journey.LevelProcessor.MetaLevel.ResourceProviders.GetEnumerator();
            double coefByProvider = 1;
            while (providers.MoveNext())
            {
                if (providers.Current.ResourceId == resourceId)
                    coefByProvider *= providers.Current.ProductionSpeed.value.Value;
            }
            // The rate is extraction speed × purchase coefficient × provider factor × license
            // multiplier. For example, 2 × 0.5 × 6 × 1 gives 6 resources per unit of hard
            // currency.
            CurrencyAmount amounOfHardCurrencyPerResource = new CurrencyAmount(module.Bathyscaphe.ExtractionSpeedParam.OriginValue * module.CoefficientOfPurchase * coefByProvider * license.PurchaseMultiplier);
            return amounOfHardCurrencyPerResource;
        }

        #region IEncodable

        JSONNode IEncodable.ToJSON()
        {
            var result = new JSONObject();
            result[packKey] = ((IEncodable)pack).ToJSON();
            result[capacityKey] = capacity.ToString();
            // Only the ids of the known resources are saved; loading rebuilds them through the
            // factory.
            result[appearedResourcesKey] = appearedResources.Select(r => r.Id.ToString()).ToJSONArray();
            result[licensorKey] = ((IEncodable)Licensor).ToJSON();
            return result;
        }

        #endregion
    }
}
