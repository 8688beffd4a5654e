/*
 * Switches between the local, world and recommendations clan lists through three toggles. Only a
 * toggle turning on acts, so the one switching off in the same change is ignored. The country view
 * is shown only for the local top.
 */
using TorroLor.Clans.View.ClanTop;
using TorroLor.GameCore.Graphic;
using TorroLor.Resolutor;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Fragments.ClanTop
{
    /// <summary>
    /// The clan tops, one toggle a TopType, opening on the world top. The local top shows the
    /// player's country: its code, and the flag of that name in the core atlas.
    /// </summary>
    internal class ClanTopFragment : Fragment
    {
        [SerializeField] private TopListController list = null;
        [SerializeField] private Toggle localToggle = null;
        [SerializeField] private Toggle worldToggle = null;
        [SerializeField] private Toggle recomendationsToggle = null;
        [SerializeField] private CountryTopView countryView = null;

        internal override FragmentKind Kind => FragmentKind.ClanTop;

        protected override void Start()
        {
            base.Start();
            // Set before any listener is attached, so this change calls nothing; the explicit
            // Switch below loads the world top.
            worldToggle.isOn = true;
            localToggle.onValueChanged.AddListener((isOn) => Switch(isOn, TopType.Local));
            worldToggle.onValueChanged.AddListener((isOn) => Switch(isOn, TopType.World));
            recomendationsToggle.onValueChanged.AddListener((isOn) => Switch(isOn, TopType.Recomendations));
            Switch(true, TopType.World);
        }

        private void Switch(bool isOn, TopType type)
        {
            // Off events are dropped, so each switch loads a list once.
            if (!isOn)
            {
                return;
            }
            countryView.gameObject.SetActive(type == TopType.Local);
            if (type == TopType.Local)
            {
                string country = FragmentsController.Core.State.Game.Country;
                Atlas atlas = UICache.Instance.TakeAtlas("core");
                // The atlas is indexed by the country code; without the atlas the flag is null but
                // the code is still shown.
                countryView.SetView(atlas != null ? atlas[country] : null, country);
            }
            list.Show(type);
        }
    }
}
