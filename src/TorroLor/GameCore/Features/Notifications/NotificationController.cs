using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.GameCore.Features.Notifications
{
    /// <summary>
    /// The view of the notifications: shows one notification's text on its panel for a set time,
    /// with the mark of its type.
    /// </summary>
    public class NotificationController : MonoBehaviour
    {
        [SerializeField]
        private GameObject panel;
        [SerializeField]
        private Text text;
        [SerializeField]
        private GameObject[] typeMarks;
        [SerializeField]
        private float showTime = 2f;

        internal void Show(Notification notification, Block onHidden)
        {
            StartCoroutine(ShowRoutine(notification, onHidden));
        }

        private IEnumerator ShowRoutine(Notification notification, Block onHidden)
        {
            if (text != null)
            {
                text.text = notification.Text;
            }
            if (typeMarks != null)
            {
                // Marks follow the order of NotificationType: Positive, Warning, Information.
                for (int i = 0; i < typeMarks.Length; i++)
                {
                    if (typeMarks[i] != null)
                    {
                        typeMarks[i].SetActive(i == (int)notification.Type);
                    }
                }
            }
            if (panel != null)
            {
                panel.SetActive(true);
            }
            yield return new WaitForSeconds(showTime);
            if (panel != null)
            {
                panel.SetActive(false);
            }
            DelegateUtils.SafeInvoke(onHidden);
        }
    }
}
