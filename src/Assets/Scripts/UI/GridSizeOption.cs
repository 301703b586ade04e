/*
 * Component whose only state is a public grid size Coordinate.
 */
using UnityEngine;
using UnityEngine.UI;
using BravoNo;

public class GridSizeOption : MonoBehaviour {
    public Coordinate gridSize;
}
