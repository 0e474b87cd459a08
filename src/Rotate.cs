using UnityEngine;

public class Rotate : MonoBehaviour
{
	public bool canRot = true;
	Vector3 rot = new Vector3();
	// Use this for initialization
	void Start()
	{
		canRot = true;
	}

	// Update is called once per frame
	void Update()
	{
		if (canRot)
		{
			// Turns at 5 degrees per second around world up, independent of frame rate.
			transform.Rotate(Vector3.up * 5 * Time.deltaTime);

		}
	}

}
