/*
 * Kinds of item that can drop: currencies, detail, resource and flag.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.DropItems
{
	public enum DropItemType
	{
		SoftCurrency,
		HardCurrency,
		Detail,
		Resource,
		Flag
	}
}
