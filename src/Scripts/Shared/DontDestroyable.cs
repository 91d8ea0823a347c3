/*
 * Keeps its GameObject alive across scene loads, set up in Awake.
 */
using UnityEngine;

public class DontDestroyable : MonoBehaviour {
	void Awake () {
		DontDestroyOnLoad(this.gameObject);
	}
}
