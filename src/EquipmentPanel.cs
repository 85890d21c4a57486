/*
 * Shows the four equipment slots of the inventory it is given, copied into a list on each
 * UpdateView.
 */
using System.Collections.Generic;
using Assets.Scripts.Models;

namespace Assets.Scripts.Controllers
{
    public class EquipmentPanel
    {
        private readonly Inventory _inventory;

        public List<ItemHolder> ShownSlots = new List<ItemHolder>();

        public EquipmentPanel(Inventory inventory)
        {
            this._inventory = inventory;
        }

        public void UpdateView()
        {
            // A fresh list is built in the order hat, vest, pants, boots, with null for an empty
            // slot. Later slot changes show only after another call.
            this.ShownSlots = new List<ItemHolder>
            {
                this._inventory.HatSlot, this._inventory.VestSlot, this._inventory.PantsSlot, this._inventory.BootsSlot
            };
        }
    }
}
