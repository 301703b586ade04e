using UnityEngine;

namespace BravoNo.UI
{
    public partial class DisplayPanel
    {
        // Anchored positions when dismissed and when displayed
        public Vector2? startPosition;
        public Vector2? endPosition;
    }
}
