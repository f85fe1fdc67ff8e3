/*
 * Hides the inherited _tracker object when the parent's ShipFunctions reports a death, and turns
 * it back on at respawn.
 */
using UnityEngine;

public class PlayerTracker : Tracker {
	private ShipFunctions _shipFunctions;

	private void Start() {
		base.Start();

		_shipFunctions = this.transform.parent.GetComponent<ShipFunctions>();
		_shipFunctions.onDeath += OnShipDeath;
		_shipFunctions.onRespawn += OnShipRespawn;
	}

	private void OnShipDeath(ShipFunctions ship) {
		// Skipped while this object's renderer is visible to any camera, so the tracker keeps its
		// current state.
		if (_tracker != null && !GetComponent<Renderer>().isVisible)
			_tracker.SetActive(false);
	}

	private void OnShipRespawn(ShipFunctions ship) {
		if (_tracker != null && !GetComponent<Renderer>().isVisible)
			_tracker.SetActive(true);
	}
}
