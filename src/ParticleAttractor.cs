/*
 * Each frame points every live particle, up to 1000, at the Attractor transform with speed 10,
 * replacing its velocity, then writes them back.
 */
using UnityEngine;

public class ParticleAttractor : MonoBehaviour {

	[SerializeField]
	private Transform Attractor;

	private int particleCount;
	private Vector3 velocity;
	private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];

	
	void Start()
	{

	}
	
	void Update ()
	{
		particleCount = particleSystem.GetParticles(particles);
		velocity = Attractor.position - transform.position;
		for (int i = 0; i < particleCount; i++) 
		{
			particles[i].velocity = Vector3.Normalize(Attractor.position - particles[i].position) * 10;
		}
		particleSystem.SetParticles(particles, particleCount);        
	}
}
