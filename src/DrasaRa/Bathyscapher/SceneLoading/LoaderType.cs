/*
 * Kinds of scene loader: Standart, UpDown and Cap.
 */
namespace DrasaRa.Bathyscapher.SceneLoading
{
	public enum LoaderType
	{
		Standart,
		UpDown,
		Cap
	}
}
