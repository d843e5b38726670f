/*
 * Records a trail of positions from MiderelController's transform and places follower objects
 * along it at a set distance behind. FollowManager resets the trail on Start. While the game runs,
 * each LateUpdate adds a point when the transform has moved more than one unit from the newest
 * point. Each FollowObject asks the manager every Update to position and turn its transform at its
 * m_Distance along the trail.
 */
using System.Collections.Generic;

using UnityEngine;

public class FollowManager : SingletonMonoBehaviour<FollowManager>
{
	public class ScyllaFollow
	{
		public Vector3 m_Rotation;
		public Vector3 m_Position;
		/// <summary>
		/// The gap from this point to the next older one; the oldest point keeps 0.
		/// </summary>
		public float m_Distance;

		public ScyllaFollow(Vector3 lPos, Vector3 lRot)
		{
			this.m_Position = lPos;
			this.m_Rotation = lRot;
		}
	}

	private List<FollowManager.ScyllaFollow> m_FollowList = new List<FollowManager.ScyllaFollow>(128);

	private void Start()
	{
		this.ResetMovement();
	}

	private void LateUpdate()
	{
		if (SingletonMonoBehaviour<MiderelController>.Instance.GameRunning) {
			this.RecordTrail();
		}
	}

	private void RecordTrail()
	{
		if (Vector3.Distance(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position, this.m_FollowList[0].m_Position) > 1f) {
			// Points are kept newest first. When Count exceeds 16, the oldest is dropped before
			// inserting, so the trail holds at most 17 points.
			if (this.m_FollowList.Count > 16) {
				this.m_FollowList.RemoveAt(this.m_FollowList.Count - 1);
			}
			this.m_FollowList.Insert(0, new FollowManager.ScyllaFollow(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position, SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation.eulerAngles));
			this.m_FollowList[0].m_Distance = Vector3.Distance(this.m_FollowList[0].m_Position, this.m_FollowList[1].m_Position);
		}
	}

	public void ResetMovement()
	{
		this.m_FollowList.Clear();
		// A reset seeds two points, the current position and one 20 units back on world z, so
		// followers have a segment to sit on before any movement.
		this.m_FollowList.Add(new FollowManager.ScyllaFollow(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position + new Vector3(0f, 0f, -20f), SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation.eulerAngles));
		this.m_FollowList.Insert(0, new FollowManager.ScyllaFollow(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position, SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation.eulerAngles));
		this.m_FollowList[0].m_Distance = Vector3.Distance(this.m_FollowList[0].m_Position, this.m_FollowList[1].m_Position);
	}

	/// <summary>
	/// Walks the trail, adding the live gap to the newest point and then each segment length until
	/// the sum passes lNewDistance, and then interpolates within that segment. For example, with a
	/// live gap of 0.5, segments of 1.2 and 1.5 and a distance of 2, the sum is 1.7 after i=0 and
	/// 3.2 after i=1, so t = (2−1.7)/1.5 = 0.2 between points 1 and 2.
	/// </summary>
	public void UpdateDistance(float lNewDistance, Transform lTransfrom)
	{
		float num = Vector3.Distance(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position, this.m_FollowList[0].m_Position);
		float t = 0f;
		for (int i = 0; i < this.m_FollowList.Count; i++) {
			num += this.m_FollowList[i].m_Distance;
			if (num > lNewDistance) {
				// If the distance reaches beyond the trail, the transform is not moved.
				if (i >= this.m_FollowList.Count - 1) {
					return;
				}
				num -= this.m_FollowList[i].m_Distance;
				t = 1f / this.m_FollowList[i].m_Distance * (lNewDistance - num);
				// Trail points are world positions written as localPosition, so the two match only
				// when the follower's parent has an identity transform.
				lTransfrom.localPosition = Vector3.Lerp(this.m_FollowList[i].m_Position, this.m_FollowList[i + 1].m_Position, t);
				// The follower turns toward the newer point and blends 10% of the way each call,
				// easing into the new heading over several frames.
				Quaternion to = Quaternion.LookRotation(this.m_FollowList[i].m_Position - lTransfrom.localPosition);
				lTransfrom.localRotation = Quaternion.Lerp(lTransfrom.localRotation, to, 0.1f);
				return;
			}
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		if (this.m_FollowList != null && this.m_FollowList.Count > 1) {
			for (int i = 0; i < this.m_FollowList.Count; i++) {
				Gizmos.DrawSphere(this.m_FollowList[i].m_Position, 0.1f);
			}
		}
	}
}
public class FollowObject : MonoBehaviour
{
	public float m_Distance;

	private Transform m_Transform;

	private void Awake()
	{
		this.m_Transform = base.transform;
	}

	private void Update()
	{
		if (SingletonMonoBehaviour<MiderelController>.Instance.GameRunning) {
			// Followers are placed in Update, before the manager's LateUpdate adds this frame's
			// point, so they use the trail as it stood at the previous frame.
			SingletonMonoBehaviour<FollowManager>.Instance.UpdateDistance(this.m_Distance, this.m_Transform);
		}
	}
}
