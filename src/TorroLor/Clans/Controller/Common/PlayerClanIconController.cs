using UnityEngine;

namespace TorroLor.Clans.Controller.Common
{
    /// <summary>
    /// Marks the clan icon of the join request view on the landing panel; nothing drives it yet.
    /// </summary>
    internal class PlayerClanIconController : MonoBehaviour
    {
    }
}
