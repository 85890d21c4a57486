/*
 * Lays saved ground items into the scene as named objects at their saved positions. It remembers
 * only the player's own items, and turns them back into save models using wherever each object now
 * stands.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public class GroundPlacedItemsController
    {
        // The player's own items on the ground; another player's are laid but not kept.
        private readonly Dictionary<GameObject, GroundItemSaveModel> _ownItems =
            new Dictionary<GameObject, GroundItemSaveModel>();

        /// <summary>
        /// A null list throws. Each item's Position must hold x, y and z.
        /// </summary>
        public void PlaceSavedItems(List<GroundItemSaveModel> items, GameManager gameManager,
            bool anotherPlayersIsland = false)
        {
            foreach (var item in items)
            {
                var placed = new GameObject(item.ItemName);
                placed.transform.position = new Vector3(item.Position[0], item.Position[1], item.Position[2]);

                // Items laid for another player's island are placed but never saved.
                if (!anotherPlayersIsland)
                    this._ownItems[placed] = item;
            }
        }

        /// <summary>
        /// Name and amount come from the loaded model, but the position is read from the object, so
        /// an item that was moved saves where it is now.
        /// </summary>
        public List<GroundItemSaveModel> GetItemsToSerialize()
        {
            return this._ownItems.Select(pair => new GroundItemSaveModel
            {
                ItemName = pair.Value.ItemName,
                Amount = pair.Value.Amount,
                Position = new List<float>
                    {pair.Key.transform.position.x, pair.Key.transform.position.y, pair.Key.transform.position.z}
            }).ToList();
        }
    }
}
