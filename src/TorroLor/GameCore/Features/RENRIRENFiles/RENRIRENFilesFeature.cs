using TorroLor.RENRIREN;
using System.IO;

namespace TorroLor.GameCore.Features.RENRIRENFiles
{
    /// <summary>
    /// Serves files from the RENRIREN backend when a path is available, and otherwise falls back to the
    /// bundled default text assets.
    /// </summary>
    public sealed class RENRIRENFilesFeature : Feature
    {
        private RENRIRENFilesFeatureConfig config;

        internal RENRIRENFilesFeature(RENRIRENFilesFeatureConfig config) : base(8, "RENRIRENFiles Feature")
        {
            this.config = config;
        }

        protected override void InitProcess(FeaturesInitData initData, Block onSuccess, FailBlock onFail)
        {
            Initialized();
            DelegateUtils.SafeInvoke(onSuccess);
        }

        public string PathToFile(string filename) =>
            TorroLor.RENRIREN.RENRIREN.PathToFile(filename);

        public string TextByName(string filename)
        {
            string path = PathToFile(filename);
            if (path != null)
            {
                return File.ReadAllText(path);
            }
            // The fallback matches by asset name without the extension, because TextAsset names
            // carry none.
            string nameWithoutExt = Path.GetFileNameWithoutExtension(filename);
            var asset = config.AssetByName(nameWithoutExt);
            // A missing file and missing fallback give an empty string, not null.
            return (asset != null) ? asset.text : string.Empty;
        }

        public byte[] RawByName(string filename)
        {
            string path = PathToFile(filename);
            if (path != null)
            {
                return File.ReadAllBytes(path);
            }
            // Like TextByName, this looks up the name without its extension and gives an empty
            // array when nothing matches.
            var asset = config.AssetByName(Path.GetFileNameWithoutExtension(filename));
            return (asset != null) ? asset.bytes : new byte[0];
        }
    }
}
