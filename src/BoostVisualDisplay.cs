/*
 * Plays a particle effect while the local racer is boosting and stops it when the boost ends. It
 * does this by subscribing to the racer controller's boost-start and boost-end events. If no racer
 * is assigned in the Inspector, Start polls each frame for RacerCore.LocalRacer and subscribes
 * once it appears. OnDisable unsubscribes from whichever racer ended up stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
public class BoostVisualDisplay : MonoBehaviour
{
	[SerializeField,Header("Player")] 
	private RacerCore m_localPlayer;

	[SerializeField, Header("Boost Effect")]
	private ParticleSystem m_boostParticles;

	void OnEnable()
	{
		// With no racer yet, subscribing is skipped here, and the TryGetPlayer coroutine
		// subscribes later instead.
		if (!m_localPlayer)
			return;

		m_localPlayer.Controller.OnBoostStart += StartBoostVisual;
		m_localPlayer.Controller.OnBoostEnd += StopBoostVisual;
	}

	void OnDisable()
	{
		if (!m_localPlayer)
			return;

		m_localPlayer.Controller.OnBoostStart -= StartBoostVisual;
		m_localPlayer.Controller.OnBoostEnd -= StopBoostVisual;
	}

	// Use this for initialization
	void Start()
	{
		// Falls back to the particle system on this object when none is assigned in the Inspector.
		if (!m_boostParticles)
			m_boostParticles = GetComponent<ParticleSystem>();

		if (m_localPlayer)
			return;

		StartCoroutine(TryGetPlayer());
	}

	IEnumerator TryGetPlayer()
	{
		// Yields one frame per try until RacerCore.LocalRacer returns a non-null racer.
		while (!m_localPlayer)
		{
			m_localPlayer = RacerCore.LocalRacer;
			yield return null;
		}

		m_localPlayer.Controller.OnBoostStart += StartBoostVisual;
		m_localPlayer.Controller.OnBoostEnd += StopBoostVisual;
	}

	private void StartBoostVisual()
	{
		if (m_boostParticles)
			m_boostParticles.Play();
	}
	private void StopBoostVisual()
	{
		if (m_boostParticles)
			m_boostParticles.Stop();
	}

}
