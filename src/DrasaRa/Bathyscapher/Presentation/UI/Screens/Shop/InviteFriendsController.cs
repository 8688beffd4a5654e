/*
 * Shows the referral invite reward in the shop and opens the clan invites fragment on click. Awake
 * takes the reward from ReferalsFeature through BBGC.Features, formats it, and binds the button to
 * this object's lifetime.
 */
using TorroLor.GameCore.Features.Referals;
using UnityEngine;
using TorroLor.GameCore;
using TorroLor.Clans.Controller.Fragments;
using DrasaRa.Bathyscapher.ViewModel.Amounts;
using UniRx;
using UnityEngine.UI;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Shop
{
    public class InviteFriendsController : MonoBehaviour
    {
        [SerializeField] private Text reward;
        [SerializeField] private Button button;
        /// <summary>
        /// {0} receives the pretty-printed reward, so an amount printed as 50 appears as +50.
        /// </summary>
        [SerializeField] private string rewardFormat = "+{0}";

        private AppController appController;

        [Inject]
        private void Inject(AppController appController)
        {
            this.appController = appController;
        }

        private void Awake()
        {
            ReferalsFeature referalsFeature = BBGC.Features.GetFeature<ReferalsFeature>();
            reward.text = string.Format(rewardFormat, AmountUtils.ToPrettyString(referalsFeature.Referals.InviteReward));

            button.OnClickAsObservable().Subscribe(_ => appController.OpenClanFragmend(FragmentKind.Invites)).AddTo(this);
        }
    }
}
