namespace TorroLor
{
	/// <summary>
	/// A callback with two arguments, e.g. an error code and its message.
	/// </summary>
	public delegate void Block<T1, T2>(T1 arg1, T2 arg2);
}
