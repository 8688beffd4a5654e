using SimpleJSON;

namespace TorroLor.GameCore.Features.Referals
{
    /// <summary>
    /// The referral programme's terms: what the player gets for each invited friend.
    /// </summary>
    public class ReferalsParams
    {
        internal ReferalsParams(JSONNode node)
        {
            // A missing file or key gives no reward.
            InviteReward = node != null ? node["invite_reward"].AsLong : 0L;
        }

        public long InviteReward { get; }
    }
}
