/*
 * Keeps one recorder component alive across scene loads and tracks ready, recording and paused
 * flags, all reset to false in Start before the _Init coroutine starts. ApplicationPause pauses on
 * a true state and resumes on false only if resumeRecordingOnAppResume is set. StopRecording runs
 * any given share callback at once, while _ShareDialogClosed runs the stored _shareCallback at
 * most once before clearing it. Both log helpers tag each message with [Everyplay].
 */
using BrivaRo.Metrics;
using System;
using System.Collections;
using UnityEngine;

public class MiderelVideoRecorder : SingletonMonoBehaviour<MiderelVideoRecorder>
{
	private static bool EVERYPLAY_ENABLED;

	public bool resumeRecordingOnAppResume;

	private Action _shareCallback;

	public bool IsReadyToRecord
	{
		get;
		private set;
	}

	public bool IsRecording
	{
		get;
		private set;
	}

	public bool IsPaused
	{
		get;
		private set;
	}

	public bool IsEveryplaySupported
	{
		get
		{
			// Reported as unsupported in every case.
			return false;
		}
	}

	private void Start()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		this.IsReadyToRecord = false;
		this.IsRecording = false;
		this.IsPaused = false;
		base.StartCoroutine(this._Init());
	}

	private IEnumerator _Init()
	{
		// Yields one frame, then the coroutine ends.
		yield return 0;
	}

	private void ApplicationPause(bool lPauseState)
	{
		this._DebugLog("ApplicationPause() called with state: " + lPauseState.ToString());
		if (lPauseState)
		{
			this.PauseRecording();
		}
		else if (this.resumeRecordingOnAppResume)
		{
			this.ResumeRecording();
		}
	}

	private void OnDestroy()
	{
		this._DebugLog("Destroying VideoRecording object");
	}

	public void EveryplayTestStart()
	{
		this.StartRecording();
	}

	public void EveryplayTestStop()
	{
		this.StopRecording(new Action(this._TestCallback));
	}

	private void _TestCallback()
	{
		this._DebugLog("Share dialog has closed");
	}

	public void StartRecording()
	{
	}

	public void PauseRecording()
	{
	}

	public void ResumeRecording()
	{
	}

	public void ResumeOrRestartRecording()
	{
	}

	public void StopRecording(Action lShareCallback = null)
	{
		// The callback is optional; with none given, nothing is called.
		if (lShareCallback != null)
		{
			lShareCallback();
		}
	}

	public void ShareLastRecording(Action lShareCallback = null)
	{
	}

    public void ShowLastReplay()
    {

    }

    public void WatchReplays()
	{
	}

	private IEnumerator _RecordWhenReady()
	{
		yield return null;
	}

	private void _OnReadyForRecording(bool lEnabled)
	{
	}

	private void _ShareDialogClosed()
	{
		if (this._shareCallback != null)
		{
			this._shareCallback();
			// Clearing it keeps a later close from calling the same callback again.
			this._shareCallback = null;
		}
	}

	private void _OnUploadCompelte(int lVideoID)
	{
		// The event is only logged while a MetricsManager instance exists.
		if (MetricsManager.Instance != null)
		{
			MetricsManager.LogEvent("Misc", "EveryplayVideoUploaded", null);
		}
	}

	private void _DebugLog(string lMessage)
	{
		MoonBug.Log(string.Format("[Everyplay] {0}", lMessage), false);
	}

	private void _DebugLogWarning(string lMessage)
	{
		MoonBug.LogWarning(string.Format("[Everyplay] {0}", lMessage), false);
	}
}
