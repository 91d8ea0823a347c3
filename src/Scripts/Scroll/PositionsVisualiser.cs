/*
 * Draws a yellow sphere of radius 0.3 at every direct child's position as an editor gizmo.
 */
using UnityEngine;

public class PositionsVisualiser : MonoBehaviour {

	void OnDrawGizmos() {
        foreach(Transform child in transform) {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(child.position, 0.3f);
        }
    }
}
