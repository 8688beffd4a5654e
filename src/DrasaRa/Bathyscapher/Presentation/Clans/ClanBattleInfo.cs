/*
 * Fills one clan row with an icon, title, score, player highlight and an optional open button that
 * reports the row's clan to onClanSelected subscribers. SetData shows real values. SetCapData
 * shows a placeholder, used while data loads or when the clan or its data is null.
 */
using TorroLor;
using TorroLor.Clans;
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Clans.Model;
using TorroLor.Clans.View.Icons;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Clans
{
    public class ClanBattleInfo : MonoBehaviour
    {
        [SerializeField]
        private PredefinedIconView icon;
        [SerializeField]
        private Text title;
        [SerializeField]
        private Text score;

        [SerializeField]
        private GameObject playerClanMark;
        [SerializeField]
        private Image playerClanBackground;
        [SerializeField]
        private Color playerClanBackgroundColor = Color.white;
        [SerializeField]
        private Color notPlayerClanBackgroundColor = Color.white;

        [SerializeField]
        private Button openButton;

        /// <summary>
        /// Cleared in OnDestroy so that a destroyed row no longer holds its subscribers.
        /// </summary>
        public event Block<Clan> onClanSelected;

        private PredefinedIconsContainer container;

        private Clan clan;

        internal void Inject(PredefinedIconsContainer container)
        {
            this.container = container;
        }

        private void Awake()
        {
            if (openButton == null)
            {
                return;
            }
            // The handler reads the clan field when clicked, so it reports whatever SetData stored
            // last, which can be null.
            openButton.onClick.AddListener(() =>
            {
                DelegateUtils.SafeInvoke(onClanSelected, clan);
            });
        }

        private void OnDestroy()
        {
            onClanSelected = null;
        }

        public void SetCapData()
        {
            // icon and playerClanMark are used without null checks and must be assigned; title,
            // score and the background are optional.
            icon.ClearIcon();
            if (title != null)
            {
                title.text = "———";
            }
            if (score != null)
            {
                score.text = "0.00";
            }
            playerClanMark.SetActive(false);
            if (playerClanBackground != null)
            {
                playerClanBackground.color = notPlayerClanBackgroundColor;
            }
        }

        internal void SetData(Clan clan, ClanData data, bool isPlayerClan)
        {
            // The clan is stored before the null check, so a row that shows the placeholder still
            // keeps the passed clan for the button.
            this.clan = clan;
            if (clan == null || data == null)
            {
                SetCapData();
                return;
            }
            icon.SetIcon(clan.Icon, container);
            if (title != null)
            {
                title.text = clan.Title;
            }
            if (score != null)
            {
                // Scores under 1000 show two decimals, so 12.5 appears as 12.50; larger scores go
                // through AmountUtils with the given format.
                if (data.Score < 1000)
                {
                    score.text = data.Score.ToString("0.00");
                }
                else
                {
                    score.text = AmountUtils.ToPrettyString(data.Score, false, "{0:0.##}{1}", false);
                }
            }
            playerClanMark.SetActive(isPlayerClan);
            if (playerClanBackground != null)
            {
                playerClanBackground.color = isPlayerClan ? playerClanBackgroundColor : notPlayerClanBackgroundColor;
            }
        }
    }
}
