/*
 * Three connection states, in declared order: CONNECTED, RECONNECTING and SYNCHING.
 */
using UnityEngine;

public enum ConnectionState {
	CONNECTED,
	RECONNECTING, 
	SYNCHING
}
