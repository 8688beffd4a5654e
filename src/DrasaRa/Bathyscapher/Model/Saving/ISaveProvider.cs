/*
 * Save provider offering save data by key, registrable save blockers and save requests.
 */
namespace DrasaRa.Bathyscapher.Model.Saving
{
	public interface ISaveProvider
	{
		SaveData GetSaveDataByKey(string key);
		bool RegisterSaveBlocker(object blocker);
		bool UnregisterSaveBlocker(object blocker);
		void TryToSave();
		void Save();
	}
}
