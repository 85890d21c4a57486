/*
 * Holds the player's craft state for display: recipes known from a load, recipes learned since,
 * and the item now being crafted. The save takes its recipe list from GetLearnedRecipes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models;

namespace Assets.Scripts.Controllers
{
    public class CraftPanel
    {
        private readonly PlayerViewController _player;

        /// <summary>
        /// Filled by AddLearnedItems from a loaded save.
        /// </summary>
        public List<string> KnownRecipes = new List<string>();

        // Learned since loading: the loaded ones come back through the save's own list.
        public List<string> NewRecipes = new List<string>();

        public string ShownCraftItem;

        public CraftPanel(PlayerViewController player)
        {
            this._player = player;
        }

        public void AddLearnedItems(List<ItemBaseSaveModel> recipes)
        {
            // Appends every loaded recipe name; duplicates are kept, and a null list throws.
            this.KnownRecipes.AddRange(recipes.Select(recipe => recipe.ItemName));
        }

        public List<string> GetLearnedRecipes()
        {
            return this.NewRecipes;
        }

        // The player's current craft, or none.
        public void SetCraftCondition()
        {
            // An empty item name counts as no craft, the same as null.
            this.ShownCraftItem = string.IsNullOrEmpty(this._player.CurrentCraftItem)
                ? null
                : this._player.CurrentCraftItem;
        }
    }
}
