/*
 * Describes a saved construction by name and x, y, z position.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Models.MapConstructions
{
    public class ConstructionSquare
    {
        public string Name;
        public List<float> Position;

        /// <summary>
        /// Replaces the stored position with the construction's current world position.
        /// </summary>
        public void PrepareToSave(GameObject construction)
        {
            var position = construction.transform.position;
            this.Position = new List<float> {position.x, position.y, position.z};
        }
    }
}
