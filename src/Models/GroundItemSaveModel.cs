/*
 * Adds a stack amount and an x, y, z position list to a saved item name, for items lying on the
 * ground.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Models
{
    public class GroundItemSaveModel : ItemBaseSaveModel
    {
        public int Amount;
        public List<float> Position;
    }
}
