/*
 * Carries only an item's name in a save; learned recipes use it, and ground items build on it.
 */
namespace Assets.Scripts.Models
{
    public class ItemBaseSaveModel
    {
        public string ItemName;
    }
}
