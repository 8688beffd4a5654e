namespace TorroLor.Clans.Model
{
    /// <summary>
    /// An icon from a PredefinedIconsContainer, by index.
    /// </summary>
    public class PredefinedIcon : Icon
    {
        internal PredefinedIcon(int id)
        {
            Id = id;
        }

        internal override IconType Type => IconType.PredefinedIcon;

        public int Id { get; private set; }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
