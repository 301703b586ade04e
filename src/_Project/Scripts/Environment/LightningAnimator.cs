/*
 * Flickers a directional light as lightning while this component is enabled. A coroutine waits 5
 * to 12 seconds, then sets the light to random intensities between its current value and double
 * that value for a random number of short flashes. It then restores the starting intensity and
 * repeats. Disabling the component stops the coroutine.
 */
using System.Collections;
using UnityEngine;

public class LightningAnimator : MonoBehaviour
{
    public Light directionalLight;

    public int flashRangeMin;

    public int flashRangeMax;

    private Coroutine _runningRoutine;

    private void OnEnable()
    {
        _runningRoutine = StartCoroutine(DelayAndFlash());
    }

    private void OnDisable()
    {
        if (_runningRoutine != null)
        {
            StopCoroutine(_runningRoutine);
        }
    }

    private IEnumerator DelayAndFlash()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(5f, 12f));

            float baseIntensity = directionalLight.intensity;
            // The integer Random.Range excludes its maximum, so flashRangeMin 2 and flashRangeMax
            // 5 give 2 to 4 flashes.
            int flashes = Random.Range(flashRangeMin, flashRangeMax);

            for (int i = 0; i < flashes; i++)
            {
                directionalLight.intensity = Random.Range(baseIntensity, baseIntensity * 2f);
                yield return new WaitForSeconds(Random.Range(0.1f, 0.15f));
            }

            directionalLight.intensity = baseIntensity;
        }
    }
}
