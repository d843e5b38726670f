/*
 * Plays the weekly top-run results screen: an intro, the score counting up, then a finish with
 * character animation, a cutscene camera, fireworks and an optional medal model. OnPressed
 * advances a four-state machine, Intro → Score → Counting → Complete → hidden, and a press during
 * Counting ends the count at once. ShowMenu chooses a focal transform for the current character;
 * Update passes its pose to CharacterManager every frame, and its tweens play only when a medal
 * string was given. CharacterTransitionComplete spawns the matching medal once Complete is
 * reached, and HideMenu destroys it and restores the camera and focal pose.
 */
using System.Collections;
using UnityEngine;

public class TopRunResults : UISingletonScreen<TopRunResults>
{
	/// <summary>
	/// Order of the steps that OnPressed moves through; Complete is also what
	/// CharacterTransitionComplete waits for.
	/// </summary>
	enum State
	{
		Intro,
		Score,
		Counting,
		Complete
	}
	protected override string m_ScreenName { get { return "TopRunResultsInternal"; } }

	#region Editor members
	[Header("-= Intro Group =-")]
	[SerializeField] private GameObject m_IntroGroup;

	[Header("-= Score Group =-")]
	[SerializeField] private GameObject m_ScoreGroup;
	[SerializeField] private BlurCounter m_ScoreLabel;
	[SerializeField] private UILabel m_WeekName;
	[SerializeField] private UILabel m_MedalName;

	[SerializeField] private TweenPosition m_InitialScoreTween;
	/// <summary>
	/// Seconds handed to the score count-up in StartCounting.
	/// </summary>
	[SerializeField] private float m_CountingTime;

	[Header("-= Medal Models =-")]
	[SerializeField] private GameObject m_Platinum;
	[SerializeField] private GameObject m_Gold;
	[SerializeField] private GameObject m_Silver;
	[SerializeField] private GameObject m_Bronze;
	[SerializeField] private GameObject m_NoMedal;

	[Header("-= Character Rendering =-")]
	[SerializeField] private Transform m_FocalControllerRonaldo;
	[SerializeField] private Transform m_FocalControllerMiderel;

	[Header("-= Particles =-")]
	[SerializeField] private float m_HighScoreDuration;
	/// <summary>
	/// Seconds between successive particle starts in StartFireworks.
	/// </summary>
	[SerializeField] private float m_ParticleDelayStep;
	[SerializeField] private ParticleSystem[] m_HighScoreParticles;

	[SerializeField] private GameObject m_MedalBurst;
	#endregion

	#region Member variables
	/// <summary>
	/// Ronaldo's anchor when that character is selected, otherwise the Miderel anchor.
	/// </summary>
	private Transform	     m_FocalController;
	private TweenPosition	 m_FocalPositionTween;
	private TweenScale	     m_FocalScaleTween;

	private int				 m_TargetScore;
	private int				 m_WeekNumber;
	/// <summary>
	/// Starts negative by the length of the first celebration animation, so Update's idle requeue
	/// waits for that animation to finish.
	/// </summary>
	private float			 m_AnimTimer;
	/// <summary>
	/// Award name from ShowMenu; null or empty means no medal, no focal tweens and no fireworks.
	/// </summary>
	private string			 m_medal;
	private GameObject		 m_medalInstance;
	private State			 m_State;
	#endregion

