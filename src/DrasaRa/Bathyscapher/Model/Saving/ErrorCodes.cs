/*
 * Result codes for loading saved data; NoError is zero, the default.
 */
namespace DrasaRa.Bathyscapher.Model.Saving
{
	public enum ErrorCodes
	{
		NoError,
		LoadingHashInvalid,
		LoadingReadingError
	}
}
