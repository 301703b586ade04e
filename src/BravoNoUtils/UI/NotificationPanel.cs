/*
 * A DisplayPanel that slides a message banner down by its own height. It upper-cases the text,
 * colours it by message kind and dismisses it automatically after a few seconds. The
 * localizedTextKey setter sets a term on the text instead.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace BravoNo.UI
{
    public class NotificationPanel : DisplayPanel
    {
        public Text text;
        public Color errorTextColor;
        public Color successTextColor;
        public Color infoTextColor;

        public string localizedTextKey
        {
            set => text.SetLocalizedTerm(value);
        }

        private void Awake()
        {
            startPosition = rectTransform.anchoredPosition;
            // A panel at anchoredPosition (0,100) with height 60 gets start (0,100) and end
            // (0,40), so Display slides it down by its full height.
            endPosition = startPosition - new Vector2(0, rectTransform.rect.height);
        }

        public void DisplayError(string text, float duration=3)
        {
            this.text.text = text.ToUpper();
            this.text.color = errorTextColor;
            Display(duration);
        }
        
        public void DisplaySuccess(string text, float duration=2)
        {
            this.text.text = text.ToUpper();
            this.text.color = successTextColor;
            Display(duration);
        }

        public void DisplayInfo(string text, float duration=2)
        {
            this.text.text = text.ToUpper();
            this.text.color = infoTextColor;
            Display(duration);
        }
    }
}
