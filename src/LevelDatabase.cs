/*
 * Asset holding the level list: per-level metadata, packs, from/to connection pairs, the first and
 * final level numbers, and two lists of level indices for secret solutions. CountEnabledLevels
 * counts the metadata entries whose enabled flag is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelDatabase : ScriptableObject
{
    [Serializable]
    public class Pack
    {
        public bool bonus;
    }

    [Serializable]
    public class Connection
    {
        public int from;
        public int to;
    }

    public List<LevelMetadata> Metadata;
    public List<Pack> Packs;
    public List<Connection> Connections;
    public int First;
    public int Final;
    public List<int> FirstStageSecretSolutionLevelIndices;
    public List<int> SecondStageSecretSolutionLevelIndices;

    public int CountEnabledLevels()
    {
        int count = 0;
        foreach (LevelMetadata metadata in Metadata)
            if (metadata.enabled)
                count++;
        return count;
    }
}
