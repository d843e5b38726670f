using UnityEngine;
using System.Collections.Generic;

//! Transform must be direcetional (i.e have no rotation)
public class CreateSplineFromTriStrip
{
	/// <summary>
	/// Clears spl, then builds one control point per distinct vertex, in the order the triangles
	/// are visited.
	/// </summary>
	public static void Create(CurvySpline spl, Mesh mesh, Transform localTransform = null, int startVert = 0, int skipVert = 0, bool clockwise=false, bool flippedDirection=false)
	{
		spl.Clear();
		
		int numberOfSides = mesh.triangles.Length/3;

		// first step
		// check on which side of the mesh the triangles are
		// for every side this is the path of vertices for the spline to take

		// for each side we need to check each vertice
		List<Vector3> verts = new List<Vector3>();
		CurvySplineSegment segment;
		for(int side = 0; side < numberOfSides; ++side)
		{
			// the rotation from 'clockwise' to 'anti-clockwise' (or vice-versa)
			int dir = (clockwise) ? 1 : -1;

			// we know that the triangles index the vertices, in groups of 3 (3 vertices in a triangle)
			// so we need to go through all 3, checking if the relevant vert is on the side
			for(int sideVert = 0, i = startVert; sideVert < 3; ++sideVert, i = (int)Mathf.Repeat(i+dir, 3))
			{
				// The skipped corner still counts as one of the three steps; with the defaults,
				// corner 0 is skipped.
				if(i == skipVert)
					continue;

				// get the vertice
				int index = mesh.triangles[side * 3 + i];
				Vector3 _vertice = mesh.vertices[index];

				// get the vertice on the node
				if(localTransform != null)
					_vertice = localTransform.TransformPoint(_vertice);
				
				// only add it if it isn't already in our list
				if(!verts.Contains(_vertice))
					verts.Add(_vertice);
			}
		}
		
		if(flippedDirection)
			verts.Reverse();

		// second step
		// create the spline using each vert as a control point
		segment = null;
		for(int i = 0; i < verts.Count; ++i)
		{
			CurvySplineSegment cps = spl.Add(segment, false);
			cps.Position = verts[i];

			// A single vertex faces forward; the last one faces along the edge coming into it.
			Vector3 dir = Vector3.forward;
			if(i < verts.Count-1)
				dir = verts[i+1] - verts[i];
			else if(verts.Count > 1)
				dir = verts[i] - verts[i-1];

			cps.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);

			segment = cps;
		}

		// Granularity is set before the refresh so it takes effect at once.
		spl.Granularity = 4;

		// third step
		spl.Refresh();
	}

	public static void OrientSplineCPsInDirection(CurvySpline spl)
	{
		for(int i = 0; i < spl.ControlPoints.Count; ++i)
		{
			CurvySplineSegment cps = spl.ControlPoints[i];
			
			Vector3 dir = Vector3.forward;
			if(i < spl.ControlPointCount-1)
				dir = spl.ControlPoints[i+1].Position - cps.Position;
			else if(spl.ControlPointCount > 1)
				dir = cps.Position - spl.ControlPoints[i-1].Position;
			
			cps.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
		}
	}
}
