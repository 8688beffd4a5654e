namespace TorroLor.Utils
{
    /// <summary>
    /// The platform's cloud save (the store's saved games). No such service can be reached here:
    /// the cloud never becomes active, so SaveFeature keeps to its local file.
    /// </summary>
    public static class SaveCloudHelper
    {
        public static bool CloudActive { get; private set; }

        /// <summary>
        /// The signed-in cloud account; null while not connected.
        /// </summary>
        public static string PlayerId { get; private set; }

        /// <summary>
        /// Reports failure: no cloud service to sign in to.
        /// </summary>
        public static void Init(Block onSuccess, Block onFail)
        {
            CloudActive = false;
            PlayerId = null;
            DelegateUtils.SafeInvoke(onFail);
        }

        /// <summary>
        /// Answers at once; the connection state stays as it is.
        /// </summary>
        public static void CheckPlayerConnection(Block onChecked)
        {
            DelegateUtils.SafeInvoke(onChecked);
        }

        /// <summary>
        /// Dropped while the cloud is not active.
        /// </summary>
        public static void Save(string state)
        {
        }

        /// <summary>
        /// Fails while the cloud is not active; there is no cloud copy to read.
        /// </summary>
        public static void Load(Block<string> onLoaded, Block onFail)
        {
            DelegateUtils.SafeInvoke(onFail);
        }
    }
}
