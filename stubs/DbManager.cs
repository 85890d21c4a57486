// Stand-in for the game's online save server, which can't be had here: it keeps each save in memory
// under the player's PlayerSaveId for as long as the process runs.
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public class DbManager
    {
        private static readonly Dictionary<int, string> Saves = new Dictionary<int, string>();

        public void SaveProgress(int amountDaysOnIslands, string save)
        {
            Saves[PlayerPrefs.GetInt("PlayerSaveId")] = save;
        }

        public string GetSaveById(int id)
        {
            return Saves[id];
        }
    }
}
