// Stand-in for Google Play Games saved games (a sign-in service, not rebuilt here): no sign-in,
// it keeps the last saved game's bytes in memory for as long as the process runs.
namespace Assets.Scripts.Controllers
{
    public class GooglePlayServicesController
    {
        private static byte[] _savedGame;

        public byte[] SaveData
        {
            get { return _savedGame; }
        }

        public void SaveGame(byte[] data)
        {
            _savedGame = data;
        }
    }
}
