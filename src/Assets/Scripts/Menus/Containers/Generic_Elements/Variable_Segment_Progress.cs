using UnityEngine;

public class VariableSegmentedProgress : MonoBehaviour
{
	[Header("-= Dividers =-")]
	[SerializeField]
	private GameObject m_DividerTemplate;
	[SerializeField]
	private Transform m_DividerGroup;

	[Header("-= Segments =-")]
	[SerializeField]
	private GameObject m_SegmentTemplate;
	[SerializeField]
	private Transform m_SegmentGroup;
	[SerializeField]
	private int m_SegmentPadding;

	[Header("-= Other =-")]
	[SerializeField]
	private UIWidget m_Widget;

	private int m_Value;
	private int m_SegmentCount;

	public int Value
	{
		get
		{
			return m_Value;
		}
		set
		{
			// Clamps against the current segment count, so set SegmentCount first; while the count
			// is still 0, any Value clamps to 0.
			value = Mathf.Clamp(value, 0, m_SegmentCount);
			if(m_Value != value)
			{
				m_Value = value;
				RefreshDisplay();
			}
		}
	}

	public int SegmentCount
	{
		get
		{
			return m_SegmentCount;
		}
		set
		{
			// At least one segment, so RefreshDisplay never divides the height by a count of zero
			// from here.
			value = Mathf.Max(1, value);
			if(m_SegmentCount != value)
			{
				m_SegmentCount = value;
				RefreshDisplay();
			}
		}
	}
	
	/// <summary>
	/// Returns the first inactive segment, which is the next one to fill, or Vector3.zero when
	/// every segment is active.
	/// </summary>
	public Vector3 GetNextSegmentWorldLocation()
	{
		for(int i = 0; i < m_SegmentCount; ++i)
		{
			Transform segment = m_SegmentGroup.Find("Segment_"+i);
			if(!segment.gameObject.activeInHierarchy)
				return segment.position;
		}

		return Vector3.zero;
	}

	public void RefreshDisplay()
	{
		// Half the widget height below the centre; segments and dividers stack upward from there.
		Vector3 widgetTopLeft = Vector3.up * m_Widget.height * -0.5f;
		// The quotient is truncated before the cast: height 100 over 3 segments gives 33, not
		// 33.33.
		Vector3 segmentSize = Vector3.up * (float)(m_Widget.height/m_SegmentCount);

		// Update the total gameobject count if it goes different from the amount in Segment Size.
		if(m_SegmentCount != m_SegmentGroup.childCount) 
		{
			Debug.Log(string.Format("Segment count does not match current state Count({0}) Children({1}) Updating..", SegmentCount, m_SegmentGroup.childCount));

			//-= Delete current children bar elements =-
			Generic.DestroyChildren(m_DividerGroup);
			Generic.DestroyChildren(m_SegmentGroup);

			//-= Reset template state to active =-
			m_SegmentTemplate.SetActive(true);
			m_DividerTemplate.SetActive(true);

			//-= Create all the needed bar elements using the template as a base =-
			for(int i = 0; i < m_SegmentCount; ++i)
			{
				//-= Create a divider if the segment is not last =-
				if(i < m_SegmentCount - 1)
				{
					GameObject div = GameObject.Instantiate(m_DividerTemplate) as GameObject;
					div.name = "Divider_" + i;
					Generic.ObjectAttach(div.transform, m_DividerGroup);
					div.transform.localPosition = widgetTopLeft + segmentSize * (i+1);
				}

				//-= Create the segment and initialize its sprite =-
				GameObject seg = GameObject.Instantiate(m_SegmentTemplate) as GameObject;
				seg.name = "Segment_" + i;
				Generic.ObjectAttach(seg.transform, m_SegmentGroup);
				// Centred in its slot: height 100 and 4 segments gives slot 25, so segment 0 sits
				// at -37.5.
				seg.transform.localPosition = widgetTopLeft + (segmentSize * (i+0.5f));
				seg.GetComponent<UISprite>().height = Mathf.FloorToInt(segmentSize.y - (m_SegmentPadding * 0.5f));
			}

			//-= Set template states to inactive =-
			m_SegmentTemplate.SetActive(false);
			m_DividerTemplate.SetActive(false);
		}

		//-= Disable/Enable segment objects based on state =-
		for(int i = 0; i < m_SegmentCount; ++i)
		{
			// Find relies on the "Segment_i" names given above; segments below m_Value are shown,
			// and SetActive is called only on change.
			Transform segment = m_SegmentGroup.Find("Segment_"+i);
			if(!segment.gameObject.activeSelf && i < m_Value)
				segment.gameObject.SetActive(true);
			else if(segment.gameObject.activeSelf && i >= m_Value)
				segment.gameObject.SetActive(false);
		}
	}
}
