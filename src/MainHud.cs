/*
 * Creates the craft panel for the player it is given.
 */
namespace Assets.Scripts.Controllers
{
    public class MainHud
    {
        public CraftPanel CraftPanel;

        public MainHud(PlayerViewController player)
        {
            this.CraftPanel = new CraftPanel(player);
        }
    }
}
