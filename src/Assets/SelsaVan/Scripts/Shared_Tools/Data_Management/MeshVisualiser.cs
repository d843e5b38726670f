/*
 * Collects meshes with their matrices and materials from a GameObject hierarchy, then draws them
 * with Graphics.DrawMesh or as gizmo boxes under a caller-supplied local-to-world matrix.
 * BuildGameObject and AddModel fill the shared models list, and the draw methods read from it.
 * DestroyMeshes frees the meshes baked here and empties the list, so call it before rebuilding.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshVisualiser
{

	public void AddModel(Model m)
	{
		models.Add(m);
	}

	/// <summary>
	/// Inactive children are included, but disabled renderers are skipped. Each stored matrix maps
	/// a renderer into the space that worldToLocalMatrix defines.
	/// </summary>
	public void BuildGameObject(GameObject source, Matrix4x4 worldToLocalMatrix)
	{
		Component[] meshRenderers = source.GetComponentsInChildren(typeof(MeshRenderer), true);

		foreach (MeshRenderer mr in meshRenderers)
		{
			if (!mr.enabled)
			{
				continue;
			}

			Mesh mesh = mr.GetComponent<MeshFilter>().sharedMesh;
			if (mesh != null)
			{
				models.Add(new Model { mesh = mesh,
									 matrix = worldToLocalMatrix * mr.transform.localToWorldMatrix,
									 materials = new List<Material>(mr.sharedMaterials), destroyMesh = false });
			}
			else
			{
				Debug.LogWarning("[TrackBuilder] Mesh Filter is missing mesh in ProxyPrefab's prefab:" + mr.name + " in sourceObj:"+source, mr.gameObject);
			}
		}

		Component[] skinnedMeshRenderers = source.GetComponentsInChildren(typeof(SkinnedMeshRenderer), true);
		foreach (SkinnedMeshRenderer mr in skinnedMeshRenderers)
		{
			if (!mr.enabled)
			{
				continue;
			}

			// Skinned meshes are baked into a new mesh that this list owns, which is why
			// destroyMesh is true.
			Mesh mesh = new Mesh();
			mr.BakeMesh(mesh);
			mr.name = "BakedSkinMeshRenderer:" + source.name;
			models.Add(new Model { mesh = mesh,
								 matrix = worldToLocalMatrix * mr.transform.localToWorldMatrix,
								 materials = new List<Material>(mr.sharedMaterials), destroyMesh = true });
		}

		Component[] children = source.GetComponentsInChildren(typeof(ProxyPrefab), true);

		foreach (ProxyPrefab pp in children)
		{
			if (!pp.enabled || !pp.prefab || !pp.gameObject.activeSelf)
			{
				continue;
			}

			// Multiplying by the prefab's own world-to-local matrix cancels its root placement, so
			// its contents are drawn as if the prefab root sat at the proxy's transform.
			BuildGameObject(pp.prefab,
							worldToLocalMatrix * pp.transform.localToWorldMatrix * pp.prefab.transform.worldToLocalMatrix);
		}
	}

    public void DestroyMeshes(){
        foreach (var m in models) {
            // Only meshes baked here are destroyed; shared meshes taken from MeshFilters are left
            // alone.
            if (m.destroyMesh) {
                GameObject.DestroyImmediate(m.mesh);
            }
        }
        models.Clear();
    }

    public void DrawMeshes(Matrix4x4 localToWorldMatrix)
    {
        foreach (var m in models) {
            for (int i = 0; i < m.mesh.subMeshCount; i++) {
                // Each submesh gets its own draw on layer 0. Submesh i uses material i, or null
                // when the material list is shorter than the submesh count.
                Graphics.DrawMesh(m.mesh, localToWorldMatrix * m.matrix, i < m.materials.Count ? m.materials[i] : null, 0, null, i);
            }
        }
    }

    public void DrawGizmos(Color col, Matrix4x4 localToWorldMatrix)
    {
        Gizmos.color = col;
        foreach (var m in models) {
            Gizmos.matrix = localToWorldMatrix * m.matrix;
            Gizmos.DrawCube(m.mesh.bounds.center, m.mesh.bounds.size);
        }
        Gizmos.matrix = Matrix4x4.identity;
    }

    public void DrawGizmos(Matrix4x4 localToWorldMatrix)
    {
        foreach (var m in models) {
            Gizmos.matrix = localToWorldMatrix * m.matrix;
            Gizmos.DrawCube(m.mesh.bounds.center, m.mesh.bounds.size);
        }
        Gizmos.matrix = Matrix4x4.identity;
    }

    public struct Model{

        public Mesh mesh;
        public Matrix4x4 matrix;
        public List<Material> materials;
        public bool destroyMesh;
    }

    List<Model> models = new List<Model>();
}
