/*
 * Wraps ObscuredPrefs with typed get, set, increment and conversion helpers for a singleton of the
 * derived type. Every write sets a dirty flag instead of saving. LateUpdate calls
 * TryCommitChanges, which saves once and clears the flag, so many writes in one frame produce a
 * single save. Getters report whether the key existed and fill in a type-specific default when it
 * did not.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// <para>Store local, persistent user game data: i.e. coins, player name, etc.</para>
/// <para>Values are stored through obscured prefs.</para>
/// </summary>
public class UserBase<T> : SingletonMonoBehaviour<T> where T : UserBase<T> {
	/// <summary>
	/// Dirty flag set by every write and delete. Only a Save in TryCommitChanges clears it.
	/// </summary>
	private bool m_Save;
	
#region COMMIT methods.

	/// <summary>
	/// Allows the user to commit changes themselves via the separate commit method.
	/// </summary>
	public virtual void LateUpdate() {
		TryCommitChanges();
	}

	public virtual void TryCommitChanges() {
		if( m_Save ) {
			m_Save = false;
			ObscuredPrefs.Save();
		}
	} 
#endregion

#region COMMON GET METHODS.
	public bool GetSetting( string         lKey, out int    lValue ) {
		if( ObscuredPrefs.HasKey( lKey ) ) {
			lValue = ObscuredPrefs.GetInt(lKey);
			return (true);
		}
		lValue = 0;
		return (false);
	}
	
	public bool GetSetting( string         lKey, out string lValue ) {
		if( ObscuredPrefs.HasKey( lKey ) ) {
			lValue = ObscuredPrefs.GetString(lKey);
			return (true);
		}
		lValue = "";		
		return (false);
	}
	
	public bool GetSetting( string         lKey, out float  lValue ) {
		if( ObscuredPrefs.HasKey( lKey ) ) {
			lValue = ObscuredPrefs.GetFloat(lKey);
			return (true);
		}
        lValue = 0.0f;		
        return (false);
	}

	/// <summary>
	/// Colors are stored as strings through ColorToString. A missing key yields white.
	/// </summary>
	public bool GetSetting( string         lKey, out Color  lValue ) {
		if( ObscuredPrefs.HasKey( lKey ) ) {
			lValue = this.StringToColor(ObscuredPrefs.GetString(lKey));
			return (true);
		}
		lValue = Color.white;
		return (false);
	}

	public bool GetSetting( string         lKey, out bool  lValue ) {
		if( ObscuredPrefs.HasKey( lKey ) ) {
			lValue = ObscuredPrefs.GetBool(lKey);
			return (true);
		}
        lValue = false;		
        return (false);
	}

	/// <summary>
	/// A missing long key gives -1, unlike the int overload, which gives 0.
	/// </summary>
	public bool GetSetting( string         lKey, out long  lValue ) {
		if( ObscuredPrefs.HasKey( lKey ) ) {
			lValue = ObscuredPrefs.GetLong(lKey);
			return (true);
		}
        lValue = -1;		
        return (false);
	}
#endregion

#region COMMON SET methods.
	public void SetSetting(string lKey, string lValue) {
		m_Save = true;
		ObscuredPrefs.SetString(lKey, lValue);
    }
	
	public void SetSetting(string lKey, int lValue) {
		m_Save = true;
		ObscuredPrefs.SetInt(lKey, lValue);
    }
	
	public void SetSetting(string lKey, float lValue) {
		m_Save = true;
		ObscuredPrefs.SetFloat(lKey, lValue);
    }

	public void SetSetting(string lKey, Color lValue) {
		m_Save = true;
        ObscuredPrefs.SetString(lKey, ColorToString(lValue));

	}

	public void SetSetting(string lKey, bool lValue) {
		m_Save = true;
		ObscuredPrefs.SetBool(lKey, lValue);    
    }

	public void SetSetting(string lKey, long lValue) {
		m_Save = true;
		ObscuredPrefs.SetLong(lKey, lValue);
    }

	public void DeleteKey(string lKey) {
		m_Save = true;
		ObscuredPrefs.DeleteKey(lKey);
    }
#endregion

#region COMMON INCREMENT / DECREMENT.
	/// <summary>
	/// A missing key counts as 0, so the first increment of an absent key with the default step
	/// stores 1.
	/// </summary>
	public int IncrementSetting(string lKey, int lValue = 1) {
		int lUpdatedValue;

		this.GetSetting(lKey, out lUpdatedValue);
		lUpdatedValue += lValue;
		SetSetting(lKey, lUpdatedValue);

		return (lUpdatedValue);
    }

	/// <summary>
	/// With a stored 5, a step of 3 saves and returns 2. A step of 7 gives -2, so it returns -1 and
	/// leaves the stored value unchanged. A missing key starts from 0, so any positive step returns
	/// -1.
	/// </summary>
	public int DecrementSetting(string lKey, int lValue) {
		int lUpdatedValue;

		this.GetSetting(lKey, out lUpdatedValue);
		lUpdatedValue -= lValue;

		// Check to see if value was valid (AKA positive). Then save & set.
		if (lUpdatedValue >= 0) {
			SetSetting(lKey, lUpdatedValue);

			return (lUpdatedValue);
		} else {
			return (-1);
		}
    }
	#endregion

	#region CONVERSION METHODS.
	public string ColorToString(Color lColor) {
		// Casting to Color32 rounds each channel to a byte, so Color values do not round-trip
		// exactly. Color32.ToString produces text such as RGBA(255, 128, 0, 255).
		return (((Color32)lColor).ToString());
	}

	public Color StringToColor(string lString) {
		// Strips the RGBA( prefix, the closing parenthesis and the spaces, then splits on commas,
		// so RGBA(255, 128, 0, 255) becomes 255,128,0,255. Fewer than four parts, or a part that
		// is not an integer, throws.
		string[] lSplitColor = lString.Replace("RGBA(", "").Replace(")", "").Replace(" ", "").Split(new char[]{','});
		Color32 lIntegerColor = (Color32)Color.white;
		lIntegerColor.r = (byte)int.Parse(lSplitColor[0]);
		lIntegerColor.g = (byte)int.Parse(lSplitColor[1]);
		lIntegerColor.b = (byte)int.Parse(lSplitColor[2]);
		lIntegerColor.a = (byte)int.Parse(lSplitColor[3]);
		
		return ((Color)lIntegerColor);
	}
	#endregion

	/// <summary>
	/// Unlike DeleteKey, this only flags a save when the key exists, and it reports whether the key
	/// existed.
	/// </summary>
	public bool ClearSetting( string lKey ) {
		if( ObscuredPrefs.HasKey( lKey ) ) {
			ObscuredPrefs.DeleteKey( lKey );	// Maintain delete functionality.
			m_Save = true;
			return (true);
        } else {
            return (false);
        }
	}
}
