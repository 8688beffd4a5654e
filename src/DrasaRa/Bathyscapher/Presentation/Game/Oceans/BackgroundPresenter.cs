/*
 * Runs an endless crossfade over background sprites drawn by the child SpriteRenderers cached in
 * Awake. Assigning Sprites restarts the cycle. The renderers are stacked by z, and the front
 * renderer and the one after it get random sprites. A coroutine then fades the front renderer out
 * over fadeOutTime, makes the next renderer the front, restacks them and gives the new next
 * renderer a fresh sprite. A null or empty list stops the cycle and deactivates the object.
 */
using System.Collections;
using System.Collections.Generic;
using DrasaRa.Common;
using DrasaRa.Common.CameraUtils;
using UnityEngine;
using Zenject;

namespace DrasaRa.Bathyscapher.Presentation.Game.Oceans
{
    public class BackgroundPresenter : MonoBehaviour {

        private IScreenData screenData;
        public List<Sprite> Sprites {
            set {
                sprites = value;
                ReloadBackground();
            }
            get {
                return sprites;
            }
        }

        /// <summary>
        /// Applies one material to every cached renderer; a null value is ignored and leaves the
        /// current materials in place.
        /// </summary>
        public Material RendersMaterial {
            set {
                if (value == null) {
                    return;
                }

                foreach (var item in renders) {
                    item.material = value;
                }
            }
        }

        private SpriteRenderer[] renders;
        private List<Sprite> sprites;

        /// <summary>
        /// Index into renders of the renderer now fading out; the one after it, wrapping around, is
        /// the one revealed underneath.
        /// </summary>
        private int frontRenderIndex;

        private IEnumerator changeRoutine;

        public float fadeOutTime = 5.0f;

        [Inject]
        void Init(IScreenData screenData)
        {
            this.screenData = screenData;
        }

        void Awake() {
            renders = GetComponentsInChildren<SpriteRenderer>();
        }

        private void Start() {
            for (int i = 0; i < renders.Length; i++) {
                var tr = renders[i].transform;

                var pos = tr.localPosition;
                // Places each renderer at the screen center in scaled units; for example, a
                // 1080x1920 screen with ScreenScale 100 gives (5.4, 9.6).
                pos = new Vector2(Screen.width, Screen.height) / 2 / screenData.ScreenScale;
                tr.localPosition = pos;
            }
        }

        private void ReloadBackground() {
            if (changeRoutine != null) {
                StopCoroutine(changeRoutine);
                changeRoutine = null;
            }

            if (sprites == null || sprites.Count == 0) {
                gameObject.SetActive(false);
                return;
            }

            frontRenderIndex = 0;

            SortRenders();
            UpdateFrontRenderSprite();
            UpdateNextRenderSprite();

            // Activated first, as a coroutine does not start on an inactive object.
            gameObject.SetActive(true);

            changeRoutine = ChangeBackgroundRoutine();
            StartCoroutine(changeRoutine);
        }

        private void SortRenders() {
            for (int i = 0; i < renders.Length; i++) {
                // The front renderer gets z 0 and each following one, wrapping around, one more;
                // with 3 renderers and front 2, renderer 2 gets z 0, renderer 0 gets z 1 and
                // renderer 1 gets z 2.
                var render = renders[(i + frontRenderIndex) % renders.Length];
                var tr = render.transform;

                var pos = tr.localPosition;
                pos.z = i;
                tr.localPosition = pos;
            }
        }

        // Цикл для сортировки и задвигаровки фоновых спрайтов
        private IEnumerator ChangeBackgroundRoutine() {
            var startColor = Color.white;
            var endColor = new Color(1.0f, 1.0f, 1.0f, 0.0f);

            while(true) {
                float timer = 0.0f;
                while(timer <= fadeOutTime) {
                    renders[frontRenderIndex].color = Color.Lerp(startColor, endColor, timer / fadeOutTime);
                    timer += Time.deltaTime;
                    yield return null;
                }

                // A fully faded renderer stays transparent until it comes up as the next renderer,
                // which resets it to opaque with a new sprite; with 2 renderers, the one just
                // faded is refilled right here.
                frontRenderIndex = (frontRenderIndex + 1) % renders.Length;
                SortRenders();
                UpdateNextRenderSprite();
            }
        }

        private void UpdateFrontRenderSprite() {
            UpdateRenderSprite(renders[frontRenderIndex]);
        }

        private void UpdateNextRenderSprite() {
            UpdateRenderSprite(renders[(frontRenderIndex + 1) % renders.Length]);
        }

        private void UpdateRenderSprite(SpriteRenderer render) {
            render.sprite = sprites[Random.Range(0, sprites.Count)];

            var size = render.size;
            // Width is set to the screen width in scaled units, while height only grows to the
            // screen height and keeps a taller existing size.
            size.x = Screen.width / screenData.ScreenScale;
            size.y = Mathf.Max(size.y, Screen.height / screenData.ScreenScale);
            render.size = size;

            render.color = Color.white;
        }
    }
}
