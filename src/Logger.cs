/*
 * Appends one tab-separated line per level event to a file named log in the current profile's data
 * folder: the UTC time in round-trip format, the event name, the level number and the solution,
 * which is empty when there is none. Load must run first, because it sets the path that every
 * other call uses.
 */
using System;
using System.IO;
using UnityEngine;

public class Logger : MonoBehaviour
{
    private string path;

    public void Load()
    {
        var profiles = GetComponent<Profiles>();
        path = Path.Combine(Path.Combine(Application.persistentDataPath, profiles.Current.id), "log");
    }

    public void Reset()
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    public void LevelOpened(int level)
    {
        Write("opened", level, null);
    }

    public void LevelCompleted(int level, string solution)
    {
        Write("completed", level, solution);
    }

    public void LevelCompletedSecondary(int level, string solution)
    {
        Write("completed secondary", level, solution);
    }

    public void LevelCompletedSecret(int level)
    {
        Write("completed secret", level, null);
    }

    private void Write(string levelEvent, int level, string solution)
    {
        // The folder is created on every write, so the first entry also works for a new profile.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.AppendAllText(path, string.Format("{0:o}\t{1}\t{2}\t{3}\n", DateTime.UtcNow, levelEvent, level, solution));
    }
}
