/*
 * Pairs an item with how many of it the slot holds.
 */
namespace Assets.Scripts.Models
{
    public class ItemHolder
    {
        public ItemBase Item;
        public int Amount;
    }
}
