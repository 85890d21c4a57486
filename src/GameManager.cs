/*
 * Wires up one game session. Start finds the player in the scene, creates the helper objects, adds
 * SaveLoadManager to this object, hands it this manager and then loads progress.
 */
using UnityEngine;

namespace Assets.Scripts.Controllers
{
    public class GameManager : MonoBehaviour
    {
        public PlayerViewController Player;
        public DbManager DbManager;
        public GooglePlayServicesController GooglePlayServicesController;
        public ConstructionManager ConstructionManager;
        public GroundPlacedItemsController GroundPlacedItemsController;
        public SaveLoadManager SaveLoadManager;

        public void Start()
        {
            // The player object must already be in the scene, or Player stays null.
            this.Player = FindObjectOfType<PlayerViewController>();
            this.DbManager = new DbManager();
            this.GooglePlayServicesController = new GooglePlayServicesController();
            this.ConstructionManager = new ConstructionManager();
            this.GroundPlacedItemsController = new GroundPlacedItemsController();
            // SaveLoadManager is a component, so it is added to this game object rather than
            // created with new.
            this.SaveLoadManager = this.gameObject.AddComponent<SaveLoadManager>();

            // Init comes after every field is set and before LoadProgress, so the manager it
            // receives is complete when loading starts.
            this.SaveLoadManager.Init(this);
            this.SaveLoadManager.LoadProgress();
        }
    }
}
