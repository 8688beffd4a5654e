using SimpleJSON;

namespace TorroLor.Clans.Model
{
    /// <summary>
    /// A clan or player icon. The server and the game adapter keep an icon as a string; a number
    /// is the index of a predefined icon.
    /// </summary>
    public abstract class Icon
    {
        internal abstract IconType Type { get; }

        /// <summary>
        /// Null when the node holds no icon this client knows.
        /// </summary>
        internal static Icon FromJson(JSONNode node)
        {
            return FromString(node);
        }

        internal static Icon FromString(string value)
        {
            int id;
            return int.TryParse(value, out id) ? new PredefinedIcon(id) : null;
        }
    }
}
