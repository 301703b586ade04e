/*
 * Drives a two-part curtain that covers the screen during scene changes. On Awake it stretches
 * itself over its parent and sizes a top half and a bottom half to half the height plus a jag
 * overlap. It then records each half's closed position and an open position pushed off-screen, and
 * starts open. AnimateClosed and AnimateOpen ease both halves between those stored positions at
 * the same time, and report completion through the top half's animation.
 */
using UnityEngine;
using UnityEngine.UI;

using BravoNo;

[ExecuteInEditMode]
public partial class TransitionScreen : MonoBehaviour {

	public const string DEFAULT_NAME = "TransitionScreen";

	public int jagDepth;
	public int edgePadding;

	private RectTransform _rectTransform;
	public RectTransform rectTransform {
		get {
			if (_rectTransform == null) {
				_rectTransform = GetComponent<RectTransform>();
			}
			return _rectTransform;
		}
	}

	private RectTransform _topTransform;
	private RectTransform _bottomTransform;

	void Awake () {
		gameObject.name = DEFAULT_NAME;
		SizeToScreen();
		// The closed positions are read after SizeToScreen, so they reflect the new sizes.
		_topClosedPosition = _topTransform.anchoredPosition;
		// Opening moves the top half up by its full height plus the padding so that it clears the
		// edge; for example, a height of 580 and padding of 10 shift it 590 units up.
		_topOpenPosition = _topClosedPosition + new Vector2(0f, _topTransform.rect.height + edgePadding);
		_bottomClosedPosition = _bottomTransform.anchoredPosition;
		_bottomOpenPosition = _bottomClosedPosition - new Vector2(0f, _bottomTransform.rect.height + edgePadding);
		// A zero duration puts both halves at their open positions at once, so a new screen starts
		// out of view.
		AnimateOpen(duration: 0f);
	}

	 public void SizeToScreen () {
		// Zero offsets stretch this rect to fill its anchors, and its height is then used as the
		// screen height.
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;
		float screenHeight = rectTransform.rect.height;
		// TOP
		_topTransform = transform.Find("Top").GetComponent<RectTransform>();

		TransitionScreenHalf topHalf = _topTransform.GetComponent<TransitionScreenHalf>();
		RectTransform bgTexture = topHalf.bgTexture.GetComponent<RectTransform>();
		RectTransform jagsTexture = topHalf.jagsTexture.GetComponent<RectTransform>();
		Texture2D jagTexture = jagsTexture.GetComponent<Image>().sprite.texture;

		_topTransform.offsetMin = new Vector2(-edgePadding, 0);
		_topTransform.offsetMax = new Vector2(edgePadding, edgePadding);
		// Each half is jagDepth plus half the screen tall, for example 40 + 1080 / 2 = 580, so
		// together the halves exceed the screen height by twice jagDepth.
		_topTransform.sizeDelta = new Vector2(_topTransform.sizeDelta.x, jagDepth + (screenHeight / 2f));
		jagsTexture.offsetMin = Vector2.zero;
		jagsTexture.offsetMax = Vector2.zero;
		// The jag strip is as tall as its texture in pixels, and the background's lower edge is
		// raised by that same height so the two do not overlap.
		jagsTexture.sizeDelta = new Vector2(jagsTexture.sizeDelta.x, jagTexture.height);
		bgTexture.offsetMin = new Vector2(0, jagTexture.height);
		bgTexture.offsetMax = Vector2.zero;

		// BOTTOM
		_bottomTransform = transform.Find("Bottom").GetComponent<RectTransform>();

		TransitionScreenHalf bottomHalf = _bottomTransform.GetComponent<TransitionScreenHalf>();
		RectTransform bgTextureB = bottomHalf.bgTexture.GetComponent<RectTransform>();
		RectTransform jagsTextureB = bottomHalf.jagsTexture.GetComponent<RectTransform>();
		Texture2D jagTextureB = jagsTextureB.GetComponent<Image>().sprite.texture;

		_bottomTransform.offsetMin = new Vector2(-edgePadding, -edgePadding);
		_bottomTransform.offsetMax = new Vector2(edgePadding, 0);
		_bottomTransform.sizeDelta = new Vector2(_bottomTransform.sizeDelta.x, jagDepth + (screenHeight / 2f));
		jagsTextureB.offsetMin = new Vector2(-jagTextureB.width / 2, 0);
		jagsTextureB.offsetMax = Vector2.zero;
		jagsTextureB.sizeDelta = new Vector2(jagsTextureB.sizeDelta.x, jagTextureB.height);
		bgTextureB.offsetMin = Vector2.zero;
		bgTextureB.offsetMax = new Vector2(0, -jagTexture.height);
	}

	/// <summary>
	/// Completion goes only to the top half; both halves share one duration, so it fires when the
	/// pair arrives.
	/// </summary>
	public void AnimateOpen (float duration = 12f, UnityEngine.Events.UnityAction Completion = null) {
		VectorEaser topAnimation = new VectorEaser(
			from: _topClosedPosition,
			to: _topOpenPosition,
			duration: duration,
			easeFunction: EaseFunction.SmoothStop2
		);
		this.AnimateAnchoredPosition(
			animation: topAnimation,
			target: _topTransform,
			Completion: Completion
		);

		VectorEaser bottomAnimation = new VectorEaser(
			from: _bottomClosedPosition,
			to: _bottomOpenPosition,
			duration: duration,
			easeFunction: EaseFunction.SmoothStop2
		);
		this.AnimateAnchoredPosition(
			animation: bottomAnimation,
			target: _bottomTransform
		);
	}

	/// <summary>
	/// The reverse of AnimateOpen, using the SmoothStart2 ease. The animation always starts from
	/// the stored open position, not from wherever the halves currently sit.
	/// </summary>
	public void AnimateClosed (float duration = 12f, UnityEngine.Events.UnityAction Completion = null) {
		VectorEaser topAnimation = new VectorEaser(
			from: _topOpenPosition,
			to: _topClosedPosition,
			duration: duration,
			easeFunction: EaseFunction.SmoothStart2
		);
		this.AnimateAnchoredPosition(
			animation: topAnimation,
			target: _topTransform,
			Completion: Completion
		);

		VectorEaser bottomAnimation = new VectorEaser(
			from: _bottomOpenPosition,
			to: _bottomClosedPosition,
			duration: duration,
			easeFunction: EaseFunction.SmoothStart2
		);
		this.AnimateAnchoredPosition(
			animation: bottomAnimation,
			target: _bottomTransform
		);
	}

}
