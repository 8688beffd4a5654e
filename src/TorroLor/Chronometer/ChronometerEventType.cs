namespace TorroLor.Chronometer
{
    /// <summary>
    /// Validated is zero; every other value is a failure, and its number serves as the error code.
    /// </summary>
    public enum ChronometerEventType : long
    {
        Validated = 0,
        Invalidated = 1,
        InternalError = 2,
        ServerNotAvailable = 3,
        ServerAnswerNotCorrect = 4
    }
}
