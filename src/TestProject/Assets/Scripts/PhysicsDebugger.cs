/*
 * CapsuleCastQuery runs a capsule cast, keeps its inputs, hits and timing, and draws the swept
 * capsule and any hits as gizmos. PhysicsDebugger keeps a fixed pool of these query objects under
 * two child holders, inactive for unused and active for used. It hands them out as a ring buffer
 * that reuses the oldest once full. SetMaxQueries must run, as Awake does, before queries are
 * taken or read, since it builds the pool and empties the ring.
 */
using UnityEngine;
using System;

[Serializable]
public class CapsuleCastQuery : MonoBehaviour {
	public float fixedTime;
	public float realTime;
	public int frame;
	public Vector3 point1;
	public Vector3 point2;
	public float radius;
	public Vector3 direction;
	public bool hit;
	public RaycastHit[] hitList;
	public float distance;
	public int layerMask;

	public Color startColor = Color.blue;
	public Color endColor = Color.green;
	
	public bool Cast(Vector3 pPoint1, Vector3 pPoint2, float pRadius, Vector3 pDirection, out RaycastHit pHitInfo, float pDistance, int pLayerMask)
	{
		hit = Physics.CapsuleCast (pPoint1, pPoint2, pRadius, pDirection, out pHitInfo, pDistance, pLayerMask);
		// Log query
		fixedTime = Time.fixedTime;
		realTime = Time.realtimeSinceStartup;
		frame = Time.frameCount;
		point1 = pPoint1;
		point2 = pPoint2;
		radius = pRadius;
		direction = pDirection;
		// Cast keeps only the single hit info, so the list has one entry; on a miss hit is false
		// and the list is not drawn.
		hitList = new RaycastHit[]{pHitInfo};
		distance = pDistance;
		layerMask = pLayerMask;
		return hit;
	}
	
	public RaycastHit[] CastAll(Vector3 pPoint1, Vector3 pPoint2, float pRadius, Vector3 pDirection, float pDistance, int pLayerMask)
	{
		hitList = Physics.CapsuleCastAll (pPoint1, pPoint2, pRadius, pDirection, pDistance, pLayerMask);
		hit = hitList.Length > 0;
		// Log query
		fixedTime = Time.fixedTime;
		realTime = Time.realtimeSinceStartup;
		frame = Time.frameCount;
		point1 = pPoint1;
		point2 = pPoint2;
		radius = pRadius;
		direction = pDirection;
		distance = pDistance;
		layerMask = pLayerMask;
		return hitList;
	}
	
	public void OnDrawGizmos()
	{
		DrawGizmos (false);
	}
	
	public void OnDrawGizmosSelected()
	{
		DrawGizmos (true);
	}
	
	private void DrawGizmos(bool pSelected)
	{
		Color s = startColor;
		Color e = endColor;
		// A hit swaps both colours for dark red to red.
		if (hit) {
			s = new Color(0.3f, 0f, 0f, 1f);
			e = new Color (1f, 0f, 0f, 1f);
		}
		Gizmos.color = s;
		PhysicsDebugger.DrawCapsuleGizmo (point1, point2, radius);
		// One segment per radius of travel, at least one: distance 10 and radius 2 give 5
		// segments, each a fifth of the path, shaded from the start colour to the end colour.
		int steps = Mathf.Max (1, Mathf.RoundToInt (distance / radius));
		Vector3 path = direction * distance;
		for (int i = 0; i < steps; i++)
		{
			float colorLerp = (float)i / (float)steps;
			float positionLerp = (float)(i+1) / (float)steps;
			Gizmos.color = Color.Lerp(s, e, positionLerp);
			Gizmos.DrawLine(point1 + colorLerp * path, point1 + positionLerp * path);
			Gizmos.DrawLine(point2 + colorLerp * path, point2 + positionLerp * path);
		}
		Gizmos.color = e;
		PhysicsDebugger.DrawCapsuleGizmo (point1+path, point2+path, radius);
		if (hit) {
			Gizmos.color = Color.red;
			for(int i = 0; i < hitList.Length; i++) {
				Gizmos.DrawRay(hitList[i].point, hitList[i].normal * 3f);
				Gizmos.DrawSphere(hitList[i].point, radius/2f);
			}
		}
	}
}



public class PhysicsDebugger : MonoBehaviour {
	[SerializeField][HideInInspector]
	private int _maxQueryCount = 4;

	[Header("~ Settings ~")]
	public bool enableHistory = true;

