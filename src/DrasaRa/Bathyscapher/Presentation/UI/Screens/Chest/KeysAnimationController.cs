using System.Collections.Generic;
using UnityEngine;

namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Chest
{
    /// <summary>
    /// Sends keys flying into keyholes, one key object per flight, reusing the landed ones.
    /// </summary>
    public class KeysAnimationController : MonoBehaviour
    {
        [SerializeField] private KeyAnimation keyPrefab;

        private readonly Stack<KeyAnimation> freeKeys = new Stack<KeyAnimation>();

        /// <summary>
        /// Keys still in the air.
        /// </summary>
        public int NumberOfActiveKeys { get; private set; }

        public void PlayKeyAnimation(KeyholeController keyholeController)
        {
            var key = freeKeys.Count > 0 ? freeKeys.Pop() : Instantiate(keyPrefab, transform);
            key.gameObject.SetActive(true);
            NumberOfActiveKeys++;
            // The key lands before the keyhole turns, so the count is already down when the
            // keyhole reports its animation finished.
            key.PlayAnimation(keyholeController, () =>
            {
                NumberOfActiveKeys--;
                key.gameObject.SetActive(false);
                freeKeys.Push(key);
            });
        }
    }
}
