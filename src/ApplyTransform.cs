/*
 * Moves this object to the scene root at start, keeping its world position, rotation and scale.
 */
using UnityEngine;

public class ApplyTransform : MonoBehaviour {

	void Start () {
        transform.SetParent(null, true);
	}
}
