/*
 * Row for a bought artifact; it shows the name and state but discards the timer text.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.Screens.Artifacts
{
    public class BoughtArtifactItem : ArtifactItem
    {
        protected override void SetTime(string time) { }
    }
}
