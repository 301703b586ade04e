// Stand-in for Unity's ParticleSystem (state only, no particles): modules write through to the system,
// isPlaying follows Play/Stop.
using System;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		[SerializeField] MinMaxCurve _startSpeed = 5f, _startSize = 1f, _startRotationZ = 0f, _rateOverTime = 10f, _velocityX = 0f, _velocityY = 0f;
		[SerializeField] MinMaxGradient _startColor = Color.white;
		[SerializeField] int _maxParticles = 1000;
		[SerializeField] ParticleSystemSimulationSpace _simulationSpace;
		[SerializeField] Vector3 _shapeScale = Vector3.one, _shapeRotation;
		[NonSerialized] bool _playing;

		[NonSerialized] bool _paused;
		public bool isPlaying => _playing;
		public MainModule main => new MainModule(this);
		public EmissionModule emission => new EmissionModule(this);
		public ShapeModule shape => new ShapeModule(this);
		public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);

		public bool isPaused => _paused;
		public void Play() { _playing = true; _paused = false; }
		public void Stop() { _playing = false; _paused = false; }
		public void Pause() { _paused = _playing || _paused; _playing = false; }
		// Nothing is emitted here: the system is alive while it plays or is paused.
		public bool IsAlive() => _playing || _paused;
		/// <summary>
		/// Clearing does nothing in this stub, since it holds no particles, while Unity removes
		/// every particle that is alive; IsAlive and isPlaying keep their state.
		/// </summary>
		public void Clear() { }
		/// <summary>
		/// Simulating does nothing here, and the time passed is ignored, while Unity advances the
		/// particle simulation by that time.
		/// </summary>
		public void Simulate(float t) { }

		public struct MainModule
		{
			readonly ParticleSystem _ps;
			internal MainModule(ParticleSystem ps) => _ps = ps;

			public MinMaxCurve startSpeed { get => _ps._startSpeed; set => _ps._startSpeed = value; }
			public MinMaxCurve startSize { get => _ps._startSize; set => _ps._startSize = value; }
			public MinMaxCurve startRotationZ { get => _ps._startRotationZ; set => _ps._startRotationZ = value; }
			public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value; }
			public int maxParticles { get => _ps._maxParticles; set => _ps._maxParticles = value; }
			public ParticleSystemSimulationSpace simulationSpace { get => _ps._simulationSpace; set => _ps._simulationSpace = value; }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem _ps;
			internal EmissionModule(ParticleSystem ps) => _ps = ps;

			public MinMaxCurve rateOverTime { get => _ps._rateOverTime; set => _ps._rateOverTime = value; }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem _ps;
			internal ShapeModule(ParticleSystem ps) => _ps = ps;

			public Vector3 scale { get => _ps._shapeScale; set => _ps._shapeScale = value; }
			public Vector3 rotation { get => _ps._shapeRotation; set => _ps._shapeRotation = value; }
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem _ps;
			internal VelocityOverLifetimeModule(ParticleSystem ps) => _ps = ps;

			public MinMaxCurve x { get => _ps._velocityX; set => _ps._velocityX = value; }
			public MinMaxCurve y { get => _ps._velocityY; set => _ps._velocityY = value; }
		}

		[Serializable]
		public struct MinMaxCurve
		{
			[SerializeField] float _constant;

			public MinMaxCurve(float constant) => _constant = constant;
			// Two constants (no particles here): constant reads the max, as in Unity.
			public MinMaxCurve(float min, float max) => _constant = max;
			public float constant { get => _constant; set => _constant = value; }
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		[Serializable]
		public struct MinMaxGradient
		{
			[SerializeField] Color _color;

			public MinMaxGradient(Color color) => _color = color;
			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
		[SerializeField] Material _trailMaterial;
		public Material trailMaterial { get => _trailMaterial; set => _trailMaterial = value; }
	}

	public enum ParticleSystemSimulationSpace
	{
		Local,
		World,
	}
}
