/*
 * Turns saved construction squares into scene objects, each named after its square and placed at
 * the square's stored position. The square-to-object links let a later save read each object's
 * current position back into its square.
 */
using System.Collections.Generic;
using Assets.Scripts.Models.MapConstructions;
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public class ConstructionManager
    {
        public List<ConstructionSquare> ConstructionSquares;
        public Dictionary<ConstructionSquare, GameObject> SqToContrLink = new Dictionary<ConstructionSquare, GameObject>();

        /// <summary>
        /// ConstructionSquares must be set before this is called, because a null list throws in the
        /// loop.
        /// </summary>
        public void RebuildMapConstructions()
        {
            // Links from an earlier rebuild are dropped first, so the map holds only the squares
            // of the latest list.
            this.SqToContrLink.Clear();

            foreach (var square in this.ConstructionSquares)
            {
                var construction = new GameObject(square.Name);
                // Each square's Position must hold at least three floats, used as x, y and z.
                construction.transform.position = new Vector3(square.Position[0], square.Position[1], square.Position[2]);
                // The key is the square object itself, so a square listed twice keeps only the
                // object built last.
                this.SqToContrLink[square] = construction;
            }
        }
    }
}
