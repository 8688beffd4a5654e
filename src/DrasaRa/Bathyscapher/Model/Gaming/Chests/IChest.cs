/*
 * Read-only chest view with identity, ads and open flags, and a reward, plus keyholes reached by
 * index through GetKeyhole or IsKeyholeOpen.
 */
using DrasaRa.Bathyscapher.Model.Gaming.Shop;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
	public interface IChest
	{
		int Id { get; }
		int VisualId { get; }
		bool IsAds { get; }
		bool IsOpen { get; }

		int KeyholesCount { get; }
		string Name { get; }
		ChestReward Reward { get; }

		IKeyhole GetKeyhole(int i);
		bool IsKeyholeOpen(int keyholeIndex);
	}
}
