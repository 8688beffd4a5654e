/*
 * Result of looking for a save: not found, corrupted or valid.
 */
namespace TorroLor.GameCore.Features.Save
{
    public enum SaveState
    {
        NotFinded,
        Corrupted,
        Valid
    }
}
