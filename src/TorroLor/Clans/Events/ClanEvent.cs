namespace TorroLor.Clans.Events
{
    /// <summary>
    /// A clan event shown as a card; the type tells the cards which one they can show.
    /// </summary>
    public abstract class ClanEvent
    {
        public abstract EventType EventType { get; }
    }
}
