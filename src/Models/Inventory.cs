/*
 * Holds the player's main slots, quick slots and four equipment slots; null marks an empty slot.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Models
{
    public class Inventory
    {
        // Room for the biggest backpack.
        public List<ItemHolder> Slots = new List<ItemHolder>(new ItemHolder[20]);
        /// <summary>
        /// Five quick slots, all empty at first.
        /// </summary>
        public List<ItemHolder> QuickSlots = new List<ItemHolder>(new ItemHolder[5]);

        public ItemHolder HatSlot;
        public ItemHolder VestSlot;
        public ItemHolder PantsSlot;
        public ItemHolder BootsSlot;

        public void Add(ItemHolder holder)
        {
            // IndexOf(null) finds the first empty slot. When all 20 are full it returns -1 and the
            // indexer throws.
            this.Slots[this.Slots.IndexOf(null)] = holder;
        }
    }
}
