/*
 * Fits a pixel-perfect camera's reference resolution to the screen so that its height spans
 * tilesHeight tiles.
 */
using BravoNo;
using UnityEngine;
using UnityEngine.U2D;

public class KRCamera : PixelPerfectCamera {
	public int tilesHeight = 10;

	void Start () {
		UpdateResolution();
	}

	public void UpdateResolution() {
		refResolutionX	= Screen.width;
		refResolutionY	= Screen.height;
		// For example, a 1080-pixel-high screen with tilesHeight 10 gives 108 pixels per unit.
		assetsPPU		= ((float)Screen.height / tilesHeight).RoundToInt();
		this.Log( "Updated resolution: " + refResolutionX + ", " + refResolutionY + ". Assets PPU: " + assetsPPU );
	}
}
