/*
 * Stores an inventory as dictionaries keyed by slot name. Each slot group (main, quick, equipment)
 * has three of them: item name, amount and current durability. The tests read a main slot's name
 * under a key such as "Slot5".
 */
using System.Collections.Generic;

namespace Assets.Scripts.Models
{
    public class InventorySaveModel
    {
        /// <summary>
        /// Main slots: item name, amount and durability.
        /// </summary>
        public Dictionary<string, string> ItemsInSlots = new Dictionary<string, string>();
        public Dictionary<string, int> ItemsAmountInSlots = new Dictionary<string, int>();
        public Dictionary<string, int> ItemsCurrentDurabilityInSlots = new Dictionary<string, int>();

        /// <summary>
        /// Quick slots, in the same three-part layout.
        /// </summary>
        public Dictionary<string, string> ItemsInQuickSlots = new Dictionary<string, string>();
        public Dictionary<string, int> ItemsAmountInQuickSlots = new Dictionary<string, int>();
        public Dictionary<string, int> ItemsCurrentDurabilityInQuickSlots = new Dictionary<string, int>();

        /// <summary>
        /// Equipment slots, in the same three-part layout.
        /// </summary>
        public Dictionary<string, string> ItemsInEquipSlots = new Dictionary<string, string>();
        public Dictionary<string, int> ItemsAmountInEquipSlots = new Dictionary<string, int>();
        public Dictionary<string, int> ItemsCurrentDurabilityInEquipSlots = new Dictionary<string, int>();
    }
}
