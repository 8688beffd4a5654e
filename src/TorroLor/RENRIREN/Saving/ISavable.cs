/*
 * Produces a Save object from the object that implements it.
 */
namespace TorroLor.RENRIREN.Saving
{
	internal interface ISavable
	{
		Save ToSave();
	}
}
