/*
 * Represents one clan marker on the race track. Its clan id, range arrow and player mark are set
 * first, and the clan's icon is applied later only if the loaded clan carries that same id.
 */
using UnityEngine;
using UnityEngine.UI;
using TorroLor.Clans;
using TorroLor.Clans.Model;
using TorroLor.Clans.View.Icons;
using TorroLor.Utils;

namespace DrasaRa.Bathyscapher.Presentation.Clans.BattleRace
{
    internal class BattleRaceIcon : MonoBehaviour
    {
        [SerializeField]
        private PredefinedIconView icon;
        [SerializeField]
        private Image arrow;
        [SerializeField]
        private Color playerArrowColor = ColorUtils.FromHex(0x59CC76FF);
        [SerializeField]
        private Color nonPlayerArrowColor = Color.white;
        [SerializeField]
        private GameObject playerMark;

        private PredefinedIconsContainer iconsContainer;

        /// <summary>
        /// Set in OnDestroy so that icon loads finishing after destruction are refused.
        /// </summary>
        private bool disposed;
        private string clanId;

        internal void Inject(PredefinedIconsContainer iconsContainer)
        {
            this.iconsContainer = iconsContainer;
        }

        private void OnDestroy()
        {
            disposed = true;
        }

        internal void SetupBasicData(string clanId, bool isOutOfRange, bool isPlayerClan)
        {
            this.clanId = clanId;
            // Out-of-range clans are pinned to an end of the track, so their arrow is hidden.
            arrow.gameObject.SetActive(!isOutOfRange);
            arrow.color = isPlayerClan ? playerArrowColor : nonPlayerArrowColor;
            playerMark.SetActive(isPlayerClan);
        }

        internal bool SetupClan(Clan clan)
        {
            // Returning false lets the caller try the next marker. A null clan matches only a
            // marker whose id is still null.
            if (disposed || !string.Equals(clan?.Id, clanId))
            {
                return false;
            }
            icon.SetIcon(clan?.Icon, iconsContainer);
            return true;
        }
    }
}
