/*
 * Moves the object smoothly toward the mouse cursor, projected to a fixed depth in front of the
 * main camera. It can also rotate the object around z to lean toward where the cursor is.
 */
using UnityEngine;

public class MouseFollow : MonoBehaviour {
	public float speed = 8;
	public float distanceFromCamera = 5f;
	public bool leanIntoDirection;
	public float leanSmoothTime = 0.3f;
	private float rotVelocity;

	void Update () {
		Vector3 v3 = Input.mousePosition;
		v3.z = distanceFromCamera;
		v3 = Camera.main.ScreenToWorldPoint (v3);

		// Frame-rate-independent easing: with speed 8 at 60 fps the factor is 1 - e^-0.133, about
		// 0.125 of the remaining distance per frame.
		Vector3 slerp = Vector3.Lerp (transform.position, v3, 1 - Mathf.Exp (-speed * Time.deltaTime));

		if (leanIntoDirection) {
			Vector3 direction = v3 - transform.position;
			if (direction.magnitude > 0.01f) {
				direction.Normalize ();

				// Subtracting 90 degrees points the object's up axis along the direction, so a
				// target to the right gives -90.
				float angle = Mathf.Atan2 (direction.y, direction.x) * Mathf.Rad2Deg - 90;
				float smoothAngle = Mathf.SmoothDampAngle (transform.eulerAngles.z, angle, ref rotVelocity, leanSmoothTime);
				transform.rotation = Quaternion.Euler (0, 0, smoothAngle);
			} else {
				// Near the target, the lean eases back to upright.
				float angle = 0;
				float smoothAngle = Mathf.SmoothDampAngle (transform.eulerAngles.z, angle, ref rotVelocity, leanSmoothTime);
				transform.rotation = Quaternion.Euler (0, 0, smoothAngle);
			}
		}

		transform.position = slerp;
	}
}
