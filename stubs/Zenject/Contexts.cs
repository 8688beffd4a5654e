// Stand-in for Zenject's MonoInstaller and SceneContext (the library can't be had here). When the SceneContext wakes
// (Awake: at AddComponent on an active object, or when its inactive object is activated, so the installers can be set
// first) it makes its container, binds itself and the container, runs its installers' InstallBindings,
// then injects every live MonoBehaviour (active or not) found through the engine stand-in.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        internal DiContainer container;

        protected DiContainer Container => container;

        public abstract void InstallBindings();
    }

    public class SceneContext : MonoBehaviour
    {
        [SerializeField] private List<MonoInstaller> monoInstallers = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        public IEnumerable<MonoInstaller> Installers
        {
            get => monoInstallers;
            set => monoInstallers = new List<MonoInstaller>(value);
        }

        private void Awake()
        {
            Container = new DiContainer();
            Container.BindInstance(this);
            foreach (var installer in monoInstallers)
            {
                installer.container = Container;
                installer.InstallBindings();
            }
            foreach (var behaviour in FindObjectsOfType<MonoBehaviour>(true))
            {
                if (!(behaviour is MonoInstaller))
                {
                    Container.Inject(behaviour);
                }
            }
        }
    }
}
