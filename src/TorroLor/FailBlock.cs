namespace TorroLor
{
	/// <summary>
	/// The failure callback: an error code (see RENRIREN FailCode) and a message.
	/// </summary>
	public delegate void FailBlock(long errorCode, string message);
}
