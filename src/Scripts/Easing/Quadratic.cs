/*
 * Quadratic ease-out, 1 − (1 − t)²: t = 0.5 gives 0.75.
 */
namespace BravoNo.Easing {
    public static class Quadratic {
        public static float Out(float t) {
            return t * (2 - t);
        }
    }
}
