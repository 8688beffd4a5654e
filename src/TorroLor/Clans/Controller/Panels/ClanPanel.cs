/*
 * Base of the top-level clan panels. FragmentsController.ShowPanel instantiates a panel and calls
 * Inject. Start then connects the optional close button to Core.Close, so Inject must run before
 * Start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorroLor.Clans.Controller.Panels
{
    /// <summary>
    /// Base of the top-level clan panels; the close button closes the clans.
    /// </summary>
    internal abstract class ClanPanel : MonoBehaviour
    {
        [SerializeField] private Button closeButton = null;

        protected ClanCore Core { get; private set; }

        protected FragmentsController Fragments { get; private set; }

        internal void Inject(ClanCore core, FragmentsController fragments)
        {
            Core = core;
            Fragments = fragments;
        }

        protected virtual void Start()
        {
            if (closeButton != null)
            {
                // The method group is bound to the current Core when Start runs.
                closeButton.onClick.AddListener(Core.Close);
            }
        }
    }
}
