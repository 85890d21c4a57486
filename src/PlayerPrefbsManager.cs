/*
 * Reads and clears integer flags in PlayerPrefs.
 */
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public static class PlayerPrefbsManager
    {
        public static bool IsTrue(string key)
        {
            // True only for a stored 1. A missing key reads as 0, so it is false.
            return PlayerPrefs.GetInt(key) == 1;
        }

        public static void SetFalse(string key)
        {
            PlayerPrefs.SetInt(key, 0);
        }
    }
}
