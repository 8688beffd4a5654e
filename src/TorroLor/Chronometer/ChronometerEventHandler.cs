namespace TorroLor.Chronometer
{
    /// <summary>
    /// Sender-plus-args event shape; the sender is the TimeModule instance.
    /// </summary>
    public delegate void ChronometerEventHandler(object sender, ChronometerEventArgs args);
}
