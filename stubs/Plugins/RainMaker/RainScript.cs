// Stand-in for DigitalRuby RainMaker's BaseRainScript and RainScript2D (headless: no rain is drawn).
using UnityEngine;

namespace DigitalRuby.RainMaker
{
	public class BaseRainScript : MonoBehaviour
	{
		public Camera Camera;
	}

	public class RainScript2D : BaseRainScript { }
}
