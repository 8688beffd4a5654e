/*
 * Base for one ad network: records whether its config node held a value and runs the network's
 * one-time setup through Activate.
 */
using JetBrains.Annotations;

using SimpleJSON;

namespace TorroLor.Ads
{
    internal abstract class AdsNetModule
    {
        internal readonly bool enabled;
        internal readonly string name;

        
        internal bool Activated { get; private set; }
        internal abstract bool IsRewardedAvailable { get; }

        internal void Activate()
        {
            // Disabled modules never activate, and Activated is set only after ProcessActivate
            // returns, so a second call does nothing.
            if (enabled == false || Activated)
            {
                return;
            }

            ProcessActivate();

            Activated = true;
        }

        internal abstract void ShowRewarded(Block onSuccess, Block onSkip, FailBlock onFail);

        protected AdsNetModule([CanBeNull] JSONNode node, [NotNull] string name)
        {
            this.name    = name;
            // A missing or JSON null node disables the module for good.
            enabled      = node != null && node.Tag != JSONNodeType.None && node.Tag != JSONNodeType.NullValue;
        }

        internal virtual void OnAppPaused()
        {
        }

        internal virtual void OnAppResumed()
        {
        }

        protected abstract void ProcessActivate();
    }
}
