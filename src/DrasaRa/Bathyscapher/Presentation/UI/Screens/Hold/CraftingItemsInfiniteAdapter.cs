using System;
using System.Collections.Generic;
using TorroLor;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Gaming.Details;
using DrasaRa.Common;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Additional;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Hold
{
    /// <summary>
    /// Feeds the hold's horizontal list with what can still be crafted: the vessels not crafted yet,
    /// then the parts of the installed vessel not crafted yet. A tap selects an entry, a second tap
    /// on it clears the selection; the hold marks the resources of the selection.
    /// </summary>
    public class CraftingItemsInfiniteAdapter : InfiniteAdapter
    {
        private DiContainer container;
        private BathyscapheModule module;
        private Color bathyscapheColor;

        private readonly Subject<Null> onSelectionUpdate = new Subject<Null>();
        private readonly Dictionary<GameObject, IDisposable> clickSubscriptions = new Dictionary<GameObject, IDisposable>();

        public CraftingItemsInfiniteAdapter(DiContainer container, BathyscapheModule module, Color bathyscapheColor)
        {
            this.container = container;
            this.module = module;
            this.bathyscapheColor = bathyscapheColor;
        }

        public Bathyscaphe SelectedBathyscaphe { get; private set; }
        public Detail SelectedDetail { get; private set; }
        public IList<Bathyscaphe> Bathyscaphes => module.NotCraftedBathyscaphes;
        public IList<Detail> Details => module.Bathyscaphe.NotCraftedDetails;
        public IObservable<Null> OnSelectionUpdate => onSelectionUpdate;

        public override bool IsValidIndex(int index) => index >= 0 && index < Bathyscaphes.Count + Details.Count;

        public override GameObject InstantiatePrefab(GameObject prefab)
        {
            return container.InstantiatePrefab(prefab);
        }

        /// <summary>
        /// A vessel entry takes the vessel colour, a part entry the colour of its type; the text
        /// shows the level.
        /// </summary>
        public override void BindItem(GameObject itemObject, int index, int type)
        {
            var bathyscaphes = Bathyscaphes;
            var bathyscaphe = index < bathyscaphes.Count ? bathyscaphes[index] : null;
            var detail = bathyscaphe == null ? Details[index - bathyscaphes.Count] : null;

            itemObject.GetComponent<Image>().color = bathyscaphe != null ? bathyscapheColor : ColorUtils.FromHex(detail.Type.GetColorByDetailType());
            var levelText = itemObject.GetComponentInChildren<Text>();
            if (levelText != null)
                levelText.text = (bathyscaphe != null ? bathyscaphe.Level : detail.Level).ToString();

            clickSubscriptions[itemObject] = itemObject.GetComponent<Button>().OnClickAsObservable()
                .Subscribe(_ => Select(bathyscaphe, detail));
        }

        public override void UnbindItem(GameObject itemObject, int index, int type)
        {
            IDisposable subscription;
            if (clickSubscriptions.TryGetValue(itemObject, out subscription))
            {
                subscription.Dispose();
                clickSubscriptions.Remove(itemObject);
            }
        }

        private void Select(Bathyscaphe bathyscaphe, Detail detail)
        {
            var same = SelectedBathyscaphe == bathyscaphe && SelectedDetail == detail;
            SelectedBathyscaphe = same ? null : bathyscaphe;
            SelectedDetail = same ? null : detail;
            onSelectionUpdate.OnNext(null);
        }
    }
}
