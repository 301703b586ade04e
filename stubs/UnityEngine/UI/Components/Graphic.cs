// Stand-in for Unity's UnityEngine.UI graphics: Graphic, MaskableGraphic, Text and Image hold their state; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color _color = Color.white;
		[SerializeField] bool _raycastTarget = true;
		[SerializeField] Material _material;

		public virtual Color color { get => _color; set => _color = value; }
		public virtual bool raycastTarget { get => _raycastTarget; set => _raycastTarget = value; }
		public virtual Material material { get => _material; set => _material = value; }

		// Unity fades the CanvasRenderer's alpha, which only tints what is drawn: color does not change.
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string _text = "";
		[SerializeField] Font _font;
		[SerializeField] int _fontSize = 14;
		[SerializeField] TextAnchor _alignment = TextAnchor.UpperLeft;

		public virtual string text { get => _text; set => _text = value ?? ""; }
		public Font font { get => _font; set => _font = value; }
		public int fontSize { get => _fontSize; set => _fontSize = value; }
		public TextAnchor alignment { get => _alignment; set => _alignment = value; }
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite _sprite;

		public Sprite sprite { get => _sprite; set => _sprite = value; }
	}
}
