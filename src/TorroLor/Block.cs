namespace TorroLor
{
	/// <summary>
	/// A callback with no arguments, used for success and completion.
	/// </summary>
	public delegate void Block();
}
