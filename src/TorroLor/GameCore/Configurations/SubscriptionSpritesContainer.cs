using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorroLor.GameCore.Configurations
{
    /// <summary>
    /// Badge sprites of the subscriptions, looked up by subscription id.
    /// </summary>
    [Serializable]
    public class SubscriptionSpritesContainer
    {
        [Serializable]
        public class SubscriptionSprites
        {
            [SerializeField]
            private string subscriptionId;
            [SerializeField]
            private Sprite simpleSprite;

            internal string SubscriptionId => subscriptionId;
            public Sprite SimpleSprite => simpleSprite;
        }

        [SerializeField]
        private List<SubscriptionSprites> items;

        /// <summary>
        /// Null for an empty or unknown id, so a player without a subscription shows no badge.
        /// </summary>
        public SubscriptionSprites this[string subscriptionId]
        {
            get
            {
                if (string.IsNullOrEmpty(subscriptionId) || items == null)
                {
                    return null;
                }
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] != null && items[i].SubscriptionId == subscriptionId)
                    {
                        return items[i];
                    }
                }
                return null;
            }
        }
    }
}
