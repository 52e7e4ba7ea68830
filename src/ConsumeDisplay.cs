/*
 * Each frame, orbits this object around m_center and eases it back toward m_radius while it keeps
 * facing the main camera.
 */
using UnityEngine;

public class ConsumeDisplay: MonoBehaviour {
	public Transform m_center;
	public Vector3 m_axis = Vector3.up;
	public float m_radius = 2.0f;
	public float m_radiusSpeed = 0.5f;
	public float m_rotationSpeed = 80.0f;

	void Start() {
		// Put candy on the orbit around the center
		transform.position = (transform.position - m_center.position).normalized * m_radius + m_center.position;
	}

	void Update() {
		transform.RotateAround(m_center.position, m_axis, m_rotationSpeed * Time.deltaTime);
		Vector3 desiredPosition = (transform.position - m_center.position).normalized * m_radius + m_center.position;
		// MoveTowards limits the radial correction to m_radiusSpeed units per second, so a change
		// in radius is eased in rather than snapped.
		transform.position = Vector3.MoveTowards(transform.position, desiredPosition, Time.deltaTime * m_radiusSpeed);
		if (Camera.main != null) {
			// set the sprite to face the camera
			transform.LookAt(2 * transform.position - Camera.main.transform.position);
		}
	}
}
