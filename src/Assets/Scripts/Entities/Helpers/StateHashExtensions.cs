/*
 * Rounds positions so entity states can be compared or hashed. RoundedPositionString and both
 * RoundedPositionHash overloads round to 4 digits and drop z, and the hash combines the x and y
 * hash codes by XOR.
 */
using BravoNo;
using UnityEngine;

public static class StateHashExtensions
{
    public static Vector2 RoundedPosition(this GameObject self, int digits)
    {
        return self.transform.RoundedPosition(digits);
    }
    
    public static Vector2 RoundedPosition(this Transform self, int digits)
    {
        // The cast to Vector2 drops z after rounding.
        return (Vector2) self.position.Round(digits);
    }
    
    public static string RoundedPositionString(this GameObject self)
    {
        Vector2 position = self.RoundedPosition(4);
        return "{" + position.x + ", " + position.y + "}";
    }
    
    public static int RoundedPositionHash(this LevelEntity self)
    {
        Vector2 position = self.gameObject.RoundedPosition(4);
        return position.x.GetHashCode() ^ position.y.GetHashCode();
    }

    public static int RoundedPositionHash(this Transform self)
    {
        Vector2 position = self.RoundedPosition(4);
        return position.x.GetHashCode() ^ position.y.GetHashCode();
    }
}
