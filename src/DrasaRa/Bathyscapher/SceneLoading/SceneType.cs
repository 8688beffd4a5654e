/*
 * Scene kinds: validate, game, afloat, transit and tutorial.
 */
namespace DrasaRa.Bathyscapher.SceneLoading
{
	public enum SceneType
	{
		Validate,
		Game,
		Afloat,
		Transit,
		Tutorial
	}
}
