/*
 * Editor-created asset holding one inspector-assigned BattleEventFragment reference, exposed
 * read-only to code in the same assembly.
 */
using TorroLor.Clans.Controller.Fragments.ClanEvents;
using UnityEngine;

namespace TorroLor.Clans
{
    [CreateAssetMenu(menuName = "TorroLor/Clans/External Fragments", fileName = nameof(ClanExternalFragments), order = 8)]
    public class ClanExternalFragments : ScriptableObject
    {
        [SerializeField] private BattleEventFragment battleEvent;

        internal BattleEventFragment BattleEvent => battleEvent;
    }
}
