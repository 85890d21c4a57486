/*
 * Builds an item holder that wraps a new item of the given name and durability, with the given
 * amount.
 */
namespace Assets.Scripts.Models.FactoryManager
{
    public static class ItemHolderFactory
    {
        // A durability of -1: none recorded.
        public static ItemHolder GetItem(string name, int amount, int durability = -1)
        {
            // The amount is not checked, so zero or a negative amount is stored as given.
            return new ItemHolder
            {
                Item = new ItemBase { Name = name, CurrentDurability = durability },
                Amount = amount
            };
        }
    }
}
