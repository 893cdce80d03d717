/*
 * A piece that leads a train, carrying its own audio source.
 */
using UnityEngine;

public class Locomotive : Piece
{
    public AudioSource audio;
}
