/*
 * Holds MoveLanding's position field; MoveLandingStruct carries the same value.
 */
using UnityEngine;

public partial class MoveLanding {
    public Vector2 position;
}
