namespace TorroLor
{
	/// <summary>
	/// A callback with one argument, e.g. the loaded result.
	/// </summary>
	public delegate void Block<T>(T arg);
}
