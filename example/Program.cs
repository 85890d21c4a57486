/*
 * Builds a playable scene by hand, lets GameManager find the player and load any saved progress,
 * then prints the player's state and saves it again. StartGame creates the player, ambient sound,
 * sky and tagged spawn points first and adds GameManager last, calling its Start directly. Main
 * and the tests both start the game through StartGame. Each call adds a fresh set of objects to
 * the scene.
 */
using System;
using System.Linq;
using Assets.Scripts.Controllers;
using UnityEngine;

namespace Example
{
    // Does Unity's part: loads the island, builds the objects the code looks for and starts GameManager;
    // then prints the player and saves as the game does.
    public static class Program
    {
        public static void Main()
        {
            var gameManager = StartGame();
            var player = gameManager.Player;
            var position = player.transform.localPosition;

            // A null CurrentProgress after Start is read as a new game; anything else as a loaded
            // save.
            Console.WriteLine(gameManager.SaveLoadManager.CurrentProgress == null ? "New game" : "Loaded save");
            Console.WriteLine($"Position: {position.x} {position.y} {position.z}");
            Console.WriteLine($"Health {player.Health}, hunger {player.Hunger}, thirst {player.Thirst}, " +
                              $"comfort {player.Comfort}, mood {player.Mood}, energy {player.Energy}");
            Console.WriteLine($"Backpack: {player.BackpackType}");
            // Empty main slots are null and are skipped, so only filled slots print, each as a
            // name and amount such as "Axe x1".
            Console.WriteLine("Inventory: " + string.Join(", ", player.Inventory.Slots.Where(s => s != null)
                .Select(s => $"{s.Item.Name} x{s.Amount}")));
            // Empty quick slots print "-" instead of being skipped, so each printed entry keeps
            // its slot's place.
            Console.WriteLine("Quick slots: " + string.Join(", ", player.Inventory.QuickSlots
                .Select(s => s == null ? "-" : s.Item.Name)));
            Console.WriteLine($"Sky hour: {TOD_Sky.Instance.Cycle.Hour}");

            gameManager.SaveLoadManager.SaveProgress();
            Console.WriteLine("Saved to " + System.IO.Path.GetFullPath("PlayerPrefs.json"));
        }

        public static GameManager StartGame()
        {
            Application.LoadLevel("Island");

            var player = new GameObject("Player");
            // The start position; the test for another player's island expects the saved position
            // to stay at these coordinates.
            player.transform.localPosition = new Vector3(10f, 2f, 10f);
            player.AddComponent<PlayerViewController>();
            player.AddComponent<FpsControls>();
            player.AddComponent<Camera>();

            new GameObject("Ambient").AddComponent<AudioSource>().volume = 0.8f;
            new GameObject("Sky").AddComponent<TOD_Sky>();

            // These tags must match the strings the arrival tests look up, misspellings included.
            AddSpawnPoint("FromBoatPostion", new Vector3(0f, 1f, 50f));
            AddSpawnPoint("FromPortalPostion", new Vector3(80f, 1f, 0f));
            AddSpawnPoint("AnotherIslandStartPosition", new Vector3(-40f, 1f, -40f));

            var gameManager = new GameObject("GameManager").AddComponent<GameManager>();
            // Start is called here rather than left to Unity, so the player built above is already
            // in the scene when GameManager looks for it, and progress is loaded before this
            // returns.
            gameManager.Start();
            return gameManager;
        }

        private static void AddSpawnPoint(string tag, Vector3 position)
        {
            var point = new GameObject(tag) { tag = tag };
            point.transform.localPosition = position;
        }
    }
}
