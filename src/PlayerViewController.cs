/*
 * Holds the player's stats, backpack, inventory, panels and craft state as public fields, set and
 * read by loading and saving. The equipment panel and HUD are built in the constructor around this
 * player's own inventory.
 */
using System;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Items.Сlothing.Backpacks;
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public class PlayerViewController : MonoBehaviour
    {
        public const float MaxEnergy = 100f;
        public const float EnergyPerHourOnBed = 12.5f;

        public float Health = 100f;
        public float Hunger = 100f;
        public float Thirst = 100f;
        public float Comfort = 100f;
        public float Mood = 100f;
        /// <summary>
        /// Every stat starts at 100.
        /// </summary>
        public float Energy = MaxEnergy;

        public BackpackType BackpackType = BackpackType.Small;
        public Inventory Inventory = new Inventory();
        public QuickslotsPanel QuickslotsPanel = new QuickslotsPanel();
        public EquipmentPanel EquipmentPanel;
        public MainHud MainHud;

        public DateTime StartCraftTime;
        public string CurrentCraftItem;
        public int currentCraftItemAmount;
        public bool ConstructionMode;

        /// <summary>
        /// These panels are made here because a field initializer cannot use this or the Inventory
        /// field. The equipment panel keeps this Inventory object, so if Inventory is later
        /// replaced the panel still shows the old one.
        /// </summary>
        public PlayerViewController()
        {
            this.EquipmentPanel = new EquipmentPanel(this.Inventory);
            this.MainHud = new MainHud(this);
        }

        // Time spent on a bed restores energy, up to full.
        public void RefreshPlayerEnergy(TimeSpan timeBreak, bool onBed)
        {
            // Energy is restored only when onBed is true. For example, 20 energy and a 4-hour
            // break give 20 + 4 × 12.5 = 70. A long break is capped at 100.
            if (onBed)
                this.Energy = Math.Min(MaxEnergy, this.Energy + (float) timeBreak.TotalHours * EnergyPerHourOnBed);
        }

        public void EnableConstructionMode(bool enable)
        {
            this.ConstructionMode = enable;
        }
    }
}
