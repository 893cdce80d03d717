/*
 * Reads and writes one object of type T as JSON text in a single file. Load returns null when the
 * file is absent, Save creates the directory first so a first save succeeds, and Delete does
 * nothing when there is no file.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class FilePersistence<T> where T : class
{
    private string directory;
    private string filename;

    public FilePersistence(string directory, string filename)
    {
        this.directory = directory;
        this.filename = filename;
    }

    private string Path
    {
        get { return System.IO.Path.Combine(directory, filename); }
    }

    public T Load()
    {
        if (!File.Exists(Path))
            return null;

        return JsonUtility.FromJson<T>(File.ReadAllText(Path));
    }

    public void Save(T value)
    {
        Directory.CreateDirectory(directory);
        File.WriteAllText(Path, JsonUtility.ToJson(value));
    }

    public void Delete()
    {
        if (File.Exists(Path))
            File.Delete(Path);
    }
}
