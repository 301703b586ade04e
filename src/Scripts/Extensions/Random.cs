namespace BravoNo {
    // The game's seeded random numbers: the same seed gives the same sequence.
    public static class Random {
        private static System.Random _random = new System.Random(0);

        public static float Range(float min, float max) {
            return min + (float)_random.NextDouble() * (max - min);
        }

        // max is exclusive
        public static int Range(int min, int max) {
            return max <= min ? min : _random.Next(min, max);
        }
    }
}
