/*
 * Holds the list of savables and the list of saves, plus a Clean operation.
 */
using System.Collections.Generic;

namespace TorroLor.RENRIREN.Saving
{
	internal interface ISaveState
	{
		List<ISavable> Savables { get; set; }

		List<Save> Saves { get; set; }

		void Clean();
	}
}
