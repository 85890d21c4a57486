/*
 * Holds an item's name and its current durability.
 */
namespace Assets.Scripts.Models
{
    public class ItemBase
    {
        public string Name;
        public int CurrentDurability;
    }
}
