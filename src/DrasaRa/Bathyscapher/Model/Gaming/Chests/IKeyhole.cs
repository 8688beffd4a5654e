/*
 * Keyhole view with an index, an open flag and a level whose changes are observable.
 */
using System;

namespace DrasaRa.Bathyscapher.Model.Gaming.Chests
{
	public interface IKeyhole
	{
		int Index { get; }
		bool IsOpen { get; }
		int Level { get; }
		IObservable<int> OnLevelChanged { get; }
	}
}
