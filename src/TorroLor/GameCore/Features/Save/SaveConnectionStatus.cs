/*
 * Save connection state: not connected, invalid account or connected.
 */
namespace TorroLor.GameCore.Features.Save
{
    public enum SaveConnectionStatus
    {
        NotConnected,
        InvalidAccount,
        Connected
    }
}
