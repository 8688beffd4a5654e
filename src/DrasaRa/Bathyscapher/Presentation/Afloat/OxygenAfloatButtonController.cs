/*
 * Drives the afloat screen's oxygen button: a press plays a short pumping sequence that fills the
 * oxygen storage and then loads the game scene. Zenject injects the scene loader, sound manager,
 * timer and game, and the last two are passed to the base controller's Init. On click the button
 * is disabled, the pumping screen fades in while the front UI fades out, three timed pump pulses
 * run, and the scene load fires after callTime.
 */
using System;
using Zenject;
using TorroLor;
using UniRx;
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.SceneLoading;
using DrasaRa.Bathyscapher.Presentation.UI.Screens.OxygenPumping;
using DrasaRa.Bathyscapher.Audio;
using DrasaRa.Bathyscapher.Presentation.Game.UI;

namespace DrasaRa.Bathyscapher.Presentation.Afloat
{
    public class OxygenAfloatButtonController : OxygenButtonController
    {
        [SerializeField]
        private CanvasGroup pumpingScreen;

        [SerializeField]
        private CanvasGroup frontRoot;

        [SerializeField]
        private HosesController hosesController;
        /// <summary>
        /// Delay before the scene load; the default of 1.4 s comes after the last pump pulse, which
        /// starts at 0.8 s.
        /// </summary>
        [SerializeField]
        private float callTime = 1.4f;

        private SceneLoader sceneLoader;

        private Subject<Null> onClickButton = new Subject<Null>();
        private SoundManager soundManager;
        public IObservable<Null> OnClickButton => this.onClickButton;


        public OxygenAfloatButtonController()
        {
        }


        [Inject]
        private void Inject(SceneLoader sceneLoader, GlobalDiscreteTimer timer, IGamingManager game, SoundManager soundManager)
        {
            this.soundManager = soundManager;
            this.sceneLoader = sceneLoader;
            this.Init(timer, game);
        }

        protected override void Start()
        {
            base.Start();
            // The pumping screen starts hidden and fully transparent, so the click handler can
            // fade it in from zero.
            this.pumpingScreen.alpha = 0;
            this.pumpingScreen.gameObject.SetActive(false);
        }

        protected override float GetReserverAmount()
        {
            return this.Storage.ReserveAmount;
        }

        /// <summary>
        /// The button is disabled first so that further clicks during the sequence do not schedule
        /// another scene load and more pumping.
        /// </summary>
        protected override void OnClick(UniRx.Unit unit)
        {   
            this.Button.enabled = false;
            soundManager.Play(TypesOfSound.PumpingScreenPumpAir, -1);
            LeanTween.delayedCall(this.gameObject, callTime, this.LoadGameScene);
            this.pumpingScreen.gameObject.SetActive(true);
            LeanTween.alphaCanvas(this.pumpingScreen, 1f, 0.2f);
            LeanTween.alphaCanvas(frontRoot, 0f, 0.2f);
            // Pulses start at 0.2, 0.5 and 0.8 s, and each adds a third of emptyAirCharge; for
            // example, 90 gives 30 per pulse and 90 in total.
            for (int i = 0; i < 3; i++)
            {
                LeanTween.delayedCall(this.gameObject, .2f + i * 0.3f, _ =>
                {
                    this.hosesController.AnimatePumping(0.3f);
                    this.Storage.ManualPumping(this.Storage.baseData.emptyAirCharge / 3f);
                });
            }
            this.onClickButton.OnNext(null);
        }

        private void LoadGameScene()
        {
            this.sceneLoader.LoadScene(new GameSceneParams(), UpDownLoaderParams.down);
        }
    }

}
