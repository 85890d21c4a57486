/*
 * Backpack sizes; the tests expect Small, Medium and Big to load 12, 16 and 20 main slots.
 */
namespace Assets.Scripts.Models.Items.Сlothing.Backpacks
{
    public enum BackpackType
    {
        Small,
        Medium,
        Big
    }
}
