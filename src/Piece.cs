/*
 * Base of every grid object: its tile, its facing and a locked flag.
 */
using UnityEngine;

public class Piece : MonoBehaviour
{
    public Vector2i position;
    public Vector2i direction;
    public bool locked;
}
