namespace TorroLor.Resolutor
{
    public static class ScaleExtensions
    {
        /// <summary>
        /// The folder of a scale's atlases: x3 gives "x3"; Undefined gives "Unscaled", the folder of
        /// the pack shared by every scale.
        /// </summary>
        public static string FolderName(this Scale scale)
        {
            return scale == Scale.Undefined ? "Unscaled" : scale.ToString();
        }
    }
}
