/*
 * Serialized entry for one level: its file name, pack number and enabled flag.
 */
using System;

[Serializable]
public class LevelMetadata
{
    public string filename;
    public int pack;
    public bool enabled;
}
