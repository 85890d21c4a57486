/*
 * Runs the whole save and load cycle through Program.StartGame and the game's SaveLoadManager, and
 * checks what a load puts back on the player, the scene and the prefs. Most tests save once,
 * change the stored save with RewriteSave or plant prefs, then start a fresh game to load it.
 * ReadSave and RewriteSave decrypt and re-encrypt the Save01 value so tests can read or plant
 * fields. Prefs are cleared per test, but the server and cloud saves are static and last for the
 * whole process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Controllers;
using Assets.Scripts.Models;
using Assets.Scripts.Models.FactoryManager;
using Assets.Scripts.Models.Items.Сlothing.Backpacks;
using Assets.Scripts.Models.MapConstructions;
using Assets.Scripts.WorkWithFiles;
using CodeStage.AntiCheat.ObscuredTypes;
using Example;
using fastJSON;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Every test starts the game as the example does, from empty prefs.
    public class SaveLoadManagerTests
    {
        public SaveLoadManagerTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test and each
            // one starts as a new game.
            PlayerPrefs.DeleteAll();
        }

        [Fact]
        public void Start_GameManagerFindsThePlayerAndLoadsTheProgress()
        {
            var gameManager = Program.StartGame();

            Assert.Same(UnityEngine.Object.FindObjectOfType<PlayerViewController>(), gameManager.Player);
            // A new game is expected to start with these three items in slot order; Names skips
            // the empty slots.
            Assert.Equal(new[] {"Bayonet", "Bottled Water", "CoffeePack"}, Names(gameManager.Player.Inventory.Slots));
        }

        [Fact]
        public void NewGame_GivesSkyHourTwelveCraftStateFromPrefsAndNoConstructionMode()
        {
            var craftTime = new DateTime(2026, 1, 2, 3, 4, 5);
            // Craft state is written to prefs before starting, because a new game is expected to
            // read it from there.
            PlayerPrefs.SetString("StartCraftTime", craftTime.ToString());
            PlayerPrefs.SetString("CurrentCraftItem", "Rope");
            PlayerPrefs.SetInt("CurrentCraftItemAmount", 3);

            var gameManager = Program.StartGame();
            var player = gameManager.Player;

            // A new game is expected to set the sky to hour 12.
            Assert.Equal(12f, TOD_Sky.Instance.Cycle.Hour);
            Assert.Equal(craftTime, player.StartCraftTime);
            Assert.Equal(3, player.currentCraftItemAmount);
            Assert.Equal("Rope", player.MainHud.CraftPanel.ShownCraftItem);

            // A second load is expected to turn construction mode off again.
            player.EnableConstructionMode(true);
            gameManager.SaveLoadManager.LoadProgress();
            Assert.False(player.ConstructionMode);
        }

        [Fact]
        public void Settings_AreAppliedByBothLoadMethods()
        {
            PlayerPrefs.SetFloat("DrawDistance", 0.5f);
            PlayerPrefs.SetFloat("SoundVolume", 0.5f);
            PlayerPrefs.SetFloat("ControlSensivity", 2.5f);
            var gameManager = Program.StartGame();
            var camera = gameManager.Player.GetComponent<Camera>();
            var sound = UnityEngine.Object.FindObjectOfType<AudioSource>();
            var controls = gameManager.Player.GetComponent<FpsControls>();

            // The values a load is expected to derive from the prefs set above.
            void AssertApplied()
            {
                Assert.Equal(550f, camera.farClipPlane);
                Assert.Equal(0.4f, sound.volume);
                Assert.Equal(2.5f, controls.SensivityMult);
            }

            AssertApplied();
            // Resetting to the example's starting values shows that the island-loading method
            // applies the settings too, not just the first load.
            camera.farClipPlane = 1000f;
            sound.volume = 0.8f;
            controls.SensivityMult = 1f;
            gameManager.SaveLoadManager.LoadingProgressOnEnemyIslands();
            AssertApplied();
        }

        [Fact]
        public void Save_WritesTheEncryptedSaveAndPrefs_AndALoadFallsBackToThePlainSave()
        {
            var gameManager = Program.StartGame();
            gameManager.Player.CurrentCraftItem = "Axe";
            gameManager.Player.currentCraftItemAmount = 2;
            TOD_Sky.Instance.Cycle.Hour = 18.5f;

            gameManager.SaveLoadManager.SaveProgress();

            var plain = PlayerPrefs.GetString("Save01");
            // The save is expected in both plain and obscured prefs, holding the same text.
            Assert.Equal(plain, ObscuredPrefs.GetString("Save01"));
            Assert.Equal("Island", ReadSave().LastIslandName);
            Assert.Equal("Island", PlayerPrefs.GetString("LastIsland"));
            Assert.Equal(18.5f, PlayerPrefs.GetFloat("CurrentCycleTime"));
            Assert.Equal("Axe", PlayerPrefs.GetString("CurrentCraftItem"));
            Assert.Equal(2, PlayerPrefs.GetInt("CurrentCraftItemAmount"));
            Assert.Equal(gameManager.Player.StartCraftTime.ToString(), PlayerPrefs.GetString("StartCraftTime"));

            // Only the plain copy is put back, so the load must fall back to it.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetString("Save01", plain);
            Assert.Equal("Island", Program.StartGame().SaveLoadManager.CurrentProgress.LastIslandName);
        }

        [Fact]
        public void Load_BringsBackThePlayerAsSaved()
        {
            var gameManager = Program.StartGame();
            var player = gameManager.Player;
            // Each saved field gets a distinct value so that a mix-up between fields shows.
            player.transform.localPosition = new Vector3(1f, 2f, 3f);
            player.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
            player.Health = 11f;
            player.Hunger = 22f;
            player.Thirst = 33f;
            player.Comfort = 44f;
            player.Mood = 55f;
            player.Energy = 66f;
            player.BackpackType = BackpackType.Medium;
            // Slot 13 is beyond the 12 slots a Small backpack loads, so it comes back only because
            // the backpack is set to Medium (16 slots) above.
            player.Inventory.Slots[13] = ItemHolderFactory.GetItem("Axe", 1, 40);
            // No durability is given, so -1 is expected back.
            player.Inventory.QuickSlots[2] = ItemHolderFactory.GetItem("Rope", 3);
            player.Inventory.HatSlot = ItemHolderFactory.GetItem("Cap", 1, 10);
            player.Inventory.VestSlot = ItemHolderFactory.GetItem("Vest", 1, 20);
            player.Inventory.PantsSlot = ItemHolderFactory.GetItem("Jeans", 1, 30);
            player.Inventory.BootsSlot = ItemHolderFactory.GetItem("Boots", 1, 50);
            player.CurrentCraftItem = "Axe";
            TOD_Sky.Instance.Cycle.Hour = 18.5f;
            gameManager.SaveLoadManager.SaveProgress();

            player = Program.StartGame().Player;

            Assert.Equal((1f, 2f, 3f), (player.transform.localPosition.x, player.transform.localPosition.y,
                player.transform.localPosition.z));
            Assert.Equal(90f, player.transform.localEulerAngles.y);
            Assert.Equal(new[] {11f, 22f, 33f, 44f, 55f, 66f},
                new[] {player.Health, player.Hunger, player.Thirst, player.Comfort, player.Mood, player.Energy});
            Assert.Equal(BackpackType.Medium, player.BackpackType);
            Assert.Equal(("Axe", 1, 40), Describe(player.Inventory.Slots[13]));
            Assert.Equal(("Rope", 3, -1), Describe(player.Inventory.QuickSlots[2]));
            // The quick slot panel must share the inventory's list, not a copy of it.
            Assert.Same(player.Inventory.QuickSlots, player.QuickslotsPanel.ShownSlots);
            Assert.Equal(new[] {("Cap", 1, 10), ("Vest", 1, 20), ("Jeans", 1, 30), ("Boots", 1, 50)},
                player.EquipmentPanel.ShownSlots.Select(Describe));
            Assert.Equal("Axe", player.MainHud.CraftPanel.ShownCraftItem);
            Assert.Equal(18.5f, TOD_Sky.Instance.Cycle.Hour);
        }

        [Fact]
        public void LearnedRecipes_StandOnceInTheSaveAfterLoadingAndSavingAgain()
        {
            // The first save creates Save01, so RewriteSave has something to decrypt and change.
            Program.StartGame().SaveLoadManager.SaveProgress();
            RewriteSave(save => save.LearnedRecipes = new List<ItemBaseSaveModel> {new ItemBaseSaveModel {ItemName = "Axe"}});

            var gameManager = Program.StartGame();
            Assert.Equal(new[] {"Axe"}, gameManager.Player.MainHud.CraftPanel.KnownRecipes);
            // Saving twice and then loading and saving once more would show any loaded recipe
            // being written again; each name is expected exactly once.
            gameManager.Player.MainHud.CraftPanel.NewRecipes.Add("Rope");
            gameManager.SaveLoadManager.SaveProgress();
            gameManager.SaveLoadManager.SaveProgress();
            Program.StartGame().SaveLoadManager.SaveProgress();

            Assert.Equal(new[] {"Axe", "Rope"}, ReadSave().LearnedRecipes.Select(recipe => recipe.ItemName));
        }

        [Fact]
        public void ConstructionsAndGroundItems_AreBuiltOnLoadAndSavedWhereTheyStand()
        {
            Program.StartGame().SaveLoadManager.SaveProgress();
            RewriteSave(save =>
            {
                save.ConstructionSquares = new List<ConstructionSquare>
                    {new ConstructionSquare {Name = "Wall", Position = new List<float> {1f, 0f, 1f}}};
                save.GroundItems = new List<GroundItemSaveModel> {GroundItem("Stone", 2f)};
            });

            var gameManager = Program.StartGame();
            // Single also checks that exactly one construction was built.
            var wall = gameManager.ConstructionManager.SqToContrLink.Values.Single();
            Assert.Equal((1f, 0f, 1f), (wall.transform.position.x, wall.transform.position.y, wall.transform.position.z));
            // The wall is moved, so the save must read the object's position rather than the
            // loaded one.
            wall.transform.position = new Vector3(5f, 0f, 5f);
            // Laid as another player's item (true), so the plank is expected to be left out of the
            // save.
            gameManager.GroundPlacedItemsController.PlaceSavedItems(
                new List<GroundItemSaveModel> {GroundItem("Plank", 9f)}, gameManager, true);
            gameManager.SaveLoadManager.SaveProgress();

            var saved = ReadSave();
            Assert.Equal(new[] {5f, 0f, 5f}, saved.ConstructionSquares.Single().Position);
            var stone = saved.GroundItems.Single();
            Assert.Equal(("Stone", 2), (stone.ItemName, stone.Amount));
            Assert.Equal(new[] {2f, 0f, 2f}, stone.Position);
        }

        [Theory]
        [InlineData("from_boat", "FromBoatPostion")]
        [InlineData("from_portal", "FromPortalPostion")]
        public void Arrival_PutsThePlayerAtTheTaggedPositionAndClearsThePref(string pref, string tag)
        {
            // Saving first means the next start loads a save before it handles the arrival flag.
            Program.StartGame().SaveLoadManager.SaveProgress();
            PlayerPrefs.SetInt(pref, 1);

            var player = Program.StartGame().Player;

            // The player should stand on the tagged spawn point, and the flag should be reset so
            // it does not fire again.
            Assert.Equal(GameObject.FindWithTag(tag).transform.localPosition, player.transform.localPosition);
            Assert.False(PlayerPrefbsManager.IsTrue(pref));
        }

        [Theory]
        [InlineData(true, 70f)]
        [InlineData(false, 20f)]
        public void Energy_IsRestoredByTheTimeAwayOnlyAfterABreakOnABed(bool onBed, float energy)
        {
            var gameManager = Program.StartGame();
            // Energy is lowered so that restoring it can be seen.
            gameManager.Player.Energy = 20f;
            gameManager.SaveLoadManager.SaveProgress(onBed: onBed);
            // Moving the logout time back four hours fakes the break: on a bed 20 + 4 × 12.5 = 70,
            // off a bed energy stays 20. The 0.1 tolerance covers the moments that pass between
            // save and load.
            RewriteSave(save => save.LogoutTs = save.LogoutTs.AddHours(-4));

            Assert.Equal(energy, Program.StartGame().Player.Energy, 0.1f);
        }

        [Theory]
        [InlineData(BackpackType.Small, 12)]
        [InlineData(BackpackType.Medium, 16)]
        [InlineData(BackpackType.Big, 20)]
        public void Backpack_SetsHowManySlotsLoad(BackpackType backpackType, int slots)
        {
            var gameManager = Program.StartGame();
            Assert.Equal(BackpackType.Small, gameManager.SaveLoadManager.GetBackpackType());
            gameManager.Player.BackpackType = backpackType;
            // All 20 slots are filled, so the count after loading shows how many slots the
            // backpack lets load.
            for (var i = 0; i < 20; i++)
                gameManager.Player.Inventory.Slots[i] = ItemHolderFactory.GetItem("Stone", 1);
            gameManager.SaveLoadManager.SaveProgress();

            gameManager = Program.StartGame();

            Assert.Equal(slots, gameManager.Player.Inventory.Slots.Count(slot => slot != null));
            Assert.Equal(backpackType, gameManager.SaveLoadManager.GetBackpackType());
        }

        [Fact]
        public void Server_KeepsTheSaveByPlayerSaveId()
        {
            // The server keeps the save under this id.
            PlayerPrefs.SetInt("PlayerSaveId", 7);
            var gameManager = Program.StartGame();
            gameManager.Player.Health = 42f;
            gameManager.Player.BackpackType = BackpackType.Big;
            gameManager.SaveLoadManager.SaveProgress(saveToDatabase: true);
            // Prefs are wiped but the server copy is static and survives; the id is set again so
            // the lookup finds it.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("PlayerSaveId", 7);

            gameManager = Program.StartGame();
            gameManager.SaveLoadManager.LoadProgress(fromServer: true);

            Assert.Equal(42f, gameManager.Player.Health);
            Assert.Equal(BackpackType.Big, gameManager.SaveLoadManager.GetBackpackType(fromServer: true));
        }

        [Fact]
        public void Cloud_BringsBackThePlayerAndTheCounters()
        {
            // Counters live in prefs and are expected to come back from the cloud save after the
            // wipe.
            PlayerPrefs.SetInt("AmountDaysOnIslands", 3);
            PlayerPrefs.SetInt("CurrentHouse", 7);
            PlayerPrefs.SetInt("AmountKilledZombies", 5);
            PlayerPrefs.SetInt("PortalOpened", 1);
            var gameManager = Program.StartGame();
            gameManager.Player.Health = 33f;
            gameManager.SaveLoadManager.SaveProgress(toCloud: true);
            PlayerPrefs.DeleteAll();

            gameManager = Program.StartGame();
            gameManager.SaveLoadManager.LoadProgress(fromCloud: true);

            Assert.Equal(33f, gameManager.Player.Health);
            Assert.Equal(new[] {3, 7, 5, 1}, new[] {"AmountDaysOnIslands", "CurrentHouse", "AmountKilledZombies", "PortalOpened"}
                .Select(key => PlayerPrefs.GetInt(key)));
        }

        [Fact]
        public void AnotherIsland_LoadsItsConstructionsAndSavesOnlyStatsAndInventory()
        {
            Program.StartGame().SaveLoadManager.SaveProgress();
            RewriteSave(save => save.ConstructionSquares = new List<ConstructionSquare>
                {new ConstructionSquare {Name = "Wall", Position = new List<float> {1f, 0f, 1f}}});
            var gameManager = Program.StartGame();
            var player = gameManager.Player;

            // With no other island's save in prefs, the player's own constructions are expected to
            // be built.
            gameManager.SaveLoadManager.LoadingProgressOnEnemyIslands();
            Assert.Equal("Wall", gameManager.ConstructionManager.SqToContrLink.Values.Single().name);

            // The tagged start point the player is expected to move to on another island.
            var start = new GameObject("Start") {tag = "AnotherIslandStartPosition"};
            start.transform.position = new Vector3(30f, 1f, 30f);
            var otherIsland = new PlayerSaveItemModel
            {
                ConstructionSquares = new List<ConstructionSquare>
                    {new ConstructionSquare {Name = "Tower", Position = new List<float> {7f, 0f, 7f}}},
                GroundItems = new List<GroundItemSaveModel> {GroundItem("Plank", 4f)}
            };
            // The other island's save is stored encrypted under its own key.
            PlayerPrefs.SetString("AnotherPlayerIslandSave", AES.Encrypt(JSON.Instance.ToJSON(otherIsland), string.Empty));
            gameManager.SaveLoadManager.LoadingProgressOnEnemyIslands();

            Assert.Equal(start.transform.position, player.transform.position);
            // Only the other island's tower should remain linked; the player's wall link is
            // dropped.
            Assert.Equal("Tower", gameManager.ConstructionManager.SqToContrLink.Values.Single().name);

            player.Health = 15f;
            player.Inventory.Slots[5] = ItemHolderFactory.GetItem("Plank", 1);
            // Only stats and inventory should be saved here, so the rest must stay as the earlier
            // save left it.
            gameManager.SaveLoadManager.SaveProgressOnEnemyIslands();

            var saved = ReadSave();
            // The saved position is the one from the earlier save, not the island start at 30, 1,
            // 30.
            Assert.Equal(new[] {10f, 2f, 10f}, saved.Position);
            Assert.Equal(15f, saved.Stats["health"]);
            Assert.Equal("Plank", saved.PlayerInventory.ItemsInSlots["Slot5"]);
            Assert.Equal("Wall", saved.ConstructionSquares.Single().Name);
            // The plank laid on the other island is not the player's own, so no ground items are
            // saved.
            Assert.Empty(saved.GroundItems);
            Assert.Equal("Island", saved.LastIslandName);
        }

        [Fact]
        public void Conditions_AreSetReadAndKeptInTheSave()
        {
            Program.StartGame().SaveLoadManager.SaveProgress();
            var saveLoadManager = Program.StartGame().SaveLoadManager;

            // An unknown condition is expected to read as false and not to exist.
            Assert.False(saveLoadManager.IsConditionExist("door"));
            Assert.False(saveLoadManager.GetConditionState("door"));
            saveLoadManager.SetConditionState("door", true);
            Assert.True(saveLoadManager.IsConditionExist("door"));
            saveLoadManager.SaveProgress();

            // A condition that was set is expected to survive saving and a fresh start.
            Assert.True(Program.StartGame().SaveLoadManager.GetConditionState("door"));
        }

        private static PlayerSaveItemModel ReadSave()
        {
            // Decrypts the stored Save01 text and parses it into a save model.
            return PlayerSaveItemModel.ParseJsonStringToSaveItemModel(
                AES.Decrypt(PlayerPrefs.GetString("Save01"), string.Empty));
        }

        /// <summary>
        /// Writes the changed save to both the plain and the obscured copy, so whichever one a load
        /// reads holds the change.
        /// </summary>
        private static void RewriteSave(Action<PlayerSaveItemModel> change)
        {
            var save = ReadSave();
            change(save);
            var encrypted = AES.Encrypt(JSON.Instance.ToJSON(save), "<ENCRYPTION_KEY>");
            PlayerPrefs.SetString("Save01", encrypted);
            ObscuredPrefs.SetString("Save01", encrypted);
        }

        private static GroundItemSaveModel GroundItem(string name, float place)
        {
            // The amount is always 2, and the position lies on the x = z line at the given place,
            // y 0.
            return new GroundItemSaveModel {ItemName = name, Amount = 2, Position = new List<float> {place, 0f, place}};
        }

        private static (string, int, int) Describe(ItemHolder holder)
        {
            // Throws on an empty (null) slot.
            return (holder.Item.Name, holder.Amount, holder.Item.CurrentDurability);
        }

        private static IEnumerable<string> Names(List<ItemHolder> slots)
        {
            // Skips empty slots, so only filled slots' names are listed, in slot order.
            return slots.Where(slot => slot != null).Select(slot => slot.Item.Name);
        }
    }
}
