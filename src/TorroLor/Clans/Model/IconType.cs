/*
 * Whether a clan icon is a predefined one or a custom one.
 */
namespace TorroLor.Clans.Model
{
    internal enum IconType
    {
        PredefinedIcon,
        CustomIcon
    }
}
