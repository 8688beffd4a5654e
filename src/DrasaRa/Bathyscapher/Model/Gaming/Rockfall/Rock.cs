/*
 * Holds a fixed damage value for one rock, set at construction.
 */
namespace DrasaRa.Bathyscapher.Model.Gaming.Rockfall
{
    public class Rock
    {
        public readonly int damage;

        public Rock(int damage)
        {
            this.damage = damage;
        }
    }
}
