namespace DrasaRa.Bathyscapher
{
	/// <summary>
	/// Not the same as the TorroLor ISaveable: this one returns SaveData, not JSON.
	/// </summary>
	public interface ISaveable
	{
		SaveData ToSaveData();
	}
}
