/*
 * Holds the look sensitivity multiplier, 1 by default; the settings test expects a load to set it
 * from the "ControlSensivity" pref.
 */
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public class FpsControls : MonoBehaviour
    {
        public float SensivityMult = 1f;
    }
}
