using UnityEngine;

namespace BravoNo {
    // Destroys its object once its particle system has no particles left, telling onDestroy first.
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemAutoDestroy : MonoBehaviour {
        public ParticleSystemEvent onDestroy = new ParticleSystemEvent();

        private ParticleSystem _particleSystem;

        void Start() {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        void Update() {
            if (!_particleSystem.IsAlive()) {
                onDestroy.Invoke(_particleSystem);
                Destroy(gameObject);
                // Destroy takes effect at the end of the frame, so disabling stops another Update
                // from invoking onDestroy twice.
                enabled = false;
            }
        }
    }
}
