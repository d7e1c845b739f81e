/*
 * Takes SfxPlayer by constructor injection and, when VContainer calls this IInitializable's
 * Initialize hook, calls the player's own Initialize method.
 */
using _Scripts.Managers;
using VContainer;
using VContainer.Unity;

namespace DefaultNamespace
{
    public class Bootstrap : IInitializable
    {
        private readonly SfxPlayer _sfxPlayer;

        [Inject]
        public Bootstrap(SfxPlayer sfxPlayer)
        {
            _sfxPlayer = sfxPlayer;
        }

        public void Initialize()
        {
            _sfxPlayer.Initialize();
        }
    }
}
