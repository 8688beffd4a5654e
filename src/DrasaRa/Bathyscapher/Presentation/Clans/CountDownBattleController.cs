/*
 * Shows the time left until the next clan battle, or a waiting message once that time has passed
 * or when there is no event. textState records which message is shown, so the localized text and
 * the countdown object change only when the message switches. In countdown mode, the timer text is
 * rewritten on every call.
 */
using TorroLor.Clans.Events.ClanBattle;
using TorroLor.Utils;
using DrasaRa.Bathyscapher.Presentation.UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Clans
{
    public class CountDownBattleController : MonoBehaviour
    {
        private const int textStateNotInstalled = 0;
        private const int textStateWaitBattle = 1;
        private const int textStateCountDown = 2;

        [SerializeField]
        private Text descriptionText;
        [SerializeField]
        private Text timerText;
        [SerializeField]
        private GameObject countDownObject;

        private int textState;

        internal void UpdateTime(BattleEvent be, long actualTime)
        {
            // When the times are equal, the countdown branch still runs and shows zero seconds
            // left.
            if (be == null || be.NextBattleTime < actualTime)
            {
                if (textState == textStateWaitBattle)
                {
                    return;
                }

                textState = textStateWaitBattle;
                descriptionText.text = LocalizationUtils.Instance.GetString("CLANS_EVENT_WAIT_BATTLE", false);
                timerText.text = string.Empty;
                countDownObject.SetActive(false);
            }
            else
            {
                if (textState != textStateCountDown)
                {
                    textState = textStateCountDown;
                    descriptionText.text = LocalizationUtils.Instance.GetString("CLANS_EVENT_CLAN_BATTLE_SOON", false);
                    countDownObject.SetActive(true);
                }
                // For example, a next battle at 1000 with the current time at 940 gives 60 seconds
                // to format.
                timerText.text = DateUtils.SecondsToHHMMSS(be.NextBattleTime - actualTime);
            }
        }
    }
}
