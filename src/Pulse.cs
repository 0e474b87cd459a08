/*
 * Each frame overwrites scale and Z rotation from sine waves of game time; as 0.5 + sin spans -0.5
 * to 1.5, a pulse factor of 0.2 swings scale between 0.9 and 1.3.
 */
using UnityEngine;

public class Pulse : MonoBehaviour
{
	[Header("Settings")]
	[SerializeField] [Range(0f, 1f)] private float m_pulseFactor;
	[SerializeField] [Range(0f, 5f)] private float m_pulseFrequency;
	[SerializeField] [Range(0f, 90f)] private float m_rotateFactor;
	[SerializeField] [Range(0f, 5f)] private float m_rotateFrequency;

	void Update()
	{
		// Scale
		transform.localScale = Vector3.one + Vector3.one * (0.5f + Mathf.Sin(Time.time * m_pulseFrequency)) * m_pulseFactor;

		// Rotate
		transform.localRotation = Quaternion.identity * Quaternion.Euler(0f, 0f, (0.5f + Mathf.Sin(Time.time * m_rotateFrequency)) * m_rotateFactor);
	}
}
