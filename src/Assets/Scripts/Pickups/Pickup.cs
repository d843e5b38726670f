/*
 * Serializable data record for one kind of pickup: its identity and flag bits, gameplay values
 * such as duration and cooldown, and the audio and effect objects used on collection or while
 * active.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Pickup
{
	[Flags]
	public enum eFlags
	{
		PlaceholderPickup		= (1 << 0),
		SkateboardPowerup		= (1 << 1),
	}

	[Header("~ Meta ~")]
	public string				m_Name;
	public ePickups				m_Type;
	[EnumFlags(typeof(eFlags))]
	public eFlags				m_Flags;

	[Header("~ Gameplay ~")]
	public int					m_Value;
	public bool					m_Collect;
	public float				m_Duration;
	public float				m_UpgradeDuration;
	public float				m_CoolDown;
	public bool					m_AddTime;
	public PlaceholderPickupMgr.PickupData m_PlaceholderPickupData;

	[Header("~ Effects ~")]
	public bool					m_PitchChange;
	public AudioPoolClip		m_AudioOnPickedUp;
	public AudioPoolClip		m_AudioLoop;
	public GameObject			m_EffectOnPickedUp;
	public GameObject			m_EffectLooping;
	
	public bool HasFlags(eFlags lFlags)
	{
		// True only when every bit in lFlags is set, so passing zero always returns true.
		return (m_Flags & lFlags) == lFlags;
	}
}