	public int maxQueryCount {get {return _maxQueryCount;} }

	[HideInInspector]
	public Transform _transform;
	[SerializeField][HideInInspector]
	private Transform	activeQueries;
	[SerializeField][HideInInspector]
	private Transform	inactiveQueries;

	[SerializeField][HideInInspector]
	public int 	queryPos;
	[SerializeField][HideInInspector]
	public int	queryCount;
	
	private CapsuleCastQuery[] queries = new CapsuleCastQuery[0];

	void Awake()
	{
		// Save components
		_transform = transform;

		queryPos = 0;
		queryCount = 0;

		activeQueries = new GameObject ("Active Queries").transform;
		activeQueries.parent = _transform;
		inactiveQueries = new GameObject ("Inactive Queries").transform;
		inactiveQueries.parent = _transform;
		// Children of an inactive object are inactive in the hierarchy, so a query parked here
		// stays hidden until GetNextQuery moves it under the active holder.
		inactiveQueries.gameObject.SetActive (false);
		queries = new CapsuleCastQuery[0];
		SetMaxQueries (maxQueryCount);
	}
	
	private CapsuleCastQuery GetNextQuery()
	{
		// Past the end the position wraps to 0 without raising queryCount, so the count stops at
		// maxQueryCount and the oldest slot is reused.
		if (queryPos >= maxQueryCount)
		{
			queryPos = 0;
		}
		else
		{
			queryCount++;
		}
		queries[queryPos].transform.parent = activeQueries;
		queries [queryPos].name = "Query " + Time.frameCount;
		return queries[queryPos++];
	}
	
	public CapsuleCastQuery GetQuery(int pIndex)
	{
		// Index 0 is the oldest kept query. With 4 slots after 5 queries, queryPos is 1 and
		// queryCount is 4, so index 0 maps to slot 1, the second query taken. Adding
		// queries.Length keeps the sum non-negative.
		return queries [(queryPos - queryCount + pIndex + queries.Length) % (queries.Length)];
	}

	/// <summary>
	/// Forwards to Physics without recording a query.
	/// </summary>
	public bool CapsuleCast(Vector3 pPoint1, Vector3 pPoint2, float pRadius, Vector3 pDirection, out RaycastHit pHitInfo, float pDistance, int pLayerMask)
	{
		return Physics.CapsuleCast (pPoint1, pPoint2, pRadius, pDirection, out pHitInfo, pDistance, pLayerMask);
	}
	
	public RaycastHit[] CapsuleCastAll(Vector3 pPoint1, Vector3 pPoint2, float pRadius, Vector3 pDirection, float pDistance, int pLayerMask)
	{
		return Physics.CapsuleCastAll (pPoint1, pPoint2, pRadius, pDirection, pDistance, pLayerMask);
	}
	
	public void SetMaxQueries(int pQueries)
	{
		// Shrinking destroys the query objects beyond the new size.
		if (pQueries < queries.Length) {
			for(int i = pQueries; i < queries.Length; i++)
			{
				Destroy(queries[i].gameObject);
				queries[i] = null;
			}
		}
		CapsuleCastQuery[] lNewItems = new CapsuleCastQuery[pQueries];
		// Growing creates objects for the added slots. Kept ones are copied over, and all of them
		// go back under the inactive holder.
		for (int i = queries.Length; i < lNewItems.Length; i++) {
			lNewItems[i] = new GameObject().AddComponent<CapsuleCastQuery>();
		}
		for (int i = 0; i < pQueries; i++) {
			if(i < queries.Length)
			{
				lNewItems[i] = queries[i];
			}
			lNewItems[i].transform.parent = inactiveQueries;
		}
		queries = lNewItems;
		_maxQueryCount = pQueries;
		// The ring restarts empty, since old positions may not fit the new size.
		queryPos = 0;
		queryCount = 0;
	}
	
	public void ClearQueries()
	{
		for (int i = 0; i < queries.Length; i++) {
			queries[i].transform.parent = inactiveQueries;
		}
		queryPos = 0;
		queryCount = 0;
	}

	public static void DrawCapsuleGizmo(Vector3 point1, Vector3 point2, float radius)
	{
		Gizmos.DrawWireSphere (point1, radius);
		Gizmos.DrawWireSphere (point2, radius);
		Gizmos.DrawLine (point1, point2);
	}
	
	public void TestCast()
	{
		Debug.LogError ("TEST not defined in code");
	}
}
