/*
 * Where a resource spend takes place, with Default as the zero value.
 */
namespace TorroLor.GameCore.Features.CoreDefaults
{
    public enum PlaceOfSpendResources
    {
        Default,
        UpdatePlayer,
        CreateClan,
        UpdateClan
    }
}
