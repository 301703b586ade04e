/*
 * Shows a floating text bubble over a level entity. The extension methods load a prefab from
 * Resources, place it as a child of the entity, start an up-down bounce and set the text.
 * DisplayMessage sizes the bubble to the rebuilt text layout plus padding and fades it in.
 * FadeOutAfterDelay fades the text and background out in unscaled time, then runs a completion
 * callback. Each coroutine handle is kept so that a new call stops the previous animation first,
 * and the lazy properties find the Text and Background children by name on first use.
 */
using System.Collections;
using BravoNo;
using BravoNo.UI;
using UnityEngine;
using UnityEngine.UI;

public class EntityMessageDisplay : MonoBehaviour
{
    public float textPadding = 0.15f;

    public float fadeInDuration = 0.2f;

    public float fadeOutDuration = 0.2f;

    private Text _text;

    /// <summary>
    /// Resolved from the child named "Text" on first access, then cached.
    /// </summary>
    public Text text
    {
        get
        {
            if (_text == null)
            {
                _text = transform.Find("Text").GetComponent<Text>();
            }
            return _text;
        }
    }

    private Image _background;

    public Image background
    {
        get
        {
            if (_background == null)
            {
                _background = transform.Find("Background").GetComponent<Image>();
            }
            return _background;
        }
    }

    private RectTransform _rectTransform;

    public RectTransform rectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    private Canvas _canvas;

    public Canvas canvas
    {
        get
        {
            if (_canvas == null)
            {
                _canvas = GetComponentInParent<Canvas>();
            }
            return _canvas;
        }
    }

    public void DisplayMessage(string message, Color? color = null)
    {
        // A new message cancels a pending fade-out, so an earlier timer can't hide the fresh text.
        if (_fadeOutCoroutine != null)
        {
            StopCoroutine(_fadeOutCoroutine);
            _fadeOutCoroutine = null;
        }

        // With no color given, the palette's alt text color is used. If the palette is missing
        // too, GetValueOrDefault below yields default Color, which is transparent black (0,0,0,0).
        color ??= AppInitializer.ColorPalette?.altTextColor;

        text.text = message;
        text.color = color.GetValueOrDefault();

        // The true flag ignores time scale, so fades still run while the game is paused; the
        // realtime waits in the fade-out follow the same rule.
        text.CrossFadeAlpha(1f, fadeInDuration, true);
        background.CrossFadeAlpha(1f, fadeInDuration, true);

        RectTransform textRectTransform = text.GetComponent<RectTransform>();
        // Forces the layout now so that sizeDelta reflects the new string; without it, the size of
        // the previous message would be read.
        LayoutRebuilder.ForceRebuildLayoutImmediate(textRectTransform);

        // Calculate the scaled size of the text
        float scaledWidth = textRectTransform.sizeDelta.x * textRectTransform.localScale.x;
        // Example: a sizeDelta of 200 × 50 at scale 0.01 gives 2 × 0.5, and padding 0.15 makes the
        // bubble 2.15 × 0.65.
        float scaledHeight = textRectTransform.sizeDelta.y * textRectTransform.localScale.y;

        // Add padding and apply size to the display
        rectTransform.sizeDelta = new Vector2(scaledWidth + textPadding, scaledHeight + textPadding);
    }

    private Coroutine _bounceCoroutine;

    public void Bounce(Vector2 min, Vector2 max)
    {
        if (_bounceCoroutine != null)
        {
            StopCoroutine(_bounceCoroutine);
        }

        // Each easer runs for 30 frames. The first moves from max to min and the second mirrors it
        // back from min to max.
        int framesPerBounce = 30;

        VectorEaser ease = new VectorEaser(max, min, framesPerBounce, EaseFunction.SineInOut);
        VectorEaser reverseEase = new VectorEaser(min, max, framesPerBounce, EaseFunction.SineInOut);

        _bounceCoroutine = StartCoroutine(VectorEaser.AnimateLoopRoutine(ease, reverseEase, transform, SetLocalPosition));

        // Local function passed to the routine as the setter. It writes localPosition, so min and
        // max are positions relative to the parent.
        void SetLocalPosition(Vector3 position)
        {
            transform.localPosition = position;
        }
    }

