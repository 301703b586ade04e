/*
 * Applies one of four weather presets to the directional light on this object, at Start or
 * whenever UpdateWeather is called after changing type. Default, Sunny and Cloudy all start from
 * the default setup: remove rain, ensure a dust effect, turn lightning off, then set light
 * intensity and color. Rainy creates a rain effect bound to the main camera, removes dust, enables
 * the lightning animator and dims the light. The rain and dust instances are created as children
 * and kept until another preset removes them.
 */
using DigitalRuby.RainMaker;
using BravoNo;
using UnityEngine;

public class WeatherManager : MonoBehaviour
{
    public WeatherManager.Type type;

    public GameObject rainPrefab;

    public GameObject dustPrefab;

    private Light _directionalLight;

    public Light directionalLight
    {
        get
        {
            if (_directionalLight == null)
            {
                _directionalLight = GetComponent<Light>();
            }
            return _directionalLight;
        }
    }

    private LightningAnimator _lightningAnimator;

    public LightningAnimator lightningAnimator
    {
        get
        {
            if (_lightningAnimator == null)
            {
                _lightningAnimator = GetComponent<LightningAnimator>();
            }
            return _lightningAnimator;
        }
    }

    private void Start()
    {
        UpdateWeather();
    }

    public void UpdateWeather()
    {
        switch (type)
        {
            case WeatherManager.Type.Default:
                MakeDefault();
                break;
            case WeatherManager.Type.Sunny:
                MakeSunny();
                break;
            case WeatherManager.Type.Cloudy:
                MakeCloudy();
                break;
            case WeatherManager.Type.Rainy:
                MakeRainy();
                break;
        }
    }

    private void MakeDefault()
    {
        DestroyRain();
        CreateDust();

        // Disabling the animator stops its flash coroutine through OnDisable.
        lightningAnimator.enabled = false;

        directionalLight.intensity = 0.9f;
        directionalLight.color = "DDDDDAFF".FromHexString();
    }

    private void MakeSunny()
    {
        // Starting from Default means switching away from Rainy removes rain and stops lightning.
        MakeDefault();

        directionalLight.intensity = 1.18f;
        directionalLight.color = "F2F2E5FF".FromHexString();
    }

    private void MakeCloudy()
    {
        MakeDefault();

        // Cloudy only dims the light and keeps Default's color.
        directionalLight.intensity = 0.7f;
    }

    private void MakeRainy()
    {
        CreateRain();
        DestroyDust();

        // Enabling the animator starts the flash coroutine through its OnEnable.
        lightningAnimator.enabled = true;

        // The color is not set here, so it keeps whatever the previous preset left.
        directionalLight.intensity = 0.6f;
    }

    private RainScript2D _rain;

    private void CreateRain()
    {
        // An existing rain instance is reused, and only its enabled flag is reset.
        if (_rain == null)
        {
            _rain = Instantiate(rainPrefab, Vector3.zero, Quaternion.identity, transform).GetComponent<RainScript2D>();
            _rain.Camera = Camera.main;
        }

        _rain.enabled = true;
    }

    private void DestroyRain()
    {
        if (_rain != null)
        {
            // The whole instance is destroyed, so the next CreateRain makes a fresh one.
            Destroy(_rain.gameObject);
            _rain = null;
        }
    }


    private GameObject _dust;

    private void CreateDust()
    {
        if (_dust == null)
        {
            _dust = Instantiate(dustPrefab, Vector3.zero, Quaternion.identity, transform);
        } 
    }

    private void DestroyDust()
    {
        if (_dust != null)
        {
            Destroy(_dust);
            _dust = null;
        }
    }

    public enum Type
    {
        Default,
        Sunny,
        Cloudy,
        Rainy
    }
}
