/*
 * Holds one whole save as public fields, for JSON: position, stats, inventory, constructions,
 * ground items, craft state, conditions, recipes and counters. The tests decrypt the stored text
 * and parse it with ParseJsonStringToSaveItemModel.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Models.MapConstructions;
using fastJSON;

namespace Assets.Scripts.Models
{
    public class PlayerSaveItemModel
    {
        public bool OnBed;
        /// <summary>
        /// The energy test moves this back four hours to fake time spent away before loading.
        /// </summary>
        public DateTime LogoutTs;
        public List<float> Position;
        public List<float> Rotation;
        /// <summary>
        /// Keyed by stat name; the tests read health under "health".
        /// </summary>
        public Dictionary<string, float> Stats;
        /// <summary>
        /// Kept as an int, not as the BackpackType enum.
        /// </summary>
        public int BackpackType;
        public InventorySaveModel PlayerInventory;
        public List<ConstructionSquare> ConstructionSquares;
        public List<GroundItemSaveModel> GroundItems;
        public Dictionary<string, float> CurrentCraft;
        public Dictionary<string, bool> Conditions;
        public List<ItemBaseSaveModel> LearnedRecipes;
        /// <summary>
        /// Kept as text, unlike the player's DateTime.
        /// </summary>
        public string StartCraftTime;
        public string CurrentCraftItem;
        public int CurrentCraftItemAmount;
        public float CurrentCycleTime;
        public string LastIslandName;
        public int AmountDaysOnIslands;
        public int AmountHours;
        public int AmountKilledZombies;
        public int AmountFelledTrees;
        public int AmountRobbedIslands;
        public int AmountMadeSteps;
        public int DiaryPortal;
        public int DiaryHelicopter;
        public int PortalOpened;
        public int CloudSaveId;

        public static PlayerSaveItemModel ParseJsonStringToSaveItemModel(string json)
        {
            // Malformed JSON throws; the JSON text null gives null.
            return JSON.Instance.ToObject<PlayerSaveItemModel>(json);
        }
    }
}
