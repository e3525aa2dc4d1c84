// Small working replacement for Zenject: installers and the scene context that runs them and injects the scene.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        protected DiContainer Container { get; private set; }

        public virtual void InstallBindings()
        {
        }

        internal void Install(DiContainer container)
        {
            Container = container;
            InstallBindings();
        }
    }

    /// <summary>
    /// Awakes before every other behaviour: runs the installers in order, then injects the queued
    /// objects and then every MonoBehaviour of its scene (inactive too), each once.
    /// </summary>
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers { get; set; } = new List<MonoInstaller>();

        public DiContainer Container { get; private set; }

        private void Awake()
        {
            Container = new DiContainer();
            foreach (var installer in Installers)
            {
                if (installer != null)
                {
                    installer.Install(Container);
                }
            }
            var targets = new List<object>(Container.queued);
            foreach (var root in gameObject.scene.GetRootGameObjects())
            {
                targets.AddRange(root.GetComponentsInChildren<MonoBehaviour>(true));
            }
            var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var target in targets)
            {
                if ((object)target != null && done.Add(target))
                {
                    Container.Inject(target);
                }
            }
        }
    }
}
