/*
 * Holds four direction-named objects and a settable reference to a paired Wormhole.
 */
using UnityEngine;

public class Wormhole : Piece
{
    public GameObject up;
    public GameObject down;
    public GameObject left;
    public GameObject right;

    private Wormhole twin;

    public Wormhole Twin
    {
        get { return twin; }
        set { twin = value; }
    }
}
