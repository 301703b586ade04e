/*
 * Lets an int length call StringExtensions.RandomAlphaNumericString as an extension.
 */
namespace BravoNo {
    public static class IntExtensions {
        public static string RandomAlphaNumericString(this int length) {
            return StringExtensions.RandomAlphaNumericString(length);
        }
    }
}
