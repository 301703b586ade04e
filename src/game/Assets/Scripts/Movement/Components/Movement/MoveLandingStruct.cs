using UnityEngine;

// A MoveLanding as sent over the network: its entity by tile object id.
public struct MoveLandingStruct {
    public Vector2 position;
    public string tileObjectId;
}
