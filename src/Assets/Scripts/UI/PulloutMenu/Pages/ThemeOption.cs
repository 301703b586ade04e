/*
 * Tags a theme toggle with the level theme it selects.
 */
using UnityEngine;

public class ThemeOption : MonoBehaviour
{
	public Level.Theme theme;
}
