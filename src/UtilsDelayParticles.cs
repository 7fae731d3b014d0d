/*
 * Hides every child particle system at start and shows it again 0.1 seconds later, each time
 * advancing it by one second so it appears to be already running.
 */
using UnityEngine;
using System.Collections;

public class UtilsDelayParticles : MonoBehaviour 
{
	private const float kParticleDelay = 0.1f;
	
	private void Start () 
	{
		StartCoroutine(ShowParticleSystems(false, 0f));
		StartCoroutine(ShowParticleSystems(true, kParticleDelay));
	}

	private IEnumerator ShowParticleSystems(bool shouldShow, float actionDelay)
	{
		yield return new WaitForSeconds(actionDelay);

		// Passing true includes inactive objects, which the second pass needs after the first one
		// deactivated them.
		foreach(ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
		{
			if(p.transform.gameObject != this.gameObject)
			{
				p.transform.gameObject.SetActive(shouldShow);
				p.Simulate(1f);
			}
		}
	}
}
