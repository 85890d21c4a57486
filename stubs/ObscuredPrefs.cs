// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs (not served here): only the members the game's code calls.
// Values are kept obscured in PlayerPrefs under keys of its own, so they never overwrite a plain PlayerPrefs key.
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        private const byte Mask = 0x5A;

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(ObscuredKey(key));
        }

        public static string GetString(string key)
        {
            var obscured = PlayerPrefs.GetString(ObscuredKey(key));
            return Encoding.UTF8.GetString(Flip(Convert.FromBase64String(obscured)));
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(ObscuredKey(key), Convert.ToBase64String(Flip(Encoding.UTF8.GetBytes(value))));
        }

        private static string ObscuredKey(string key)
        {
            return Convert.ToBase64String(Flip(Encoding.UTF8.GetBytes(key)));
        }

        private static byte[] Flip(byte[] bytes)
        {
            return bytes.Select(b => (byte) (b ^ Mask)).ToArray();
        }
    }
}
