/*
 * Plays a repeating glow over a set of images. Each image in turn grows from zero to full size and
 * fades out near the end, and a new image starts every glowPause seconds in round-robin order.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DrasaRa.Bathyscapher.Presentation.Clans.BattleRace
{
    public class BattleRaceGlow : MonoBehaviour
    {
        [SerializeField]
        private Image[] images;

        [SerializeField]
        private float glowTime = 0.4f;

        [SerializeField]
        private float glowPause = 0.2f;

        [SerializeField]
        private float alphaStartOrigin = 0.7f;

        private void OnEnable()
        {
            for (int i = 0; i < images.Length; i++)
            {
                // Vector3.forward is (0,0,1), so every image starts with zero width and height
                // until its glow begins.
                images[i].transform.localScale = Vector3.forward;
            }
            StartCoroutine(CommonGlow());
        }

        private IEnumerator CommonGlow()
        {
            if (images.Length == 0)
            {
                yield break;
            }

            int index = 0;
            // A single wait object is reused. With the defaults, a new glow starts every 0.2 s and
            // each lasts 0.4 s, so two glows overlap.
            var waitPause = new WaitForSeconds(glowPause);
            while (true)
            {
                StartCoroutine(GlowImages(images[index]));
                index = (index + 1) % images.Length;
                yield return waitPause;
            }
        }

        private IEnumerator GlowImages(Image image)
        {
            var colorS = image.color;
            colorS.a = 1f;
            var colorE = colorS;
            colorE.a = 0f;
            var scaleS = Vector3.forward;
            var scaleE = Vector3.one;

            image.transform.localScale = scaleS;
            image.color = colorS;
            var timer = 0f;
            while (timer < glowTime)
            {
                timer += Time.deltaTime;
                var t = timer / glowTime;
                // Color.Lerp clamps its factor, so alpha stays at 1 until t reaches
                // alphaStartOrigin and then falls to 0. With 0.4 s and 0.7, the fade runs from
                // 0.28 s to 0.4 s.
                image.color = Color.Lerp(colorS, colorE, (t - alphaStartOrigin) / (1f - alphaStartOrigin));
                image.transform.localScale = Vector3.Lerp(scaleS, scaleE, t);
                yield return null;
            }
        }
    }
}
