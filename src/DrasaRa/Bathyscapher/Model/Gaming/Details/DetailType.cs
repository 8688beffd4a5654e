/*
 * Kinds of detail; None has value zero, so it is the type's default value.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Details
{
    public enum DetailType
    {
        None,
        Booster,
        Hold,
        Engine,
        Harvester
    }
}
