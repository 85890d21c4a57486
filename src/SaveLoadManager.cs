/*
 * Turns the player's state into an encrypted JSON save and back, reading and writing it through
 * PlayerPrefs, ObscuredPrefs, a database service and a cloud save service. LoadProgress restores
 * the home island from the local, server or cloud save. LoadingProgressOnEnemyIslands restores the
 * player from the local save, then builds the other island from a separate save. SaveProgress
 * builds a PlayerSaveItemModel from the live game and stores it everywhere it is needed.
 * SaveProgressOnEnemyIslands re-reads the stored save so that home position and buildings are kept
 * while stats and inventory are updated. The condition methods read and write the Conditions
 * dictionary of CurrentProgress, so a load must run first.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Models;
using Assets.Scripts.Models.FactoryManager;
using Assets.Scripts.Models.Items.Сlothing.Backpacks;
using Assets.Scripts.Models.MapConstructions;
using Assets.Scripts.WorkWithFiles;
using CodeStage.AntiCheat.ObscuredTypes;
using fastJSON;
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public class SaveLoadManager : MonoBehaviour
    {
        /// <summary>
        /// The last save read or passed on. Set by GetBackpackType, LoadProgress,
        /// LoadingProgressOnEnemyIslands and SaveProgressOnEnemyIslands, and null until one of them
        /// runs. The condition methods below dereference it without a null check.
        /// </summary>
        public PlayerSaveItemModel CurrentProgress;
        private GameManager _gameManager;

        /// <summary>
        /// Must be called before any instance method here, because every one of them except the
        /// static byte helpers reaches the game through _gameManager.
        /// </summary>
        public void Init(GameManager gameManager)
        {
            this._gameManager = gameManager;
        }

        /// <summary>
        /// Reads the saved backpack type before a full load, so callers can size things ahead of
        /// LoadProgress. It also leaves the parsed save in CurrentProgress as a side effect. Only a
        /// PlayerPrefs "Save01" key or fromServer counts as an existing save here; an
        /// ObscuredPrefs-only save is not checked, unlike LoadProgress.
        /// </summary>
        public BackpackType GetBackpackType(bool fromServer = false)
        {
            if (PlayerPrefs.HasKey("Save01") || fromServer)
            {
                string encripted;

                if (fromServer)
                {
                    // The server copy is looked up by the save id kept in PlayerPrefs under
                    // "PlayerSaveId"; it is the same encrypted string format as the local copy.
                    encripted = this._gameManager.DbManager.GetSaveById(PlayerPrefs.GetInt("PlayerSaveId"));
                }
                else
                {
                    // ObscuredPrefs is tried first and plain PlayerPrefs is the fallback, since
                    // SaveProgress writes the same ciphertext to both.
                    encripted = ObscuredPrefs.GetString("Save01");
                    if (string.IsNullOrEmpty(encripted))
                        encripted = PlayerPrefs.GetString("Save01");
                }

                String decrypted = AES.Decrypt(encripted, string.Empty);
                // This flag lives on the shared fastJSON instance, so it is set again before every
                // parse or serialize rather than trusting some earlier caller to have set it.
                JSON.Instance.Parameters.EnableAnonymousTypes = true;
                this.CurrentProgress = PlayerSaveItemModel.ParseJsonStringToSaveItemModel(decrypted);
                // The model stores the backpack as an int; the cast assumes it holds a valid
                // BackpackType value, because SaveProgress wrote it from one.
                return (BackpackType) this.CurrentProgress.BackpackType;
            }
            else
            {
                // With no save, a new game starts with the smallest backpack.
                return BackpackType.Small;
            }
        }

        /// <summary>
        /// Capacity is 12 base slots, plus 4 for Medium or 8 for Big. For example, Big gives 12 + 4
        /// + 4 = 20, and Small or any other type stays at 12. It reads the live player's backpack,
        /// so during a load player.BackpackType must already hold the saved value.
        /// </summary>
        private int GetMaxInventorySlots()
        {
            var maxInventorySlots = 12;

            if (this._gameManager.Player.BackpackType == BackpackType.Medium)
                maxInventorySlots += 4;

            if (this._gameManager.Player.BackpackType == BackpackType.Big)
            {
                maxInventorySlots += 4;
                maxInventorySlots += 4;
            }

            return maxInventorySlots;
        }


        /// <summary>
        /// Restores settings and the home-island save into the live player and scene. The source is
        /// fromServer, then fromCloud, then local storage, in that priority. With no save and no
        /// remote flag, a fresh start kit is given instead. Craft state is read from PlayerPrefs at
        /// the end in every case, so the cloud branch copies its values into PlayerPrefs first.
        /// </summary>
        public void LoadProgress(bool fromServer = false, bool fromCloud = false)
        {
            var player = this._gameManager.Player;
            Vector3 playerPosition = player.transform.localPosition;

            // On the home island the marker used by the other-island loader is switched off. It
            // may not exist in this scene, hence the null check.
            var islandStartPosition = GameObject.FindWithTag("AnotherIslandStartPosition");

            if (islandStartPosition != null)
                islandStartPosition.SetActive(false);


            if (PlayerPrefs.HasKey("DrawDistance"))
            {
                // DrawDistance is stored as a 0..1 fraction and mapped linearly onto 100..1000
                // units. For example, 0.5 gives 100 + 0.5 × 900 = 550 for the camera's far clip
                // plane.
                var distance = 100f + PlayerPrefs.GetFloat("DrawDistance") * (1000f - 100f);
                var camera = player.GetComponentInChildren<Camera>();
                camera.farClipPlane = distance;
            }

            if (PlayerPrefs.HasKey("SoundVolume"))
            {
                var volume = PlayerPrefs.GetFloat("SoundVolume");
                // FindObjectOfType returns one AudioSource, so only that source is scaled. The
                // multiply is applied to its current volume, so running this load twice in a scene
                // scales it twice.
                var sound = GameObject.FindObjectOfType<AudioSource>();

                // Set volume only for ambient volume
                sound.volume *= volume;
            }

            if (PlayerPrefs.HasKey("ControlSensivity"))
            {
                var controlSensivity = PlayerPrefs.GetFloat("ControlSensivity");
                FpsControls controls = player.GetComponent<FpsControls>();
                // The stored sensitivity multiplier is copied straight onto the FpsControls
                // component found on the player object.
                controls.SensivityMult = controlSensivity;
            }

            // Any one source is enough to take the restore path. For fromServer or fromCloud, the
            // remote data must exist, because nothing here falls back to local storage when it is
            // empty.
            if (PlayerPrefs.HasKey("Save01") || ObscuredPrefs.HasKey("Save01") || fromServer || fromCloud)
            {
                string encripted = string.Empty;

                if (fromServer)
                {
                    encripted = this._gameManager.DbManager.GetSaveById(PlayerPrefs.GetInt("PlayerSaveId"));
                }
                else if (fromCloud)
                {
                    // The cloud service holds the save as raw bytes made by GetBytes, so GetString
                    // reverses that to recover the encrypted text.
                    encripted = GetString(this._gameManager.GooglePlayServicesController.SaveData);
                }
                else
                {
                    encripted = ObscuredPrefs.GetString("Save01");
                    if (string.IsNullOrEmpty(encripted))
                        encripted = PlayerPrefs.GetString("Save01");
                }

                String decrypted = AES.Decrypt(encripted, string.Empty);
                JSON.Instance.Parameters.EnableAnonymousTypes = true;
                this.CurrentProgress = PlayerSaveItemModel.ParseJsonStringToSaveItemModel(decrypted);

                // Older or partial saves may lack Conditions. An empty dictionary is put in so the
                // condition methods and later saves can use it without null checks.
                if (this.CurrentProgress.Conditions == null)
                    this.CurrentProgress.Conditions = new Dictionary<string, bool>();


                // Time since the saved logout, measured on the local clock; RefreshPlayerEnergy
                // uses it below to account for the time away.
                TimeSpan timeBreak = DateTime.Now.Subtract(this.CurrentProgress.LogoutTs);

                // Position and Rotation are three-element lists in x, y, z order, written that way
                // by SaveProgress. Fewer elements would throw here.
                playerPosition.x = this.CurrentProgress.Position[0];
                playerPosition.y = this.CurrentProgress.Position[1];
                playerPosition.z = this.CurrentProgress.Position[2];

                player.transform.localEulerAngles = new Vector3(this.CurrentProgress.Rotation[0],
                    this.CurrentProgress.Rotation[1],
                    this.CurrentProgress.Rotation[2]);

                player.transform.localPosition = playerPosition;

                // Stats is indexed directly, so a save missing any of the six keys written by
                // SaveProgress fails at this point.
                player.Health = this.CurrentProgress.Stats["health"];
                player.Hunger = this.CurrentProgress.Stats["hunger"];
                player.Thirst = this.CurrentProgress.Stats["thirst"];

                player.Comfort = this.CurrentProgress.Stats["comfort"];
                player.Mood = this.CurrentProgress.Stats["mood"];
                player.Energy = this.CurrentProgress.Stats["energy"];

                // Must come before GetMaxInventorySlots below, which reads player.BackpackType to
                // decide how many saved slots to restore.
                player.BackpackType = (BackpackType) this.CurrentProgress.BackpackType;

                // Arriving by boat or portal overrides the saved position with the scene's arrival
                // marker. Each flag is cleared once used, so the override happens on a single load
                // only. Boat wins if both are set, and only that flag is cleared.
                if (PlayerPrefbsManager.IsTrue("from_boat"))
                {
                    var fromBoatPosition = GameObject.FindWithTag("FromBoatPostion");
                    if (fromBoatPosition != null)
                        player.transform.localPosition = fromBoatPosition.transform.localPosition;

                    PlayerPrefbsManager.SetFalse("from_boat");
                }
                else if (PlayerPrefbsManager.IsTrue("from_portal"))
                {
                    var fromPortalPosition = GameObject.FindWithTag("FromPortalPostion");
                    if (fromPortalPosition != null)
                        player.transform.localPosition = fromPortalPosition.transform.localPosition;

                    PlayerPrefbsManager.SetFalse("from_portal");
                }
               
                // Runs after position and stats are applied, so the time-away adjustment works on
                // the restored values; OnBed tells it whether the player logged out in bed.
                player.RefreshPlayerEnergy(timeBreak, this.CurrentProgress.OnBed);

                // The saved squares replace the construction manager's list before the map is
                // rebuilt, so the rebuild sees only saved buildings.
                if (this.CurrentProgress.ConstructionSquares != null)
                {
                    this._gameManager.ConstructionManager.ConstructionSquares =
                        this.CurrentProgress.ConstructionSquares;

                    this._gameManager.ConstructionManager.RebuildMapConstructions();
                }

                if (this.CurrentProgress.GroundItems != null)
                {
                    this._gameManager.GroundPlacedItemsController.PlaceSavedItems(this.CurrentProgress.GroundItems,
                        this._gameManager);
                }

                // Only indices below the current capacity are restored. A "Slot14" entry saved
                // with a Big backpack is ignored if the loaded backpack is Small (12 slots).
                var maxInventorySlots = this.GetMaxInventorySlots();

                for (int i = 0; i < maxInventorySlots; i++)
                {
                    if (this.CurrentProgress.PlayerInventory.ItemsInSlots.ContainsKey("Slot" + i))
                    {
                        // Keys follow SaveProgress's "Slot" + index form. An amount entry is
                        // required whenever an item entry exists, while a missing durability entry
                        // is passed as -1.
                        player.Inventory.Slots[i] =
                            ItemHolderFactory.GetItem(
                                this.CurrentProgress.PlayerInventory.ItemsInSlots["Slot" + i],
                                this.CurrentProgress.PlayerInventory.ItemsAmountInSlots["Slot" + i],
                                this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInSlots.ContainsKey("Slot" + i)
                                    ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInSlots["Slot" + i]
                                    : -1);
                    }
                }

                // Quick slots use the bare index as the key ("0", "1", …). The loop runs over the
                // live QuickSlots count, so saved entries beyond it are dropped. A null dictionary
                // from an old save is skipped.
                for (int i = 0; i < player.Inventory.QuickSlots.Count; i++)
                {
                    if (this.CurrentProgress.PlayerInventory.ItemsInQuickSlots != null &&
                        this.CurrentProgress.PlayerInventory.ItemsInQuickSlots.ContainsKey(i.ToString()))
                    {
                        player.Inventory.QuickSlots[i] =
                            ItemHolderFactory.GetItem(
                                this.CurrentProgress.PlayerInventory.ItemsInQuickSlots[i.ToString()],
                                this.CurrentProgress.PlayerInventory.ItemsAmountInQuickSlots[i.ToString()],
                                this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInQuickSlots.ContainsKey(
                                    i.ToString())
                                    ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInQuickSlots[i.ToString()]
                                    : -1);
                    }
                }

                // Each equipment slot is restored only if its key was saved; unsaved slots keep
                // whatever the player already had.
                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("hat"))
                {
                    player.Inventory.HatSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["hat"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["hat"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("hat")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["hat"]
                                : -1);
                }

                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("vest"))
                {
                    player.Inventory.VestSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["vest"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["vest"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("vest")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["vest"]
                                : -1);
                }

                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("pants"))
                {
                    player.Inventory.PantsSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["pants"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["pants"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("pants")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["pants"]
                                : -1);
                }

                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("boots"))
                {
                    player.Inventory.BootsSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["boots"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["boots"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("boots")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["boots"]
                                : -1);
                }

                // The UI panels are refreshed only after every slot is filled, so they show the
                // restored inventory rather than a partial one.
                player.QuickslotsPanel.SetInventory(player.Inventory);

                player.EquipmentPanel.UpdateView();

                player.MainHud.CraftPanel.AddLearnedItems(this.CurrentProgress.LearnedRecipes);

                // A cloud load also stores the day-cycle time locally, keeping PlayerPrefs
                // consistent with the save it just applied.
                if (fromCloud)
                {
                    PlayerPrefs.SetFloat("CurrentCycleTime", this.CurrentProgress.CurrentCycleTime);
                }

                // Any saved hour above 24 is treated as invalid and replaced by noon. For example,
                // 25.5 becomes 12 while 18.25 is kept as is.
                TOD_Sky.Instance.Cycle.Hour = this.CurrentProgress.CurrentCycleTime > 24f
                    ? 12f
                    : this.CurrentProgress.CurrentCycleTime;
            }
            else
            {
                // New-game kit, used only when no save source was found. The hour is set to noon
                // the same way an invalid saved hour is.
                player.Inventory.Add(ItemHolderFactory.GetItem("Bayonet", 1));
                player.Inventory.Add(ItemHolderFactory.GetItem("Bottled Water", 1));
                player.Inventory.Add(ItemHolderFactory.GetItem("CoffeePack", 1));
                TOD_Sky.Instance.Cycle.Hour = 12f;
            }

            // Cloud saves carry the craft state and progress counters that normally live only in
            // PlayerPrefs. They are copied there so the craft reads below and the next
            // SaveProgress pick them up. SaveProgress reads AmountHours back from the
            // "CurrentHouse" key, so both sides must keep that key pairing.
            if (fromCloud)
            {
                PlayerPrefs.SetString("StartCraftTime", this.CurrentProgress.StartCraftTime);
                PlayerPrefs.SetString("CurrentCraftItem", this.CurrentProgress.CurrentCraftItem);
                PlayerPrefs.SetInt("CurrentCraftItemAmount", this.CurrentProgress.CurrentCraftItemAmount);

                PlayerPrefs.SetInt("AmountDaysOnIslands", this.CurrentProgress.AmountDaysOnIslands);
                PlayerPrefs.SetInt("CurrentHouse", this.CurrentProgress.AmountHours);
                PlayerPrefs.SetInt("AmountKilledZombies", this.CurrentProgress.AmountKilledZombies);
                PlayerPrefs.SetInt("AmountFelledTrees", this.CurrentProgress.AmountFelledTrees);
                PlayerPrefs.SetInt("AmountRobbedIslands", this.CurrentProgress.AmountRobbedIslands);
                PlayerPrefs.SetInt("AmountMadeSteps", this.CurrentProgress.AmountMadeSteps);
                PlayerPrefs.SetInt("DiaryPortal", this.CurrentProgress.DiaryPortal);
                PlayerPrefs.SetInt("DiaryHelicopter", this.CurrentProgress.DiaryHelicopter);
                PlayerPrefs.SetInt("PortalOpened", this.CurrentProgress.PortalOpened);

                PlayerPrefs.SetInt("CloudSaveId", this.CurrentProgress.CloudSaveId);
            }

            // With no stored craft time, "now" is used. Save and load both format the date with
            // the current culture's default ToString, and DateTime.Parse relies on the same
            // culture to read it back.
            String craftTimeString =
                PlayerPrefs.GetString("StartCraftTime", DateTime.Now.ToString());

            player.StartCraftTime = DateTime.Parse(craftTimeString);

            // Empty item and amount 1 are the no-craft defaults when nothing was stored.
            player.CurrentCraftItem = PlayerPrefs.GetString("CurrentCraftItem", string.Empty);
            player.currentCraftItemAmount = PlayerPrefs.GetInt(
                "CurrentCraftItemAmount", 1);

            player.MainHud.CraftPanel.SetCraftCondition();


            // Loading always leaves the player out of construction mode.
            player.EnableConstructionMode(false);
        }

        private void AddTestItems(PlayerViewController player)
        {
        }


        /// <summary>
        /// Loader used on another player's island. It restores the player's own stats, inventory
        /// and settings from the local save only, with no server or cloud source. It does not
        /// rebuild the player's own buildings or ground items. It places the player at the island's
        /// start marker and then loads that island's structures through
        /// LoadAnotherPlayerIslandData.
        /// </summary>
        public void LoadingProgressOnEnemyIslands()
        {
            var player = this._gameManager.Player;
            Vector3 playerPosition = player.transform.localPosition;

            if (PlayerPrefs.HasKey("DrawDistance"))
            {
                var distance = 100f + PlayerPrefs.GetFloat("DrawDistance") * (1000f - 100f);
                var camera = player.GetComponentInChildren<Camera>();
                camera.farClipPlane = distance;
            }

            if (PlayerPrefs.HasKey("SoundVolume"))
            {
                var volume = PlayerPrefs.GetFloat("SoundVolume");
                var sound = GameObject.FindObjectOfType<AudioSource>();

                // Set volume only for ambient volume
                sound.volume *= volume;
            }

            if (PlayerPrefs.HasKey("ControlSensivity"))
            {
                var controlSensivity = PlayerPrefs.GetFloat("ControlSensivity");
                FpsControls controls = player.GetComponent<FpsControls>();
                controls.SensivityMult = controlSensivity;
            }

            // Same ObscuredPrefs-then-PlayerPrefs lookup as LoadProgress. There is no fromServer
            // or fromCloud path here.
            if (PlayerPrefs.HasKey("Save01") || ObscuredPrefs.HasKey("Save01"))
            {
                string encripted = ObscuredPrefs.GetString("Save01");
                if (string.IsNullOrEmpty(encripted))
                    encripted = PlayerPrefs.GetString("Save01");

                String decrypted = AES.Decrypt(encripted, string.Empty);
                JSON.Instance.Parameters.EnableAnonymousTypes = true;
                this.CurrentProgress = PlayerSaveItemModel.ParseJsonStringToSaveItemModel(decrypted);


                if (this.CurrentProgress.Conditions == null)
                    this.CurrentProgress.Conditions = new Dictionary<string, bool>();

                TimeSpan timeBreak = DateTime.Now.Subtract(this.CurrentProgress.LogoutTs);

                playerPosition.x = this.CurrentProgress.Position[0];
                playerPosition.y = this.CurrentProgress.Position[1];
                playerPosition.z = this.CurrentProgress.Position[2];

                player.transform.localEulerAngles = new Vector3(this.CurrentProgress.Rotation[0],
                    this.CurrentProgress.Rotation[1],
                    this.CurrentProgress.Rotation[2]);

                player.transform.localPosition = playerPosition;

                player.Health = this.CurrentProgress.Stats["health"];
                player.Hunger = this.CurrentProgress.Stats["hunger"];
                player.Thirst = this.CurrentProgress.Stats["thirst"];

                player.Comfort = this.CurrentProgress.Stats["comfort"];
                player.Mood = this.CurrentProgress.Stats["mood"];
                player.Energy = this.CurrentProgress.Stats["energy"];

                player.BackpackType = (BackpackType) this.CurrentProgress.BackpackType;

                // The saved home position is first applied above and then replaced by the island's
                // start marker, with a fixed yaw of 40 degrees. If the marker is absent, the saved
                // position stays.
                var islandStartPosition = GameObject.FindWithTag("AnotherIslandStartPosition");

                if (islandStartPosition != null)
                {
                    // The marker is matched in world space, while the boat and portal overrides
                    // below assign localPosition.
                    player.transform.position = islandStartPosition.transform.position;
                    player.transform.localRotation =
                        Quaternion.Euler(new Vector3(0f, 40f));
                }

                // Boat or portal arrival markers still take precedence over the start marker when
                // their flags are set, and each flag is cleared after use.
                if (PlayerPrefbsManager.IsTrue("from_boat"))
                {
                    var fromBoatPosition = GameObject.FindWithTag("FromBoatPostion");
                    if (fromBoatPosition != null)
                        player.transform.localPosition = fromBoatPosition.transform.localPosition;

                    PlayerPrefbsManager.SetFalse("from_boat");
                }
                else if (PlayerPrefbsManager.IsTrue("from_portal"))
                {
                    var fromPortalPosition = GameObject.FindWithTag("FromPortalPostion");
                    if (fromPortalPosition != null)
                        player.transform.localPosition = fromPortalPosition.transform.localPosition;

                    PlayerPrefbsManager.SetFalse("from_portal");
                }

                player.RefreshPlayerEnergy(timeBreak, this.CurrentProgress.OnBed);

                // Capacity comes from the backpack type assigned a few lines above, as in
                // LoadProgress.
                var maxInventorySlots = this.GetMaxInventorySlots();

                for (int i = 0; i < maxInventorySlots; i++)
                {
                    if (this.CurrentProgress.PlayerInventory.ItemsInSlots.ContainsKey("Slot" + i))
                    {
                        player.Inventory.Slots[i] =
                            ItemHolderFactory.GetItem(
                                this.CurrentProgress.PlayerInventory.ItemsInSlots["Slot" + i],
                                this.CurrentProgress.PlayerInventory.ItemsAmountInSlots["Slot" + i],
                                this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInSlots.ContainsKey("Slot" + i)
                                    ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInSlots["Slot" + i]
                                    : -1);
                    }
                }

                for (int i = 0; i < player.Inventory.QuickSlots.Count; i++)
                {
                    if (this.CurrentProgress.PlayerInventory.ItemsInQuickSlots != null &&
                        this.CurrentProgress.PlayerInventory.ItemsInQuickSlots.ContainsKey(i.ToString()))
                    {
                        player.Inventory.QuickSlots[i] =
                            ItemHolderFactory.GetItem(
                                this.CurrentProgress.PlayerInventory.ItemsInQuickSlots[i.ToString()],
                                this.CurrentProgress.PlayerInventory.ItemsAmountInQuickSlots[i.ToString()],
                                this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInQuickSlots.ContainsKey(
                                    i.ToString())
                                    ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInQuickSlots[i.ToString()]
                                    : -1);
                    }
                }

                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("hat"))
                {
                    player.Inventory.HatSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["hat"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["hat"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("hat")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["hat"]
                                : -1);
                }

                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("vest"))
                {
                    player.Inventory.VestSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["vest"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["vest"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("vest")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["vest"]
                                : -1);
                }

                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("pants"))
                {
                    player.Inventory.PantsSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["pants"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["pants"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("pants")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["pants"]
                                : -1);
                }

                if (this.CurrentProgress.PlayerInventory.ItemsInEquipSlots != null &&
                    this.CurrentProgress.PlayerInventory.ItemsInEquipSlots.ContainsKey("boots"))
                {
                    player.Inventory.BootsSlot =
                        ItemHolderFactory.GetItem(this.CurrentProgress.PlayerInventory.ItemsInEquipSlots["boots"],
                            this.CurrentProgress.PlayerInventory.ItemsAmountInEquipSlots["boots"],
                            this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots.ContainsKey("boots")
                                ? this.CurrentProgress.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["boots"]
                                : -1);
                }

                player.QuickslotsPanel.SetInventory(player.Inventory);

                player.EquipmentPanel.UpdateView();

                player.MainHud.CraftPanel.AddLearnedItems(this.CurrentProgress.LearnedRecipes);

                // Same rule as LoadProgress: a saved hour above 24 becomes noon.
                TOD_Sky.Instance.Cycle.Hour = this.CurrentProgress.CurrentCycleTime > 24f
                    ? 12f
                    : this.CurrentProgress.CurrentCycleTime;
            }
            else
            {
                // This fallback kit has no CoffeePack, unlike the one in LoadProgress.
                player.Inventory.Add(ItemHolderFactory.GetItem("Bayonet", 1));
                player.Inventory.Add(ItemHolderFactory.GetItem("Bottled Water", 1));
                TOD_Sky.Instance.Cycle.Hour = 12f;
            }


            String craftTimeString =
                PlayerPrefs.GetString("StartCraftTime", DateTime.Now.ToString());

            player.StartCraftTime = DateTime.Parse(craftTimeString);

            player.CurrentCraftItem = PlayerPrefs.GetString("CurrentCraftItem", string.Empty);
            player.currentCraftItemAmount = PlayerPrefs.GetInt(
                "CurrentCraftItemAmount", defaultValue: 1);

            player.MainHud.CraftPanel.SetCraftCondition();

            player.EnableConstructionMode(false);


            // Runs last, after the player is placed and the inventory restored, to fill the scene
            // with the visited island's own saved buildings and ground items.
            this.LoadAnotherPlayerIslandData();
        }

        /// <summary>
        /// Reads the encrypted "AnotherPlayerIslandSave" string, which uses the same format as the
        /// player's own save. Only its construction squares and ground items are used. An empty or
        /// missing entry leaves the island as the scene built it.
        /// </summary>
        private void LoadAnotherPlayerIslandData()
        {
            var data = PlayerPrefs.GetString("AnotherPlayerIslandSave", string.Empty);

            if (string.IsNullOrEmpty(data))
                return;

            String decrypted = AES.Decrypt(data, string.Empty);
            JSON.Instance.Parameters.EnableAnonymousTypes = true;
            var playerSave = PlayerSaveItemModel.ParseJsonStringToSaveItemModel(decrypted);

            // These squares replace the construction manager's list, so a later live-state
            // SaveProgress would serialize the island's buildings. SaveProgressOnEnemyIslands
            // avoids that by passing the stored home save.
            if (playerSave.ConstructionSquares != null)
            {
                this._gameManager.ConstructionManager.ConstructionSquares =
                    playerSave.ConstructionSquares;

                this._gameManager.ConstructionManager.RebuildMapConstructions();
            }

            if (playerSave.GroundItems != null)
            {
                // The extra true flag marks these items as belonging to the other island for
                // PlaceSavedItems.
                this._gameManager.GroundPlacedItemsController.PlaceSavedItems(playerSave.GroundItems,
                    this._gameManager, true);
            }
        }
        

        /// <summary>
        /// Builds a full save from the live player and writes it to PlayerPrefs and ObscuredPrefs,
        /// then to the cloud and database when asked. If playerSave is given, position, rotation,
        /// buildings and ground items come from it instead of the live scene. onOtherIsland keeps
        /// the last island name from playerSave rather than the current level.
        /// </summary>
        public void SaveProgress(bool onBed = false, bool saveToDatabase = false, PlayerSaveItemModel playerSave = null, bool toCloud = false, bool onOtherIsland = false)
        {
            // Player progress saving
            var player = this._gameManager.Player;
            Vector3 playerPosition = player.transform.localPosition;
            Vector3 playerEulerAngles = player.transform.localEulerAngles;
            // LogoutTs is stamped with local time. LoadProgress subtracts it from DateTime.Now to
            // get the time away.
            PlayerSaveItemModel saveItem = new PlayerSaveItemModel
            {
                OnBed = onBed,
                LogoutTs = DateTime.Now,
                Stats = new Dictionary<string, float>
                {
                    {"health", player.Health},
                    {"mood", player.Mood},
                    {"hunger", player.Hunger},
                    {"thirst", player.Thirst},
                    {"energy", player.Energy},
                    {"comfort", player.Comfort}
                },
                BackpackType = (int) player.BackpackType
            };

            // Used when saving away from home: the stored home position and buildings are kept so
            // the visited island's state does not overwrite them.
            if (playerSave != null)
            {
                // Save position from main file
                saveItem.Position = playerSave.Position;
                saveItem.Rotation = playerSave.Rotation;

                saveItem.ConstructionSquares = playerSave.ConstructionSquares;
                saveItem.GroundItems = playerSave.GroundItems;
            }
            else
            {
                // Three-element lists in x, y, z order, the shape both loaders index by position.
                saveItem.Position = new List<float> {playerPosition.x, playerPosition.y, playerPosition.z};

                saveItem.Rotation = new List<float>
                    {playerEulerAngles.x, playerEulerAngles.y, playerEulerAngles.z};

                // A null list in the construction manager is saved as an empty list, so the save
                // always has a non-null ConstructionSquares.
                var constructionSquares = new List<ConstructionSquare>();

                if (this._gameManager.ConstructionManager.ConstructionSquares != null)
                {
                    constructionSquares = this._gameManager.ConstructionManager.ConstructionSquares;
                }

                // Each square is prepared with its entry from SqToContrLink, so every square in
                // the list must have an entry there or the lookup throws.
                foreach (ConstructionSquare constructionSquare in constructionSquares)
                {
                    constructionSquare.PrepareToSave(this._gameManager.ConstructionManager
                        .SqToContrLink[constructionSquare]);
                }

                saveItem.ConstructionSquares = constructionSquares;
                
                // Ground items are taken from the live controller only in this branch; with
                // playerSave, the home list is reused.
                saveItem.GroundItems = this._gameManager.GroundPlacedItemsController.GetItemsToSerialize();
            }

            // A fresh inventory model is filled only for occupied slots. Empty slots leave no
            // keys, which is how the loaders know a slot is empty.
            saveItem.PlayerInventory = new InventorySaveModel();

            for (int i = 0; i < player.Inventory.Slots.Count; i++)
            {
                ItemHolder holder = player.Inventory.Slots[i];

                // Name, amount and durability share the "Slot" + index key, matching what the
                // loaders look up.
                if (holder != null)
                {
                    saveItem.PlayerInventory.ItemsInSlots["Slot" + i] = holder.Item.Name;
                    saveItem.PlayerInventory.ItemsAmountInSlots["Slot" + i] = holder.Amount;
                    saveItem.PlayerInventory.ItemsCurrentDurabilityInSlots["Slot" + i] = holder.Item.CurrentDurability;
                }
            }

            for (int i = 0; i < player.Inventory.QuickSlots.Count; i++)
            {
                ItemHolder holder = player.Inventory.QuickSlots[i];


                if (holder != null)
                {
                    saveItem.PlayerInventory.ItemsInQuickSlots[i.ToString()] = holder.Item.Name;
                    saveItem.PlayerInventory.ItemsAmountInQuickSlots[i.ToString()] = holder.Amount;
                    saveItem.PlayerInventory.ItemsCurrentDurabilityInQuickSlots[i.ToString()] =
                        holder.Item.CurrentDurability;
                }
            }

            // Each equipment slot writes its three entries under a fixed key ("hat", "vest",
            // "pants", "boots"), the same keys the loaders test with ContainsKey.
            if (player.Inventory.HatSlot != null)
            {
                saveItem.PlayerInventory.ItemsInEquipSlots["hat"] = player.Inventory.HatSlot.Item.Name;
                saveItem.PlayerInventory.ItemsAmountInEquipSlots["hat"] = player.Inventory.HatSlot.Amount;
                saveItem.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["hat"] =
                    player.Inventory.HatSlot.Item.CurrentDurability;
            }

            if (player.Inventory.VestSlot != null)
            {
                saveItem.PlayerInventory.ItemsInEquipSlots["vest"] = player.Inventory.VestSlot.Item.Name;
                saveItem.PlayerInventory.ItemsAmountInEquipSlots["vest"] = player.Inventory.VestSlot.Amount;
                saveItem.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["vest"] =
                    player.Inventory.VestSlot.Item.CurrentDurability;
            }

            if (player.Inventory.PantsSlot != null)
            {
                saveItem.PlayerInventory.ItemsInEquipSlots["pants"] = player.Inventory.PantsSlot.Item.Name;
                saveItem.PlayerInventory.ItemsAmountInEquipSlots["pants"] = player.Inventory.PantsSlot.Amount;
                saveItem.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["pants"] =
                    player.Inventory.PantsSlot.Item.CurrentDurability;
            }

            if (player.Inventory.BootsSlot != null)
            {
                saveItem.PlayerInventory.ItemsInEquipSlots["boots"] = player.Inventory.BootsSlot.Item.Name;
                saveItem.PlayerInventory.ItemsAmountInEquipSlots["boots"] = player.Inventory.BootsSlot.Amount;
                saveItem.PlayerInventory.ItemsCurrentDurabilityInEquipSlots["boots"] =
                    player.Inventory.BootsSlot.Item.CurrentDurability;
            }

            saveItem.CurrentCraft = new Dictionary<string, float> {{"MetalHatchet",
                                                                1415145.2345f}};

            // The loaded Conditions dictionary is assigned directly, not rebuilt, so conditions
            // set through SetConditionState since the last load are included. Without a loaded
            // save, an empty set is written.
            if (this.CurrentProgress != null && this.CurrentProgress.Conditions != null)
            {
                saveItem.Conditions = this.CurrentProgress.Conditions;
            }
            else
                saveItem.Conditions = new Dictionary<string, bool>();

            // Recipes from the last loaded save are kept, and those reported by the craft panel
            // are appended after them; no duplicate check is made here.
            saveItem.LearnedRecipes = new List<ItemBaseSaveModel>();

            if (this.CurrentProgress != null && this.CurrentProgress.LearnedRecipes != null)
                saveItem.LearnedRecipes.AddRange(this.CurrentProgress.LearnedRecipes);

            foreach (var learnedRecipe in player.MainHud.CraftPanel.GetLearnedRecipes())
            {
                saveItem.LearnedRecipes.Add(new ItemBaseSaveModel
                {
                    ItemName = learnedRecipe
                });
            }

            // Craft start time is stored as text in the current culture's format, which the
            // loaders parse back with DateTime.Parse.
            saveItem.StartCraftTime = player.StartCraftTime.ToString();
            saveItem.CurrentCraftItem = player.CurrentCraftItem;
            saveItem.CurrentCraftItemAmount = player.currentCraftItemAmount;
            saveItem.CurrentCycleTime = TOD_Sky.Instance.Cycle.Hour;

            // On the home island the current level name is recorded. Away from home the home
            // save's name is kept, and without a playerSave the name is left unset.
            if (!onOtherIsland)
                saveItem.LastIslandName = Application.loadedLevelName;
            else if (playerSave != null)
                saveItem.LastIslandName = playerSave.LastIslandName;

            // The progress counters live in PlayerPrefs during play and are copied into the save
            // here with 0 as the default; a cloud load copies them back.
            saveItem.AmountDaysOnIslands =
                PlayerPrefs.GetInt("AmountDaysOnIslands", 0);

            saveItem.AmountHours = PlayerPrefs.GetInt("CurrentHouse", 0);

            saveItem.AmountKilledZombies = PlayerPrefs.GetInt("AmountKilledZombies", 0);
            saveItem.AmountFelledTrees = PlayerPrefs.GetInt("AmountFelledTrees", 0);
            saveItem.AmountRobbedIslands = PlayerPrefs.GetInt("AmountRobbedIslands", 0);
            saveItem.AmountMadeSteps = PlayerPrefs.GetInt("AmountMadeSteps", 0);

            saveItem.DiaryPortal = PlayerPrefs.GetInt("DiaryPortal", 0);
            saveItem.DiaryHelicopter = PlayerPrefs.GetInt("DiaryHelicopter", 0);
            saveItem.PortalOpened = PlayerPrefs.GetInt("PortalOpened", 0);
            saveItem.CloudSaveId = PlayerPrefs.GetInt("CloudSaveId", 0);

            JSON.Instance.Parameters.EnableAnonymousTypes = true;
            // Save stuff
            var jsonString = JSON.Instance.ToJSON(saveItem);
            var encrypted = AES.Encrypt(jsonString, "<ENCRYPTION_KEY>");
            // The same ciphertext goes to both stores. The loaders read ObscuredPrefs first and
            // fall back to PlayerPrefs.
            PlayerPrefs.SetString("Save01", encrypted);
            ObscuredPrefs.SetString("Save01", encrypted);

            // Craft state, hour and last island are mirrored as plain PlayerPrefs keys. The
            // loaders read the craft keys from there rather than from the save, and
            // PlayerPrefs.Save then writes everything to disk.
            PlayerPrefs.SetString("StartCraftTime", saveItem.StartCraftTime);
            PlayerPrefs.SetString("CurrentCraftItem", saveItem.CurrentCraftItem);
            PlayerPrefs.SetInt("CurrentCraftItemAmount", saveItem.CurrentCraftItemAmount);
            PlayerPrefs.SetFloat("CurrentCycleTime", saveItem.CurrentCycleTime);
            PlayerPrefs.SetString("LastIsland", saveItem.LastIslandName);
            PlayerPrefs.Save();

            if (toCloud)
            {
                // The cloud gets the encrypted text as bytes from GetBytes, which GetString
                // reverses on a cloud load.
                this._gameManager.GooglePlayServicesController.SaveGame(GetBytes(encrypted));
            }

            if (saveToDatabase)
            {
                // The database copy is sent together with the current day count read from
                // PlayerPrefs.
                this._gameManager.DbManager.SaveProgress(PlayerPrefs.GetInt("AmountDaysOnIslands", 0),
                    encrypted);
            }
        }

        /// <summary>
        /// Saves while on another island. It reloads the stored home save into CurrentProgress and
        /// passes it to SaveProgress as playerSave with onOtherIsland set. Stats, inventory,
        /// recipes and conditions are refreshed, while home position, buildings, ground items and
        /// last island name stay as stored. It needs an existing local save to parse.
        /// </summary>
        public void SaveProgressOnEnemyIslands()
        {
            string encripted = ObscuredPrefs.GetString("Save01");
            if (string.IsNullOrEmpty(encripted))
                encripted = PlayerPrefs.GetString("Save01");

            String decrypted = AES.Decrypt(encripted, string.Empty);
            JSON.Instance.Parameters.EnableAnonymousTypes = true;
            this.CurrentProgress = PlayerSaveItemModel.ParseJsonStringToSaveItemModel(decrypted);

            // Ensures Conditions is non-null before SaveProgress copies it into the new save.
            if (this.CurrentProgress.Conditions == null)
                this.CurrentProgress.Conditions = new Dictionary<string, bool>();

            // Player progress saving
            this.SaveProgress(saveToDatabase: false, playerSave: this.CurrentProgress, toCloud: false,
                onOtherIsland: true);
        }


        /// <summary>
        /// Requires a loaded CurrentProgress with non-null Conditions, which every load path here
        /// ensures.
        /// </summary>
        public bool IsConditionExist(string condition)
        {
            return this.CurrentProgress.Conditions.ContainsKey(condition);
        }

        /// <summary>
        /// Unknown conditions read as false, so callers cannot tell a false entry from a missing
        /// one without IsConditionExist.
        /// </summary>
        public bool GetConditionState(string condition)
        {
            if (this.CurrentProgress.Conditions.ContainsKey(condition))
            {
                return this.CurrentProgress.Conditions[condition];
            }
            else
                return false;
        }

        /// <summary>
        /// Adds the key or overwrites it. The change is held in CurrentProgress and reaches storage
        /// only on the next SaveProgress.
        /// </summary>
        public void SetConditionState(string condition, bool state)
        {
            this.CurrentProgress.Conditions[condition] = state;
        }

        /// <summary>
        /// Copies the string's UTF-16 code units as raw memory, two bytes per char in the
        /// platform's byte order, with no text encoding. For example, a 5-char string gives 10
        /// bytes.
        /// </summary>
        public static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static string GetString(byte[] bytes)
        {
            // Reverses GetBytes by packing each byte pair back into one char. The input is
            // expected to have an even length, as GetBytes always produces.
            char[] chars = new char[bytes.Length / sizeof(char)];
            Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