    private Coroutine _fadeOutCoroutine;

    public void FadeOutAfterDelay(float seconds, System.Action Completion = null)
    {
        // Restarting resets the delay, so only the latest call's timer and completion callback
        // run.
        if (_fadeOutCoroutine != null)
        {
            StopCoroutine(_fadeOutCoroutine);
        }

        _fadeOutCoroutine = StartCoroutine(FadeOutAfterDelayCoroutine(seconds, Completion));
    }

    public IEnumerator FadeOutAfterDelayCoroutine(float seconds, System.Action Completion = null)
    {
        // A realtime wait keeps the delay independent of Time.timeScale.
        yield return new WaitForSecondsRealtime(seconds);

        text.CrossFadeAlpha(0f, fadeOutDuration, true);
        background.CrossFadeAlpha(0f, fadeOutDuration, true);

        // Waits out the fade before the callback, so deactivating the object there doesn't cut the
        // fade short.
        yield return new WaitForSecondsRealtime(fadeOutDuration);

        Completion?.Invoke();
    }
}

public static class EntityMessageDisplayExtensions
{
    /// <summary>
    /// Reuses the entity's single activeMessageDisplay and creates it only on first use. A duration
    /// of 0 or less schedules no fade-out, so the message stays shown.
    /// </summary>
    public static EntityMessageDisplay DisplayMessage(this LevelEntity self, string message, float duration = 0f, Color? color = null)
    {
        // showing is added to the world center for the spawn position. Bounce then uses both
        // values as local positions under the entity, so the bubble bobs 0.05 units between y 0.8
        // and y 0.75.
        Vector2 showing = new Vector2(0f, 0.8f);
        Vector2 hiding = new Vector2(0f, 0.75f);

        if (self.activeMessageDisplay == null)
        {
            GameObject messageDisplayPrefab = Resources.Load<GameObject>("Prefabs/Gameplay/EntityMessageDisplay");
            GameObject newMessageDisplay = Object.Instantiate(messageDisplayPrefab, self.WorldCenter() + showing, Quaternion.identity, self.transform);

            self.activeMessageDisplay = newMessageDisplay.GetComponent<EntityMessageDisplay>();
        }
        else
        {
            // A display hidden by an earlier fade-out is reactivated here, and the fade-in in
            // DisplayMessage restores its alpha.
            self.activeMessageDisplay.gameObject.SetActive(true);
        }

        self.activeMessageDisplay.Bounce(showing, hiding);

        self.activeMessageDisplay.DisplayMessage(message, color);

        if (duration > 0f)
        {
            self.activeMessageDisplay.FadeOutAfterDelay(duration, () =>
            {
                // The display is hidden rather than destroyed, so it stays in activeMessageDisplay
                // for the next message.
                self.activeMessageDisplay.gameObject.SetActive(false);
            });
        }

        return self.activeMessageDisplay;
    }

    /// <summary>
    /// Unlike DisplayMessage, this creates a new display on every call and doesn't store it on the
    /// entity, so the caller keeps the returned object. It sits slightly higher (0.9) than
    /// transient messages (0.8).
    /// </summary>
    public static EntityMessageDisplay DisplayPermanentLabel(this LevelEntity self, string label, bool bounce = false, Color? color = null)
    {
        Vector2 showing = new Vector2(0f, 0.9f);
        Vector2 hiding = new Vector2(0f, 0.85f);

        GameObject messageDisplayPrefab = Resources.Load<GameObject>("Prefabs/Gameplay/EntityMessageDisplay");
        GameObject newMessageDisplay = Object.Instantiate(messageDisplayPrefab, self.WorldCenter() + showing, Quaternion.identity, self.transform);

        EntityMessageDisplay entityMessageDisplay = newMessageDisplay.GetComponent<EntityMessageDisplay>();

        if (bounce)
        {
            entityMessageDisplay.Bounce(showing, hiding);
        }

        entityMessageDisplay.DisplayMessage(label, color);

        return entityMessageDisplay;
    }
}
