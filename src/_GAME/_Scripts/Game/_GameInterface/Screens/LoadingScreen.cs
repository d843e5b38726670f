/*
 * A singleton loading screen that sets its background to the world texture in Awake and picks its
 * hint text once in Start. Other code drives the bar: ResetLoadingProgress clears it, and
 * SetLoadingProgress applies each new value after logging errors for values that go backwards or
 * exceed 1.
 */
using UnityEngine;

public class LoadingScreen : UISingletonScreen<LoadingScreen>
{
    protected override string m_ScreenName
    {
        get
        {
            return "Loading";
        }
    }

    [Header("-Setup-")]
    [SerializeField]
    private ClippedProgressBar progressBar;
    [SerializeField, UILocalisation(null)]
    private string[] hintIdentifiers;

    [Header("-Textures-")]
    [SerializeField]
    private UITexture m_ScreenTexture;
    [SerializeField]
    private Texture2D m_WorldScreen;
    [SerializeField]
    private Texture2D m_ChinaScreen;

    public override void Awake()
    {
        base.Awake();
        m_ScreenTexture.mainTexture = m_WorldScreen;
    }

    public override void Start()
    {
        base.Start();

        string loadingHud = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( LocalisationEnum.Hint_Prefix.ToString() );
        // Random.Range with ints excludes the maximum, so 5 identifiers give an index from 0 to 4;
        // hintIdentifiers must not be empty.
        bindedHint = loadingHud +" "+ SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation( hintIdentifiers[Random.Range( 0, hintIdentifiers.Length )] );
    }

    public override void HideMenu()
    {
        base.HideMenu();
    }

    public void ResetLoadingProgress()
    {
        progressBar.SetValue( 0f, 0f );
        progressBar.ForceAnimationEnd();
    }

    public void SetLoadingProgress(float value)
    {
        // Both checks only log, so a value of 0.4 after 0.6 is still set.
        if ( value < progressBar.value )
        {
            DebugUtil.LogError( "Did not expect loading progress to go in reverse! Is the calculation for loading progress going wrong at progress:" + progressBar.value + " attempted to assign progress:" + value, null );
        }

        if ( value > 1f )
        {
            DebugUtil.LogError( "Did not expect a loading progress value above 1! Is the calculation for loading progress wrong at progress:" + progressBar.value + " attempted to assign progress:" + value, null );
        }

        progressBar.SetValue( value, 0f );
    }

    /// <summary>
    /// Holds the hint prefix, a space and the chosen hint, and is set in Start.
    /// </summary>
    [Header( "-Internal-" )]
    [Multiline]
    public string bindedHint = "";
}
