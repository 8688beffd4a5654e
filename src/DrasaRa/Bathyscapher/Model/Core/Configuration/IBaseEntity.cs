/*
 * Requires every configuration entity to expose an integer Id.
 */
namespace DrasaRa.Bathyscapher.Model.Core.Configuration
{
	public interface IBaseEntity
	{
		int Id { get; }
	}
}
