/*
 * Keeps the focus object near the origin. Once it drifts past relocationDistance, every direct
 * child of the scene root is shifted by the negated focus position, with rigidbodies moved through
 * MovePosition and transforms moved directly. World-space particles do not follow transforms, so
 * their live particles are offset too, recursively through each child's hierarchy.
 */
using UnityEngine;

public class SceneTransposer : MonoBehaviour {

	[Range(50, 10000)]
	public float relocationDistance = 50;
	public Transform focusObject;
	public Transform gameSceneRoot;

	private ParticleSystem.Particle[] worldSpaceParticles;
	
	void Start () {
		//Increase this allocation if you plan to use more particles in a single system.
		worldSpaceParticles = new ParticleSystem.Particle[16384];
	}
	
	void Update () {

		if (focusObject != null && gameSceneRoot != null) {
			// With a distance of 50, a focus at (30, 0, 45) has a magnitude of about 54.1, so
			// everything shifts by (-30, 0, -45).
			if(focusObject.localPosition.magnitude >= relocationDistance) {
				ExecuteMove(-focusObject.localPosition);
			}
		}
	}

	private void ExecuteMove(Vector3 delta) {
		for(int i = 0; i < gameSceneRoot.childCount; ++i) {
			Transform child = gameSceneRoot.GetChild(i);

			if (child.GetComponent<Rigidbody>() != null) {
				child.GetComponent<Rigidbody>().MovePosition(child.GetComponent<Rigidbody>().position + delta);
			}

			child.localPosition += delta;
			MoveWorldSpaceParticles(child, delta);
		}
	}

	private void MoveWorldSpaceParticles(Transform node, Vector3 delta) {	
		ParticleSystem ps = node.GetComponent<ParticleSystem>();
		
		if (ps != null && ps.simulationSpace == ParticleSystemSimulationSpace.World) {
			// GetParticles fills at most the buffer's 16384 slots, and only that many particles
			// are moved and written back.
			int particleCount = ps.GetParticles(worldSpaceParticles);
			Debug.Log("Particle relocation count: " + particleCount);

			for(int i = 0; i < particleCount; ++i) {
				worldSpaceParticles[i].position = worldSpaceParticles[i].position + delta;
			}

			ps.SetParticles(worldSpaceParticles, particleCount);
		}

		for(int i = 0; i < node.childCount; ++i) {
			this.MoveWorldSpaceParticles(node.GetChild(i), delta);
		}
	}
}
