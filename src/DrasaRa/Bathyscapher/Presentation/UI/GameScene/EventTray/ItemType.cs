/*
 * Kinds of event tray item: effect or rockfall.
 */
namespace DrasaRa.Bathyscapher.Presentation.UI.GameScene.EventTray
{
    public enum ItemType
    {
        Effect,  
        Rockfall 
    }
}