	#region UI callbacks
	/// <summary>
	/// Saves the week number under "TopRunWeek" and resets the screen to its intro state.
	/// </summary>
	public void ShowMenu(int lTargetScore, int weekNumber, string AwardType)
	{
		base.ShowMenu();

		User.Instance.SetSetting("TopRunWeek", weekNumber);

		m_IntroGroup.SetActive(true);
		m_ScoreGroup.SetActive(false);

		m_TargetScore = lTargetScore;
		m_medal = AwardType;
		m_WeekNumber = weekNumber;

		m_FocalController = (CharacterManager.Instance.CharacterIndex == (int)eAvatar.Ronaldo ? m_FocalControllerRonaldo : m_FocalControllerMiderel);

		m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
		m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();

		// Tweens stay off so the focal pose holds until ShowCompleteScore plays them.
		m_FocalPositionTween.enabled = false;
		m_FocalScaleTween.enabled = false;

		DisplayCharacter(true);

		m_ScoreLabel.ShowValue(0);
		m_WeekName.text = string.Format(LocalisationManager.Instance.GetLocalisation("Week_X"), m_WeekNumber);

		if (!string.IsNullOrEmpty(AwardType))
		{
			m_MedalName.text = string.Format(LocalisationManager.Instance.GetLocalisation("TopRunMag_Reward"),LocalisationManager.Instance.GetLocalisation(AwardType));
		}
		else
		{
			m_MedalName.text = LocalisationManager.Instance.GetLocalisation("TopRunMag_Loser");
		}

		// Particles are re-parented to the focal transform so they follow the character, and stay
		// stopped and hidden until StartFireworks.
		for (int i = 0; i < m_HighScoreParticles.Length; i++)
		{
			m_HighScoreParticles[i].Stop();
			m_HighScoreParticles[i].gameObject.SetActive(false);
			m_HighScoreParticles[i].transform.parent = m_FocalController;
		}

		m_State = State.Intro;
	}

	public override void HideMenu()
	{
		base.HideMenu();

		DisplayCharacter(false);

		if (m_medalInstance != null)
		{
			Destroy(m_medalInstance);
		}

		StopCoroutine("StartFireworks");
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		UiInstance.m_MainCameraGO.SetActive(true);

		// Returns the focal transform to its tween start so the next show begins from the same
		// pose.
		m_FocalController.localPosition = m_FocalPositionTween.from;
		m_FocalController.localScale = m_FocalScaleTween.from;

		m_MedalBurst.SetActive(false);
	}

	/// <summary>
	/// Snaps the score panel to its tween end and starts the count; CountUp calls ShowCompleteScore
	/// when it finishes.
	/// </summary>
	public void StartCounting()
	{
		m_InitialScoreTween.enabled = false;
		m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;

		m_State = State.Counting;

		StopAllCoroutines();
		m_ScoreLabel.CountUp(0, m_TargetScore, m_CountingTime, ShowCompleteScore, 50);
	}

	/// <summary>
	/// Reached from the count-up callback or from a press during Counting; CompleteCountInstant
	/// jumps the label to the target.
	/// </summary>
	private void ShowCompleteScore()
	{
		StopAllCoroutines();
		m_ScoreLabel.CompleteCountInstant(false);

		m_ScoreGroup.SetActive(true);

		if (!string.IsNullOrEmpty(m_medal))
		{
			m_FocalPositionTween.ResetToBeginning();
			m_FocalPositionTween.PlayForward();
			m_FocalScaleTween.ResetToBeginning();
			m_FocalScaleTween.PlayForward();
		}

		if (!string.IsNullOrEmpty(m_medal))
		{
			MiderelController.Instance.PlayAnimationQueued("Highscore");
			MiderelController.Instance.PlayAnimationQueued("HighscoreIdle");
			// Example: a 2.5 s Highscore clip sets the timer to −2.5, so Update first requeues the
			// idle after 2.5 s plus one idle length.
			m_AnimTimer = MiderelController.Instance.AnimationTime("Highscore") * -1;
			StartCoroutine("StartFireworks");
		}
		else
		{
			MiderelController.Instance.PlayAnimationQueued("HighscoreTwitch");
			MiderelController.Instance.PlayAnimationQueued("HighscoreIdle");
			m_AnimTimer = MiderelController.Instance.AnimationTime("HighscoreTwitch") * -1;
		}

		// The main camera is turned off while the cutscene camera, set to depth 15, renders the
		// character.
		UiInstance.m_MainCameraGO.SetActive(false);

		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15.0f;

		MiderelController.Instance.m_CutsceneMysteryBox.SetActive(true);

		// Every child of the mystery-box object is hidden, leaving only a medal attached later in
		// CharacterTransitionComplete.
		for (int i = 0; i < MiderelController.Instance.m_CutsceneMysteryBox.transform.childCount; i++)
		{
			MiderelController.Instance.m_CutsceneMysteryBox.transform.GetChild(i).gameObject.SetActive(false);
		}

		m_State = State.Complete;
	}

