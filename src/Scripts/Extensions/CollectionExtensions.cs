/*
 * Small collection helpers: emptiness and index checks, first, last and random picks that return
 * default on an empty list, and sequence hashing. HashSetEqualityComparer compares sets by
 * content, so sets can serve as dictionary keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace BravoNo {
    public static class CollectionExtensions {
        // True for null too.
        public static bool IsEmpty<T>(this IEnumerable<T> self) {
            return self == null || !self.Any();
        }

        // The first element, or default when empty.
        public static T First<T>(this List<T> self) {
            return self.Count == 0 ? default : self[0];
        }

        public static T Last<T>(this List<T> self) {
            return self.Count == 0 ? default : self[self.Count - 1];
        }

        /// <summary>
        /// An empty sequence gives -1; Count() may walk the whole sequence.
        /// </summary>
        public static int LastIndex<T>(this IEnumerable<T> self) {
            return self.Count() - 1;
        }

        public static bool IsValidIndex<T>(this IList<T> self, int index) {
            return index >= 0 && index < self.Count;
        }

        public static T RandomObject<T>(this IList<T> self) {
            // Unity's int Random.Range excludes its maximum, so the index runs from 0 to Count -
            // 1.
            return self.Count == 0 ? default : self[Random.Range(0, self.Count)];
        }

        // Order-dependent hash of the elements' hashes.
        public static int GetSequenceHashCode<T>(this IEnumerable<T> self) {
            // Example: [a, b] hashes to (19 * 31 + hash(a)) * 31 + hash(b), so [b, a] usually
            // hashes differently.
            int hash = 19;
            foreach (T item in self) {
                hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
            }
            return hash;
        }
    }

    // Compares sets by their elements, so that sets can be dictionary keys.
    public class HashSetEqualityComparer<T> : IEqualityComparer<HashSet<T>> {
        public bool Equals(HashSet<T> x, HashSet<T> y) {
            return ReferenceEquals(x, y) || (x != null && y != null && x.SetEquals(y));
        }

        /// <summary>
        /// XOR of the element hashes ignores order, as SetEquals does, so equal sets always get
        /// equal hashes.
        /// </summary>
        public int GetHashCode(HashSet<T> set) {
            int hash = 0;
            foreach (T item in set) {
                hash ^= item.GetHashCode();
            }
            return hash;
        }
    }
}
