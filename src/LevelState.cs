using System;
using System.Collections.Generic;
using UnityEngine;

// The tracks the player has drawn on one level, kept in the progress under the level's hash.
[Serializable]
public class LevelState : ISerializationCallbackReceiver
{
    [Serializable]
    public class TrackState
    {
        public Vector2i position;
        public Vector2i direction;
        public TrackType type;
    }

    // The GameState id that wrote it.
    public long id;
    // Kept through modifiedEncoded because the Unity serializer does not handle DateTime.
    public DateTime modified;
    public List<TrackState> tracks = new List<TrackState>();

    [SerializeField] private long modifiedEncoded;

    public void OnBeforeSerialize()
    {
        modifiedEncoded = modified.ToBinary();
    }

    public void OnAfterDeserialize()
    {
        modified = DateTime.FromBinary(modifiedEncoded);
    }
}
