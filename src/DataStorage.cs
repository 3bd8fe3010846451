using System.IO;
using UnityEngine;

/// <summary>
/// The formats the game's data can be stored in; JSON is the one it uses.
/// </summary>
public enum StorageMethod
{
    JSON,
}

/// <summary>
/// Saves and loads the game's data as one file named for its format, in a folder of its own under
/// persistentDataPath. The Old methods read and delete the same file at the old location, directly
/// in persistentDataPath.
/// </summary>
public static class DataStorage
{
    private static string FileName(StorageMethod method)
    {
        return "data." + method.ToString().ToLower();
    }

    private static string FilePath(StorageMethod method)
    {
        return Path.Combine(Application.persistentDataPath, "Data", FileName(method));
    }

    private static string OldFilePath(StorageMethod method)
    {
        return Path.Combine(Application.persistentDataPath, FileName(method));
    }

    public static void SaveToFile<T>(T data, StorageMethod method)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath(method)));
        File.WriteAllText(FilePath(method), JsonUtility.ToJson(data));
    }

    public static bool CheckFile(StorageMethod method)
    {
        return File.Exists(FilePath(method));
    }

    public static T LoadFromFIle<T>(StorageMethod method)
    {
        return JsonUtility.FromJson<T>(File.ReadAllText(FilePath(method)));
    }

    public static T LoadFromTextAsset<T>(StorageMethod method, TextAsset asset)
    {
        return JsonUtility.FromJson<T>(asset.text);
    }

    public static void RemoveData()
    {
        if (CheckFile(StorageMethod.JSON))
        {
            File.Delete(FilePath(StorageMethod.JSON));
        }
    }

    public static bool OldCheckFile(StorageMethod method)
    {
        return File.Exists(OldFilePath(method));
    }

    public static T OldLoadFromFIle<T>(StorageMethod method)
    {
        return JsonUtility.FromJson<T>(File.ReadAllText(OldFilePath(method)));
    }

    public static void OldRemoveFile(StorageMethod method)
    {
        File.Delete(OldFilePath(method));
    }
}
