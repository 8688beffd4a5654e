/*
 * Lets an object run an extra setup step after initialization.
 */
namespace DrasaRa.Bathyscapher.Model
{
	public interface IPostInitiable
	{
		void PostInit();
	}
}
