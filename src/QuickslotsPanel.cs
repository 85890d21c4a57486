/*
 * Shows the quick slots of an inventory.
 */
using System.Collections.Generic;
using Assets.Scripts.Models;

namespace Assets.Scripts.Controllers
{
    public class QuickslotsPanel
    {
        public List<ItemHolder> ShownSlots = new List<ItemHolder>();

        public void SetInventory(Inventory inventory)
        {
            // The inventory's own list is kept, not a copy, so later changes to its quick slots
            // show without another call.
            this.ShownSlots = inventory.QuickSlots;
        }
    }
}
