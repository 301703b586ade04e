/*
 * Saves and loads levels as encrypted files, named by level id, under a levels folder in
 * persistent data. All three paths use the same fixed key. Loading from a TextAsset decrypts its
 * text and parses it as JSON.
 */
using System.IO;
using BravoNo;
using UnityEngine;

public class LevelFileManager
{
    private const string DEFAULT_KEY = "YOUR_LEVEL_ENCRYPTION_KEY";

    private static string LevelsFolderPath
    {
        get { return "levels".AsPersistentDataPath(); }
    }

    private static string LevelFileName(Level level)
    {
        if (level.id.IsEmpty())
        {
            throw new System.Exception("Missing level id");
        }

        // Example: a level with id "a1" is saved as basePath + "/a1".
        return basePath + "/" + level.id;
    }

    /// <summary>
    /// Public and static, so assigning it redirects where Save writes. Load takes a full path and
    /// doesn't use it.
    /// </summary>
    public static string basePath = LevelsFolderPath;

    public static void Save(Level level)
    {
        if (level == null)
        {
            return;
        }

        string filePath = LevelFileName(level);
        string dir = Path.GetDirectoryName(filePath);

        // CreateDirectory does nothing when the folder already exists, so saving also works on
        // first run.
        Directory.CreateDirectory(dir);

        FileManager.SaveObjectToEncryptedFile<Level>(level, filePath, DEFAULT_KEY);

        BravoNo.Logger.Log(typeof(LevelFileManager), "Saved level to " + filePath);
    }

    public static Level Load(string filePath)
    {
        if (File.Exists(filePath))
        {
            Level level = null;

            FileManager.LoadObjectFromEncryptedFile<Level>(filePath, out level, DEFAULT_KEY);
            return level;
        }

        // A missing file yields null rather than an exception.
        return null;
    }

    public static Level Load(TextAsset textAsset)
    {
        string data = Encryption.Decrypt(textAsset.text, DEFAULT_KEY);

        return GenericHelper.FromJSON<Level>(data);
    }
}
