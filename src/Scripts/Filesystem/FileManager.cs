/*
 * Reads and writes text files, JSON objects and encrypted objects on disk, and encrypted assets
 * under the project's Resources folder. Object saves go through JSON or Encryption and then
 * SaveToFile, and loads go through LoadFile before decoding. Plain file methods let IO exceptions
 * reach the caller, while LoadEncryptedFile, LoadEncryptedResource and
 * SaveObjectToEncryptedResource catch them, log through Logger and return false.
 */
using System;
using System.IO;
using UnityEngine;

namespace BravoNo {
    public class FileManager {
        /// <summary>
        /// Absolute path on disk, e.g. "levels/one" becomes
        /// &lt;dataPath&gt;/Resources/levels/one.bytes; the .bytes extension lets Resources.Load
        /// return the file as a TextAsset.
        /// </summary>
        public static string EncryptedResourcePath(string resourcePath) {
            return $"{Application.dataPath}/Resources/{resourcePath}.bytes";
        }

        /// <summary>
        /// Same file as a project-relative asset path.
        /// </summary>
        public static string EncryptedResourceAssetPath(string resourcePath) {
            return $"Assets/Resources/{resourcePath}.bytes";
        }

        public static bool SaveToFile(string contents, string fileName) {
            // CreateText replaces any existing file; the method returns true whenever nothing
            // throws.
            StreamWriter writer = File.CreateText(fileName);
            writer.WriteLine(contents);
            writer.Close();
            return true;
        }

        public static bool SaveObjectToFile<T>(T theObject, string fileName) {
            var contents = theObject.ToJSON();
            return SaveToFile(contents, fileName);
        }

        public static bool LoadFile(string fileName, out string contents) {
            contents = File.ReadAllText(fileName);
            // Strips one trailing '\n', matching the line ending that WriteLine adds in
            // SaveToFile.
            if (contents.Length > 0 && contents[contents.Length - 1] == '\n') {
                contents = contents.Substring(0, contents.Length - 1);
            }
            return true;
        }
        
        public static bool LoadObjectFromFile<T>(string fileName, out T theObject) {
            string contents = null;
            if (LoadFile(fileName, out contents)) {
                theObject = GenericHelper.FromJSON<T>(contents);
                return true;
            }

            theObject = default;
            return false;
        }

        public static bool DeleteResource(string resourcePath) {
            File.Delete(EncryptedResourcePath(resourcePath));
            return true;
        }

        public static bool DeleteFile(string fileName) {
            File.Delete(fileName);
            return true;
        }

        /// <summary>
        /// Skips files whose Extension, which includes the dot as in ".meta", equals
        /// ignoredFileExtension by case-sensitive comparison; every subdirectory is deleted with
        /// its contents regardless.
        /// </summary>
        public static void DeleteContentsOfDirectory(string directoryPath, string ignoredFileExtension = null) {
            DirectoryInfo di = new DirectoryInfo(directoryPath);

            foreach (FileInfo file in di.GetFiles()) {
                if (ignoredFileExtension != null && file.Extension == ignoredFileExtension) {
                    continue;
                }

                file.Delete();
            }
            
            foreach (DirectoryInfo dir in di.GetDirectories()) {
                dir.Delete(true);
            }
        }

        public static bool SaveObjectToEncryptedFile<T>(T theObject, string fileName, string key = null) {
            // Not wrapped in a try, so encryption or write failures reach the caller.
            var contents = Encryption.EncryptObject(theObject, key);
            return SaveToFile(contents, fileName);
        }

        public static bool LoadObjectFromEncryptedFile<T>(string fileName, out T theObject, string key = null) {
            string contents = null;
            if (LoadEncryptedFile(fileName, out contents, key)) {
                theObject = GenericHelper.FromJSON<T>(contents);
                return true;
            }

            theObject = default;
            return false;
        }

        /// <summary>
        /// Returns false with the error logged when reading or decrypting throws; contents is then
        /// null or the still-encrypted text.
        /// </summary>
        private static bool LoadEncryptedFile(string fileName, out string contents, string key = null) {
            contents = null;
            try {
                if (LoadFile(fileName, out contents)) {
                    contents = Encryption.Decrypt(contents, key);
                    return true;
                }
                return false;
            }
            catch (Exception e) {
                Logger.LogError(typeof(FileManager),
                    $"Failed to load encrypted file: {fileName}\n {e}");
                return false;
            }
        }

        public static bool SaveObjectToEncryptedResource<T>(T theObject, string resourcePath, string key = null) {
            try {
                var contents = Encryption.EncryptObject(theObject, key);
                var path = EncryptedResourcePath(resourcePath);
                var success = SaveToFile(contents, path);
                // The reimport step runs after the write and only when the write did not throw.
                ReimportEncryptedResourceAsset(resourcePath);
                return success;
            }
            catch (Exception e) {
                Logger.LogError(typeof(FileManager),
                    $"Failed to encrypt resource: {resourcePath}\n {e}");
                return false;
            }
        }

        public static bool LoadEncryptedResource<T>(string resourcePath, out T theObject, string key = null) {
            theObject = default;
            try {
                // Resources.Load takes the path without extension; a missing asset gives null and
                // a false return without logging.
                var result = Resources.Load<TextAsset>(resourcePath);
                if (result != null) {
                    // Bytes are decoded as UTF-8 before decryption, and unlike LoadFile no
                    // trailing newline is stripped here.
                    var contents = System.Text.Encoding.UTF8.GetString(result.bytes);
                    theObject = Encryption.DecryptToObject<T>(contents, key);
                    return true;
                }

                return false;
            }
            catch (Exception e) {
                Logger.LogError(typeof(FileManager),
                    $"Failed to load encrypted resource: {resourcePath}\n {e}");
                return false;
            }
        }

        public static void ReimportEncryptedResourceAsset(string resourcePath) {
            // Intentionally left blank.
        }
    }
}
