/*
 * Lets a spline carry an owner object and collects, by a recursive walk over segment connections,
 * the splines of a chosen subtype reachable from it, optionally only those with a given owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class SplineTBase<TOwner> : CurvySpline where TOwner : UnityEngine.Object {
	[HideInInspector]
	public TOwner owner;

	public void FindAllConnectedSplines<TSpline>(ref List<TSpline> uniqueSet, TOwner restrictToOwner) 
		where TSpline : SplineTBase<TOwner> {
		if (this is TSpline) {
			if (uniqueSet.Contains(this as TSpline)) {
				return;
			}
			if (restrictToOwner == null || owner == restrictToOwner) {
				uniqueSet.Add(this as TSpline);
			}
		}

		for (int i = 0; i < this.Transform.childCount; i++) {
			var trans = this.Transform.GetChild(i);
			var segment = trans.GetComponent<CurvySplineSegment>();
			CurvySplineSegment counterpartConn = null;
			if (segment.Connection != null) {
				counterpartConn = segment.Connection.GetCounterpart(segment);
			}
			// j starts at -1 so the first pass visits the counterpart of the segment's own
			// Connection, then each ConnectedBy entry in turn. Only TSpline splines that pass the
			// owner filter are entered, and the Contains check above stops cycles from recursing
			// forever.
			int j = -1;
			while (true) {
				if(counterpartConn != null && counterpartConn.Spline is TSpline) {
					TSpline counterpartSpline = (counterpartConn.Spline as TSpline);
					if (restrictToOwner == null || (counterpartSpline).owner == restrictToOwner) {
						(counterpartSpline).FindAllConnectedSplines<TSpline>(ref uniqueSet, restrictToOwner);
					}
				}
				j++;
				if (j >= segment.ConnectedBy.Count) {
					break;
				}
				counterpartConn = segment.ConnectedBy[j];
			}
		}
	}

	public List<T> FindAllConnectedSplines<T>( TOwner restrictToOwner ) where T : SplineTBase<TOwner> {
		var list = new List<T>();
		this.FindAllConnectedSplines(ref list, restrictToOwner);
		return list;
	}
}
