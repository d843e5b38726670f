using UnityEngine;

public class LandingSceneController : MonoBehaviour
{
    public int preallocateMegabytes;

    [Header("~ Android Expansion OBB Setup~ ")]
    [Tooltip("List assets here that should be in the APK instead of the OBB. This can ensure the OBB is as small as possible. \nNOTE: No streaming assets allowed, they will stop it from building, this includes streaming audio.")]
    public Object[] APKResources;
    [Header("-= Screen =-")]
    [SerializeField]
    private UITexture m_ScreenTexture;
    [SerializeField]
    private Texture2D m_WorldScreen;
    [SerializeField]
    private Texture2D m_ChinaScreen;
    [Header("-= Low-end Device Warning =-")]
    [SerializeField]
    private int m_MaxPopupDisplayCount;
    [SerializeField]
    [Tooltip("System ram won't be as big as the ram size on the spec sheet, because some is taken up with graphics memory")]
    private int m_MinimumRamRequired;
    [SerializeField]
    private GameObject m_PotatoPopup;
    public int raceTrackSceneIndex = 1;

    // Unity Methods  --------------------------------
    void Awake()
    {
#if CHINA
		// screen images
		m_ScreenTexture.mainTexture = m_ChinaScreen;
#else
        // screen images
        m_ScreenTexture.mainTexture = m_WorldScreen;
#endif

        if (preallocateMegabytes > 0)
        {
            PreallocateMonoHeap();

        }

    }
    void PreallocateMonoHeap()
    {
        int oldSize = (int)UnityEngine.Profiling.Profiler.GetMonoHeapSize();
        int targetBytes = preallocateMegabytes * 1024 * 1024;
        int delta = targetBytes - oldSize;
        if (delta > 0)
        {
            byte[] garbage = new byte[delta];

            int postSize = (int)UnityEngine.Profiling.Profiler.GetMonoHeapSize();
            Debug.Log("[LandingScene] Preallocating mono heap to Target Size: " + formatMegabytes(targetBytes)
                + "\n Before:" + formatMegabytes(oldSize) + "\n Delta:" + formatMegabytes(delta) + "\n Resulting: " + formatMegabytes(postSize) + "\n Error:" + formatMegabytes(postSize - targetBytes));

            System.GC.Collect();
        }
        else
        {
            Debug.LogWarning("[LandingScene] Skipped Preallocating mono heap to Target Size: " + formatMegabytes(targetBytes) + " as it was already: " + formatMegabytes(oldSize) + ". Preallocation size may need to be increased for this platform?");
        }
    }
    string formatMegabytes(int pBytes)
    {
        return ((float)pBytes / 1024f / 1024.0f).ToString("f2") + "mb";
    }
    void Start()
    {
        System.Text.StringBuilder info = new System.Text.StringBuilder();

        info.AppendLine("SystemInfo: ");
        info.AppendLine(" systemMemorySize: " + SystemInfo.systemMemorySize.ToString());
        info.AppendLine(" systemMemorySize: " + SystemInfo.systemMemorySize.ToString());
        info.AppendLine(" graphicsMemorySize: " + SystemInfo.graphicsMemorySize.ToString());
        info.AppendLine(" graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion);
        info.AppendLine(" graphicsShaderLevel: " + SystemInfo.graphicsShaderLevel.ToString());
        info.AppendLine(" npotSupport: " + SystemInfo.npotSupport.ToString());
        info.AppendLine(" graphicsDeviceType: " + SystemInfo.graphicsDeviceType.ToString());
        info.AppendLine(" graphicsDeviceName: " + SystemInfo.graphicsDeviceName);
        info.AppendLine(" graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor);
        info.AppendLine(" operatingSystem: " + SystemInfo.operatingSystem);
        info.AppendLine(" processorCount: " + SystemInfo.processorCount.ToString());
        info.AppendLine(" processorType: " + SystemInfo.processorType);


        Debug.Log(info.ToString());

        LoadNextLevel();
    }
    public void OnPotatoDevicePopupDismissed()
    {
        m_PotatoPopup.SetActive(false);
        Invoke("LoadNextLevel", 0.5f);
    }
    private void LoadNextLevel()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(raceTrackSceneIndex);
    }
}
