/*
 * Builds the VContainer dependency graph for this scene. Scene objects and configs assigned in the
 * Inspector are registered as components, and the upgrade database is registered as a ready
 * instance. Plain service classes are registered as singletons that the container constructs
 * itself. Bootstrap is registered as an entry point, which the container drives after it is built.
 */
using _Scripts.Managers;
using _Scripts.Scriptable_Objects.Configs;
using _Scripts.UI;
using Unity.Cinemachine;
using UnityEngine;
using VContainer;
using VContainer.Unity;


namespace DefaultNamespace
{
    public class GameLifetimeScope : LifetimeScope
    {
        /// <summary>
        /// Each field must be assigned in the Inspector, because RegisterComponent hands these
        /// exact objects to the container.
        /// </summary>
        [SerializeField] private DrillController _drillController;
        [SerializeField] private BlockGenerator _blockGenerator;
        [SerializeField] private DepthTracker _depthTracker;
        [SerializeField] private SparkSystem _sparkSystem;
        [SerializeField] private CinemachineImpulseSource _impulseSource;
        [SerializeField] private CinemachineCamera _camera;
        [SerializeField] private SceneTransitionView _sceneTransitionView;
        [SerializeField] private SfxConfig _sfxConfig;
        [SerializeField] private UpgradeDatabase _upgradeDatabase;

        protected override void Configure(IContainerBuilder builder)
        {
          
         
            builder.RegisterComponent(_drillController);
            builder.RegisterComponent(_blockGenerator);
            builder.RegisterComponent(_depthTracker);
            builder.RegisterComponent(_sparkSystem);
            builder.RegisterComponent(_impulseSource);
            builder.RegisterComponent(_camera);
            builder.RegisterComponent(_sceneTransitionView);
            builder.RegisterComponent(_sfxConfig);
            
            builder.RegisterInstance<UpgradeDatabase>(_upgradeDatabase);
            builder.Register<SfxPlayer>(Lifetime.Singleton);
            builder.Register<UpgradeService>(Lifetime.Singleton);
            builder.Register<CameraShaker>(Lifetime.Singleton);
            // With AsSelf and AsImplementedInterfaces, the same singleton resolves by its class or
            // by any interface it implements.
            builder.Register<CurrencyService>(Lifetime.Singleton).AsSelf().AsImplementedInterfaces();
            builder.Register<RunTimer>(Lifetime.Singleton).AsSelf().AsImplementedInterfaces();
            // Entry-point registration makes VContainer invoke whichever lifecycle interfaces
            // Bootstrap implements, and AsSelf also exposes it by class.
            builder.RegisterEntryPoint<Bootstrap>(Lifetime.Singleton).AsSelf();
           
        }
    }
}