	public void CharacterTransitionComplete()
	{
		// Calls that arrive before the Complete state are ignored.
		if (m_State != State.Complete) return;

		GameObject medalModel;

		// The match is exact and case-sensitive; any other string spawns no medal.
		switch(m_medal)
		{
			case "Bronze":
				medalModel = m_Bronze;
				break;
			case "Silver":
				medalModel = m_Silver;
				break;
			case "Gold":
				medalModel = m_Gold;
				break;
			case "Platinum":
				medalModel = m_Platinum;
				break;
			default:
				medalModel = null;
				break;
		}

		if (medalModel != null)
		{
			m_medalInstance = Instantiate(medalModel);
			UIUtil.SetLayerRecursive(m_medalInstance, 0);
			
			Generic.ObjectAttach(m_medalInstance.transform,MiderelController.Instance.m_CutsceneMysteryBox.transform);
			// Shifts the medal 1.1 units along its local x after attaching it.
			m_medalInstance.transform.Translate(-1.1f,0.0f,0.0f);
			m_medalInstance.SetActive(true);
			m_MedalBurst.SetActive(true);
		}
		else
		{
			m_medalInstance = null;
		}
	}

	/// <summary>
	/// Starts each particle system in turn. Example: three systems with a 0.5 s step start at 0,
	/// 0.5 and 1.0 s.
	/// </summary>
	private IEnumerator StartFireworks()
	{
		for (int i = 0; i < m_HighScoreParticles.Length; i++)
		{
			m_HighScoreParticles[i].gameObject.SetActive(true);
			m_HighScoreParticles[i].Play();

			yield return new WaitForSeconds(m_ParticleDelayStep);
		}
	}
	#endregion

	#region MonoBehaviour overrides
	private void Update()
	{
		if (IsScreenActive == false) return;

		CharacterManager.Instance.DisplayCharacterPosition(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y),
														   m_FocalController.localScale.x,
														   m_FocalController.localEulerAngles.y);

		m_AnimTimer += Time.deltaTime;
		// Replays the idle animation each time the timer passes its length, restarting from zero.
		if (m_AnimTimer >= MiderelController.Instance.AnimationTime("HighscoreIdle"))
		{
			m_AnimTimer = 0;
			MiderelController.Instance.PlayAnimationQueued("HighscoreIdle");
		}

	}
	#endregion

	#region UI callbacks
	public void OnPressed()
	{
		switch (m_State)
		{
			case State.Intro:
				m_State = State.Score;
				break;

			case State.Score:
				StartCounting();
				break;

			case State.Counting:
				ShowCompleteScore();
				break;

			case State.Complete:
				HideMenu();
				break;
		}
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Showing opens the character window at the focal pose with the idle pose; hiding returns the
	/// character to its front-end animation.
	/// </summary>
	private void DisplayCharacter(bool lShow)
	{
		if (lShow)
		{
			CharacterManager.Instance.DisplayCharacterWindow(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y),
															 m_FocalController.localScale.x,
															 m_FocalController.localEulerAngles.y);
			MiderelController.Instance.PlayAnimationInstant("HighscoreIdle");
		}
		else
		{
			MiderelController.Instance.PlayAnimationInstant("FrontEnd");
			CharacterManager.Instance.StopDisplayCharacterWindow();
		}
	}
	#endregion
}
