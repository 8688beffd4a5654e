/*
 * Loops an animation between an icon and a gear: after each pause it crossfades to the gear and
 * turns it a quarter turn, then after another pause it fades back to the icon. The pause, gear and
 * switch durations come from public fields, and all tweens are cancelled on destroy.
 */
namespace TorroLor.Clans.View.LandingPanel
{
    using System.Collections;
    using UnityEngine;

    internal class ProfileIconView : MonoBehaviour
    {
        public CanvasGroup iconGroup;
        public CanvasGroup gearGroup;
        public RectTransform gearTransform;

        public float pauseTime = 2.0f;
        public float gearTime = 0.4f;
        public float switchTime = 0.2f;

        public ProfileIconView()
        {
        }

        private void Start()
        {
            // Clamps the gear and switch durations to the pause so each tween fits inside one
            // pause; for example, a pause of 1 and a gear time of 1.5 give a gear time of 1.
            this.gearTime = Mathf.Min(this.gearTime, this.pauseTime);
            this.switchTime = Mathf.Min(this.switchTime, this.pauseTime);

            // Starts with the icon fully visible and the gear hidden.
            this.iconGroup.alpha = 1.0f;
            this.gearGroup.alpha = 0f;

            this.StartCoroutine(this.Animate());
        }

        private void OnDestroy()
        {
            // Cancels any tweens still running on the three animated objects.
            LeanTween.cancel(this.iconGroup.gameObject);
            LeanTween.cancel(this.gearGroup.gameObject);
            LeanTween.cancel(this.gearTransform.gameObject);
        }

        private IEnumerator Animate()
        {
            // One wait instruction is built once and reused for both pauses in every loop.
            var pauseInstruction = new WaitForSeconds(this.pauseTime);

            while (true)
            {
                yield return pauseInstruction;

                LeanTween.alphaCanvas(this.iconGroup, 0.0f, this.switchTime);
                LeanTween.alphaCanvas(this.gearGroup, 1f, this.switchTime);

                // Resetting the rotation before each relative 90-degree spin keeps the angle from
                // adding up across loops.
                this.gearTransform.localRotation = Quaternion.Euler(Vector3.zero);

                LeanTween.rotateAroundLocal(
                    this.gearTransform.gameObject,
                    Vector3.back,
                    90.0f,
                    this.gearTime)
                    .setEaseOutBack();

                yield return pauseInstruction;

                LeanTween.alphaCanvas(this.iconGroup, 1.0f, this.switchTime);
                LeanTween.alphaCanvas(this.gearGroup, 0.0f, this.switchTime);
            }
        }
    }
}
