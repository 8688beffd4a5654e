/*
 * Reads one tutorial requirement, a resource id and an amount, from JSON. ResourceCheker fills in
 * the Resource link later.
 */
namespace DrasaRa.Bathyscapher.Model.Tutorial
{
    using TorroLor;
    using DrasaRa.Bathyscapher.Model.Gaming.Storaging;
    using SimpleJSON;

    public class NeededResource
    {
        public readonly int id_resource;
        public readonly ResourceAmount amount;

        public NeededResource(JSONNode json)
        {
            id_resource = json["resource"];
            amount = new ResourceAmount((PDouble)json["amount"].AsDouble);
        }

        public Resource Resource { get; set; }
    }
}
