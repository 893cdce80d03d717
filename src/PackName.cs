/*
 * Tags an object with the number of a level pack.
 */
using UnityEngine;

public class PackName : MonoBehaviour {
	public int index;
}
