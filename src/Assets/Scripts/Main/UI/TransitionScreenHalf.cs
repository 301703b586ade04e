/*
 * Holds references to the background and jag-edge objects of one curtain half, for
 * TransitionScreen to size.
 */
using UnityEngine;

public class TransitionScreenHalf : MonoBehaviour {

	public GameObject bgTexture;
	public GameObject jagsTexture;

}
