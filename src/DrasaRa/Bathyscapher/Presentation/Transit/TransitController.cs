/*
 * Counts down the transit time from the game configuration and, when it runs out, loads the next
 * scene. Meanwhile it shows the remaining time and opens group links from two buttons. Update
 * subtracts frame time every frame, while the text is refreshed only on each tick of the shared
 * GlobalDiscreteTimer and once in Start. Inject must run before Start, because Start, Update and
 * EndTransit use the timer, loader and module it stores.
 */
using System;
using TorroLor;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DrasaRa.Bathyscapher.Model;
using DrasaRa.Bathyscapher.Model.Core.Configuration;
using Zenject;

using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.SceneLoading;

using DrasaRa.Common;
using TorroLor.Utils;

namespace DrasaRa.Bathyscapher.Presentation.Transit
{
    public class TransitController : MonoBehaviour
    {
        private GlobalDiscreteTimer globalTimer;

        [SerializeField] private Text timerText;

        [SerializeField] private Button vkButton;
        [SerializeField] private Button fbButton;

        private string vkUrl;
        private string vkAppUrl;

        private string fbUrl;
        private string fbAppUrl;

        private float time;
        private SceneLoader loader;
        private BathyscapheModule module;
        private IGamingManager gamingManager;

        [Inject]
        void Inject(SceneLoader loader, GameConfiguration gameConfiguration, IGamingManager gaming, GlobalDiscreteTimer globalTimer)
        {
            this.loader = loader;
            this.globalTimer = globalTimer;
            // The transit time is in seconds, counted down by deltaTime and formatted by
            // TimeUtils.SecondsToHHMMSS.
            this.time = gameConfiguration.data.timeTransit;

            vkUrl = gameConfiguration.data.vkGroupLink;
            vkAppUrl = gameConfiguration.data.vkGroupAppLink;

            fbUrl = gameConfiguration.data.fbGroupLink;
            fbAppUrl = gameConfiguration.data.fbGroupAppLink;

            // The module is read once here, and EndTransit later checks its oxygen storage to
            // choose the next scene.
            module = gaming.State.BathyscapheModule;
        }

        private void Start()
        {
            // AddTo(this) ties each subscription to this component's GameObject, so all three are
            // disposed when it is destroyed.
            globalTimer.OnSecondPassed.Subscribe(UpdateTimer).AddTo(this);
            vkButton.OnClickAsObservable().Subscribe(OnVkClick).AddTo(this);
            fbButton.OnClickAsObservable().Subscribe(OnFbClick).AddTo(this);

            // Shows the starting value at once instead of waiting for the first tick of the global
            // timer.
            UpdateTimer();
        }

        private void Update()
        {
            time -= UnityEngine.Time.deltaTime;
            if (time < 0) {
                EndTransit();

                // Disabling the component stops Update, so EndTransit and its scene load run only
                // once even though time stays below zero.
                enabled = false;
            }
        }

        /// <summary>
        /// The optional Null parameter lets this method serve both as the OnSecondPassed callback
        /// and as a direct call.
        /// </summary>
        void UpdateTimer(Null _ = null)
        {
            timerText.text = TimeUtils.SecondsToHHMMSS(time);
        }

        void EndTransit()
        {
            SceneParams scene;
            LoaderParams loaderParams;

            // Empty oxygen storage leads to the afloat scene with the standard loader. Any oxygen
            // left sends the player to the game scene with the downward transition.
            if (module.OxygenStorage.IsEmpty) {
                scene = new AfloatSceneParams();
                loaderParams = StandartLoaderParams.standart;
            } else {
                scene = new GameSceneParams();
                loaderParams = UpDownLoaderParams.down;
            }

            loader.LoadScene(scene, loaderParams);
        }

        private void OnVkClick(UniRx.Unit unit)
        {
            // Passes both the app link and the plain group link to NativeUtils.OpenUrl, in that
            // order.
            NativeUtils.OpenUrl(vkAppUrl, vkUrl);
        }
        private void OnFbClick(UniRx.Unit unit)
        {
            NativeUtils.OpenUrl(fbAppUrl, fbUrl);
        }
    }
}
