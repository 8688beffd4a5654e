using UnityEngine;

namespace TorroLor.Clans.Controller.Panels.Fragments
{
    /// <summary>
    /// The panel that holds a clan screen opened on its own (a fragment) in its content.
    /// </summary>
    internal class FragmentsPanel : ClanPanel
    {
        [SerializeField] private RectTransform content = null;

        internal RectTransform Content => content;
    }
}
