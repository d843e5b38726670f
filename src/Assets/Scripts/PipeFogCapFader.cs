/*
 * Fades a mesh by camera distance. Each frame it measures the distance to the main camera, or to
 * testCamera when there is no main camera, and maps it through alphaCurve. The resulting alpha is
 * written into a per-object copy of referenceMaterial, which is destroyed along with the
 * component.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class PipeFogCapFader : MonoBehaviour
{
	private MeshRenderer _meshRenderer;
	private MeshRenderer meshRenderer
	{
		get
		{
			if (!_meshRenderer)
			{
				_meshRenderer = GetComponent<MeshRenderer>();
			}
			return _meshRenderer;
		}
	}
	private Transform _thisTransform;
	private Transform thisTransform
	{
		get
		{
			if (!_thisTransform)
			{
				_thisTransform = transform;
			}
			return _thisTransform;
		}
	}

	public Material referenceMaterial;
	public AnimationCurve alphaCurve;
	public float maxDistance;
	public float minDistance;
	public Camera testCamera;

	private Material materialInstance;

	private void OnDestroy()
	{
		if (materialInstance)
		{
			Destroy(materialInstance);
			materialInstance = null;
		}
	}

	private void OnDrawGizmos()
	{
	}

	private void Update()
	{
		if (alphaCurve == null)
			return;
		if (referenceMaterial == null)
			return;

		Vector3 cameraPos;
		if (Camera.main != null)
		{
			cameraPos = Camera.main.transform.position;
		}
		else if (testCamera != null)
		{
			cameraPos = testCamera.transform.position;
		}
		else
		{
			return;
		}

		if (materialInstance == null)
		{
			materialInstance = Instantiate(referenceMaterial) as Material;
			meshRenderer.material = materialInstance;
		}

		float dist = Vector3.Distance(cameraPos, thisTransform.position);
		// This maps maxDistance to 0 and minDistance to 1. For example, with max 100, min 20 and a
		// distance of 60: (60-100)/(20-100) = 0.5.
		float evalTime = (dist - maxDistance) / (minDistance - maxDistance);
		float alpha = alphaCurve.Evaluate(evalTime);

		materialInstance.color = new Color(referenceMaterial.color.r, referenceMaterial.color.g, referenceMaterial.color.b, alpha);
	}
}
