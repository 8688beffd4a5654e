/*
 * Game error codes stored as long values; so far there is only a negative not-enough-money code.
 */
namespace TorroLor.GameCore.Features.CoreDefaults
{
    public enum GameErrorCodes : long
    {
        NotEnoughMoney = -200
    }
}
