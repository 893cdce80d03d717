/*
 * A component with no behaviour that holds only a nested enum whose one value is None.
 */
using UnityEngine;

public class FinalLevel : MonoBehaviour
{
    public enum SecretObstacleRaiseCondition
    {
        None
    }
}
