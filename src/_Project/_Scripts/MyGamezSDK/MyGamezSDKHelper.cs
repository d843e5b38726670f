#define MYGAMEZSDK_LOG
using UnityEngine;
using MyGamez.SDK;

/// Helper singleton to encapsulate MyGamez SDK components so they can be
/// made accessible to the rest of the game.
public class MyGamezSDKHelper : SingletonMonoBehaviour<MyGamezSDKHelper>
{
	
	/// <summary>
	/// Operator names are compared as plain strings wherever GetOperator's result is used.
	/// </summary>
	public class Operators {
		public const string None = "None";
		public const string Evaluation = "Evaluation";
		public const string ChinaMobile = "ChinaMobile";
		public const string ChinaTelecom = "ChinaTelecom";
		public const string ChinaUnicom = "ChinaUnicom";
	}
	[Header("-Testing-")]
	public string debugOperator; // override the operator for test purposes
	
	[SerializeField]
	private bool debugAudioOverrideEnabled;
	
	[SerializeField]
	private eAudioSetting debugAudioOverride = eAudioSetting.GameSettings;
	
	private eAudioSetting m_AudioSetting = eAudioSetting.Unknown;
	
	/// Should we have sounds unmuted
	public eAudioSetting AudioSetting
	{
		// Unknown is replaced with GameSettings on first read, so this getter never returns
		// Unknown.
		get {
			if (m_AudioSetting == eAudioSetting.Unknown)
				AudioSetting = eAudioSetting.GameSettings;
			return m_AudioSetting;
		}
		set {
			m_AudioSetting = value;
		}
	}

    /// <summary>
    /// Always reports Operators.None.
    /// </summary>
    public string GetOperator()
    {
        return Operators.None;
    }
    
	public void OnApplicationPause( bool pause )
	{
		
	}
	public void OnApplicationQuit()
	{
	}

	/// Indicates the volume setting.
	/// If not using the game setting, mute or unmute perminently
	public enum eAudioSetting {
		/// Song unmuted
		Off = 0,
		/// Song muted
		On = 1,
		/// Send mute / unmute based on current object state
		GameSettings = 2,
		/// Unknown
		Unknown = 3
	}
}
