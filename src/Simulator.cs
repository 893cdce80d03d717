/*
 * Groups the level's pieces into trains on Awake. Each locomotive in level.Pieces gets the
 * unbroken row of carriages found through level.GetPieceAt, and the row stops at the first tile
 * that holds no carriage. Pieces that are not locomotives start no train.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Level))]
public class Simulator : MonoBehaviour
{
    public class Train
    {
        public Locomotive locomotive;
        public List<Carriage> carriages = new List<Carriage>();
    }

    Level level;
    List<Train> trains;

    public List<Train> Trains
    {
        get { return trains; }
    }

    void Awake()
    {
        level = GetComponent<Level>();
        trains = new List<Train>();
        foreach (Piece piece in level.Pieces)
        {
            Locomotive locomotive = piece as Locomotive;
            if (!locomotive)
                continue;

            // The carriages stand tile by tile behind the locomotive.
            Train train = new Train();
            train.locomotive = locomotive;
            // For a locomotive at (3, 2) facing (1, 0), the search checks (2, 2), then (1, 2), and
            // so on.
            Vector2i position = locomotive.position - locomotive.direction;
            while (true)
            {
                Carriage carriage = level.GetPieceAt<Carriage>(position);
                if (!carriage)
                    break;
                train.carriages.Add(carriage);
                position -= locomotive.direction;
            }
            trains.Add(train);
        }
    }

    // A piece off the grid is waiting in its tunnel.
    public bool ShouldHide(Piece piece)
    {
        return !level.IsValid(piece.position);
    }
}
