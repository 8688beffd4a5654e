using DrasaRa.Bathyscapher.Model.Core.Configuration;
using DrasaRa.Bathyscapher.Model.Gaming.Traveling;
using SimpleJSON;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Model.Gaming.Paywall
{
    /// <summary>
    /// Контейнер конфігурацій пейволів.
    /// </summary>
    public class PaywallsDataContainer : EntitiesContainer<PaywallProcessor.Base>
    {
        #region Публічні типи

        /// <summary>
        /// Контейнер конфігурацій.
        /// </summary>
        public PaywallsDataContainer(JSONNode node) : base(node)
        {
        }
        #endregion

        #region Віртуальні методи

        /// <summary>
        /// Створити конфігурацію пейволу з ноди.
        /// </summary>
        /// <param name="node">Нода конфігурації.</param>
        /// <returns>Конфігурація пейволу.</returns>
        protected override PaywallProcessor.Base CreateEntity(JSONNode node)
        {
            // Each config node becomes one paywall level, and the manager orders the levels by Id.
            return new PaywallProcessor.Base(node);
        }
        #endregion
    }
}
