using System;
using DrasaRa.Bathyscapher.Model.Gaming.Chests;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    /// <summary>
    /// One keyhole of a chest. Each key the model spends on it lowers its level: a key flies in,
    /// the keyhole turns and shows its new level, and at level zero it stays open. The lucky
    /// keyhole that opens the chest plays its unlock last.
    /// </summary>
    public class KeyholeController : MonoBehaviour
    {
        public enum State
        {
            Close,
            Opening,
            Open
        }

        [SerializeField] private Button button;
        [SerializeField] private Image image;
        [SerializeField] private GameObject luck;
        [SerializeField] private float turnTime = 0.15f;

        [NonSerialized] public State state;

        private IKeyhole keyhole;
        private int shownLevel;
        private Sprite[] closedSprites;
        private Sprite[] openSprites;
        private IDisposable levelSubscription;

        private readonly Subject<KeyholeController> onKeyholeSelected = new Subject<KeyholeController>();
        private readonly Subject<KeyholeController> onOpenAnimationFinished = new Subject<KeyholeController>();
        private readonly Subject<KeyholeController> onStartKeyAnimation = new Subject<KeyholeController>();

        public IObservable<KeyholeController> OnKeyholeSelected => onKeyholeSelected;
        public IObservable<KeyholeController> OnOpenAnimationFinished => onOpenAnimationFinished;
        public IObservable<KeyholeController> OnStartKeyAnimation => onStartKeyAnimation;

        public bool isOpeningKeyhole { get; set; }

        public bool IsOpen => keyhole != null && keyhole.IsOpen;

        /// <summary>
        /// Null hides the keyhole (the chest has fewer keyholes than the screen).
        /// </summary>
        public IKeyhole Keyhole
        {
            get { return keyhole; }
            set
            {
                RxUtils.SafeUnsubscribe(ref levelSubscription);
                keyhole = value;
                isOpeningKeyhole = false;
                luck.SetActive(false);
                gameObject.SetActive(keyhole != null);
                if (keyhole == null)
                    return;

                shownLevel = keyhole.Level;
                state = keyhole.IsOpen ? State.Open : State.Close;
                UpdateSprite();
                levelSubscription = keyhole.OnLevelChanged.Subscribe(OnLevelChanged);
            }
        }

        private void Awake()
        {
            button.OnClickAsObservable().Subscribe(_ => onKeyholeSelected.OnNext(this)).AddTo(this);
        }

        private void OnDestroy()
        {
            RxUtils.SafeUnsubscribe(ref levelSubscription);
            LeanTween.cancel(gameObject);
        }

        /// <summary>
        /// Sprites by keyhole level, level 1 first; the last one serves higher levels.
        /// </summary>
        public void SetSprites(Sprite[] closed, Sprite[] open)
        {
            closedSprites = closed;
            openSprites = open;
            UpdateSprite();
        }

        public void StopAnimation()
        {
            LeanTween.cancel(gameObject);
            transform.localScale = Vector3.one;
        }

        public void setActiveLuck()
        {
            luck.SetActive(true);
        }

        public Vector3 getPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Called by the key when it reaches the keyhole: the keyhole turns and shows its new level.
        /// </summary>
        public void RunAnimation()
        {
            state = State.Opening;
            var sequence = LeanTween.sequence();
            sequence.append(LeanTween.rotateZ(image.gameObject, -90f, turnTime).setEaseOutQuad());
            sequence.append(() =>
            {
                shownLevel = keyhole.Level;
                state = keyhole.IsOpen ? State.Open : State.Close;
                UpdateSprite();
            });
            sequence.append(LeanTween.rotateZ(image.gameObject, 0f, turnTime).setEaseInQuad());
            sequence.append(() => onOpenAnimationFinished.OnNext(this));
        }

        /// <summary>
        /// The lucky keyhole swells and settles, then onDone opens the chest.
        /// </summary>
        public void StartUnlock(Action onDone)
        {
            var sequence = LeanTween.sequence();
            sequence.append(LeanTween.scale(gameObject, new Vector3(1.3f, 1.3f, 1f), 0.2f).setEaseOutQuad());
            sequence.append(LeanTween.scale(gameObject, Vector3.one, 0.2f).setEaseInQuad());
            sequence.append(onDone);
        }

        private void OnLevelChanged(int level)
        {
            // The first value is the level already shown; only a spent key starts the animation.
            if (level < shownLevel)
                onStartKeyAnimation.OnNext(this);
        }

        private void UpdateSprite()
        {
            if (keyhole == null)
                return;

            var sprites = state == State.Open ? openSprites : closedSprites;
            if (sprites == null || sprites.Length == 0)
                return;

            // An open keyhole has level 0, so it takes the first open sprite.
            image.sprite = sprites[Mathf.Clamp(shownLevel - 1, 0, sprites.Length - 1)];
        }
    }
}
