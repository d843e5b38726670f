/*
 * Keeps a fixed row of missions as a queue, where pushing a mission moves the others toward slot 0
 * and drops the oldest. The group saves itself to JSON and reloads by asking the MissionManager
 * pool for each mission by name. Slots whose name the pool does not return stay null, and
 * PopulateNulls fills them with random pooled missions.
 */
using System.Collections.Generic;

[System.Serializable]
public class MissionGroup
{
	public string m_debugName = "";

	public Mission[] m_missions = new Mission[MISSIONS_PER_GROUP];

	public const int MISSIONS_PER_GROUP = 3;

	public const int kVersion = 1;

	public MissionGroup()
	{
		this.m_missions = new Mission[MISSIONS_PER_GROUP];
	}

	/// <summary>
	/// Slot 0 holds the earliest-pushed mission still in the group.
	/// </summary>
	public Mission TopMission
	{
		get
		{
			return this.m_missions[0];
		}
	}

	public Mission[] Missions
	{
		get
		{
			return this.m_missions;
		}
	}

	public void PushMission(Mission lNewMission)
	{
		if (lNewMission == null)
		{
			return;
		}
		lNewMission.ResetMission();
		// Shifts each mission one slot forward, dropping slot 0; with three slots, [A,B,C] pushed
		// with D becomes [B,C,D].
		for (int i = 0; i < this.m_missions.Length - 1; i++)
		{
			this.m_missions[i] = this.m_missions[i + 1];
		}
		this.m_missions[this.m_missions.Length - 1] = lNewMission;
	}

	public Mission GetMission(string lMissionName)
	{
		for (int i = 0; i < this.m_missions.Length; i++)
		{
			// Returns the first mission whose name matches, or null after a full scan finds none.
			if (this.m_missions[i].m_Name.Equals(lMissionName))
			{
				return this.m_missions[i];
			}
		}
		return null;
	}

	public string[] GetGroupIDs()
	{
		string[] array = new string[this.m_missions.Length];
		for (int i = 0; i < this.m_missions.Length; i++)
		{
			array[i] = this.m_missions[i].m_Name;
		}
		return array;
	}

	public void ResetSessionProgress()
	{
		for (int i = 0; i < this.m_missions.Length; i++)
		{
			// Only episode-length missions lose their progress here.
			if (this.m_missions[i].m_MissionLength == MissionManager.EMissionLength.EPISODE)
			{
				this.m_missions[i].ResetProgress();
			}
		}
	}

	public void ToJSON(JSONBuilder builder)
	{
		builder.BeginObject();
		builder.AppendValue("kVersion", 1);
		builder.AppendValue("m_debugName", this.m_debugName);
		builder.BeginArray("m_missions");
		for (int i = 0; i < this.m_missions.Length; i++)
		{
			builder.BeginArrayElement();
			this.m_missions[i].ParametersToJSON(builder);
			builder.EndArrayElement();
		}
		builder.EndArray();
		builder.EndObject();
	}

	public bool FromJSON(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return false;
		}
		Dictionary<string, object> dictionary = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
		long num = (long)dictionary["kVersion"];
		this.m_debugName = (string)dictionary["m_debugName"];
		List<object> list = (List<object>)dictionary["m_missions"];
		// The array takes the saved count, which can differ from MISSIONS_PER_GROUP.
		this.m_missions = new Mission[list.Count];
		for (int i = 0; i < this.m_missions.Length; i++)
		{
			Dictionary<string, object> dictionary2 = (Dictionary<string, object>)list[i];
			this.m_missions[i] = SingletonMonoBehaviour<MissionManager>.Instance.GetMissionFromPool(dictionary2["m_Name"] as string);
			if (this.m_missions[i] != null)
			{
				this.m_missions[i].RestoreFromJSON(dictionary2);
			}
		}
		return true;
	}

	public void PopulateNulls()
	{
		for (int i = 0; i < this.m_missions.Length; i++)
		{
			if (this.m_missions[i] == null)
			{
				// Replaces a slot left empty, such as by an unknown name in FromJSON, with a
				// freshly reset pooled mission.
				this.m_missions[i] = SingletonMonoBehaviour<MissionManager>.Instance.PopRandomPooledMission(0);
				this.m_missions[i].ResetMission();
			}
		}
	}
}
