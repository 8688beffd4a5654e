/*
 * Turns presses on a screen-sized 2D collider into dive and surface events. Awake sizes and places
 * the collider. OnMouseDown emits OnDiving and OnMouseUp emits OnSurfacing, and the touched flag
 * pairs them so each surface event matches one earlier dive. A screen coming to the top also ends
 * an ongoing press with a surface event.
 */
using System;
using TorroLor;
using TorroLor.Clans;
using TorroLor.GameCore;
using TorroLor.GameCore.Features.Clans;
using DrasaRa.Common.CameraUtils;
using UniRx;
using UnityEngine;
using DrasaRa.Bathyscapher.Model.Gaming;
using DrasaRa.Bathyscapher.Model.Tutorial;
using DrasaRa.Bathyscapher.Presentation.UI.Screens;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Bathyscaphes
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class BathyscapheControlHandler : MonoBehaviour
    {
        public IObservable<Null> OnDiving => onDiving;
        public IObservable<Null> OnSurfacing => onSurfacing;

        [SerializeField]
        private float topOffset;
        [SerializeField]
        private float bottomOffset;

        private BoxCollider2D boxCollider;
        private IScreenData screenData;
        private IGamingManager gamingManager;
        private ScreenSystem screenSystem;
        private TutorialManager tutorialManager;
        private ClanCore clanCore;

        private Subject<Null> onDiving = new Subject<Null>();
        private Subject<Null> onSurfacing = new Subject<Null>();

        private CompositeDisposable subscription = new CompositeDisposable();

        private bool touched;

        [Inject]
        private void Inject(IScreenData screenData, ScreenSystem screenSystem, IGamingManager gamingManager, TutorialManager tutorialManager)
        {
            this.screenData = screenData;
            this.screenSystem = screenSystem;
            this.gamingManager = gamingManager;
            this.tutorialManager = tutorialManager;
        }

        //called when mouse button clicked
        public void OnMouseDown()
        {

            // A press is ignored while clans are shown. It is also ignored while a screen is open,
            // the tutorial forbids moving and no teleport is pending.
            if ((!tutorialManager.CanMoveBathyscaphe &&
                screenSystem.IsHasAnyScreen &&
                !gamingManager.TeleportWaiting) ||
                clanCore.IsClansShowed)
                return;

            if (touched)
                return;

            touched = true;
            onDiving.OnNext(null);
        }

        //called when mouse button released
        public void OnMouseUp()
        {
            // Here the release is ignored only when all four conditions hold at once.
            if (!tutorialManager.CanMoveBathyscaphe &&
                screenSystem.IsHasAnyScreen &&
                !gamingManager.TeleportWaiting &&
                clanCore.IsClansShowed)
                return;

            // Without an accepted press there is nothing to end, so repeated releases emit
            // nothing.
            if (!touched)
                return;

            touched = false;
            onSurfacing.OnNext(null);
        }

        private void Awake()
        {
            // Not injected: fetched from the feature registry. Both mouse handlers depend on it.
            clanCore = BBGC.Features.GetFeature<ClansFeature>().Core;

            boxCollider = GetComponent<BoxCollider2D>();

            // Converts pixels to canvas units and removes the top and bottom margins. Example:
            // 1080 by 1920 at scale 1.5 gives 720 by 1280. With offsets 100 and 80 the height
            // becomes 1100 and the centre goes to (360, 630), so the area spans y 80 to 1180.
            // screenData and screenSystem must be injected before Awake.
            var size = new Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height) / screenData.ScreenScale;
            size.y -= (topOffset + bottomOffset);

            var pos = transform.localPosition;
            pos.Set(size.x / 2, size.y / 2 + bottomOffset, pos.z);
            transform.localPosition = pos;

            boxCollider.size = size;

            screenSystem.OnScreenOnTop.Subscribe(_ =>
            {
                // Ends an ongoing press when a screen comes to the top, so listeners still get the
                // surface event.
                if (!touched)
                    return;
                touched = false;
                onSurfacing.OnNext(null);
            }).AddTo(this);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref subscription);
        }
    }
}
