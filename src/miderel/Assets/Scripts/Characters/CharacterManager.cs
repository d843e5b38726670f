/*
 * Builds, dresses and animates the player character and keeps its composed avatar texture up to
 * date. A character is built from a CharacterData entry. Its model and animation manager are
 * instantiated under MiderelController's transforms, bones are found by name, and clothing and
 * skateboard prefabs are loaded from Resources and skinned to those bones. Outfit choices pass
 * through ChangeItem into m_CurrentOutfit, are saved as User settings, and are checked again
 * against store ownership. LateUpdate drives footsteps, the shadow, skateboard visibility and face
 * swaps read from a face bone's scale, and renders the avatar camera into a render texture only
 * after a change sets m_RenderAvatar.
 */
using UnityEngine;
using System.Collections.Generic;
using EvneDor.Store.Core;
using EvneDor.MiderelTrollRace2.StoreItems;
using System.Linq;

public class CharacterManager : SingletonMonoBehaviour<CharacterManager>
{
	#region Setup_Parameters

	/// <summary>
	/// Per-character setup made in the inspector. m_Name is used to build the Resources paths
	/// (Characters/{m_Name}/...) and the User setting keys. m_DefaultOutfit is indexed by
	/// eAvatarSegments values, while m_DefaultWingsuit starts at Feet. m_EyeTexture and
	/// m_MouthTexture hold the frames that DetectFaceChange picks from.
	/// </summary>
	[System.Serializable]
	public class CharacterData
	{
		public string m_Name = "";
		public GameObject m_CharacterBase;
		public GameObject m_AnimationManager;
		public Texture2D[] m_EyeTexture;
		public Texture2D[] m_MouthTexture;
		public string m_DefaultSkateboard;
		public string m_DefaultGear;
		public string[] m_DefaultOutfit;
		public string[] m_DefaultWingsuit;
		public List<List<string>> m_Items;
		public eFaceRenderType m_UpdatedFace;
		public GameObject m_UVRefrence;
		public float m_EyesBlinkMin;
		public float m_EyesBlinkMax;
		public float m_EyesOpenMin;
		public float m_EyesOpenMax;
		public float m_FoostepThreshold;
		public AudioPoolRandomClip m_FootSound;
		public GameObject m_HatRender;
		public int m_MaxTokens;
		public Transform m_CharacterWindowPosition;
	}
	/// <summary>
	/// Indexed by the character index, which LoadCharacter and TryConvertToAvatar also cast to
	/// eAvatar, so the order of entries must match that enum.
	/// </summary>
	public CharacterData[] m_CharacterList;

	[System.Serializable]
	public class WindowDisplayData
	{
		[SerializeField]
		private Vector2 m_FocalPoint;
		public Vector2 FocalPoint
		{
			get
			{
				return m_FocalPoint;
			}
		}
		[SerializeField]
		private float m_Scale;
		public float Scale
		{
			get
			{
				return m_Scale;
			}
		}
		[SerializeField]
		private float m_Rotation;
		public float Rotation
		{
			get
			{
				return m_Rotation;
			}
		}
	}

	/// <summary>
	/// None turns off face-bone tracking. Texture swaps the eye and mouth materials. Mesh does the
	/// same and also enables one "HeadN" child mesh per mouth frame.
	/// </summary>
	public enum eFaceRenderType
	{
		None,
		Texture,
		Mesh
	}

	#endregion


	#region Character_Parameters

	[Header("- Character Controls -")]
	public int m_CharacterIndex = -1;
	private Vector3 m_OldFaceBoneScale = Vector3.zero;

	/// <summary>
	/// These display names are used for store character checks, the Tokens_{name} setting keys and
	/// account conversion. m_CharacterAssetNames is a parallel array in the same order.
	/// </summary>
	private string[] m_CharacterNames = new string[] { "Miderel", "Ronaldo", "Monkey" };
	public string CharacterName
	{
		get { return m_CharacterNames[m_CharacterIndex]; }
	}

	private string[] m_CharacterAssetNames = new string[] { "Miderel", "Ron", "Monkey" };
	public string[] CharacterNames
	{
		get { return m_CharacterNames; }
	}

	public string[] CharacterAssetNames
	{
		get { return m_CharacterAssetNames; }
	}

	public int CharacterIndex
	{
		get { return m_CharacterIndex; }
	}

	/// <summary>
	/// The order is relied on. Material 1 holds the eyes and material 2 the mouth, m_DefaultOutfit
	/// is indexed by value, and texture slots are computed as value minus FaceSkin (for example
	/// Torso 6 - 3 = slot 3).
	/// </summary>
	public enum eAvatarSegments
	{
		FullVU,
		Eyes,
		Mouth,
		FaceSkin,
		Feet,
		Legs,
		Torso,
		Headgear,
		Accessory,
		Hands
	}

	/// <summary>
	/// The eye and mouth indices hold a pending frame, and -1 means nothing is waiting to be
	/// applied. The Old values keep the frame last shown, so a blink can restore the eyes and a
	/// mesh face can hide the previous head.
	/// </summary>
	private int m_MouthIndex = -1;
	private int m_OldMouthIndex = -1;
	private int m_EyeIndex = -1;
	private int m_OldEyeIndex = -1;
	private bool m_FaceChangeEnabled = true;
	/// <summary>
	/// A latch so LateUpdate calls SetActive only when visibility changes. By the code, it is true
	/// after the board was hidden and false after it was shown.
	/// </summary>
	private bool m_SkateboardOn = true;
	/// <summary>
	/// LateUpdate overwrites only x and z. y keeps whatever ResetShadow copied from the character
	/// position, so the shadow stays on the floor height.
	/// </summary>
	private Vector3 m_ShadowPos = Vector3.zero;
	public string m_EffectGrindBone = "";
	public string m_SkateboardBoardBone = "";
	public string m_SkateboardWheelBone = "";
	public string m_MeshBone = "";
	public string m_FaceBone = "";
	public string m_HeadBone = "";
	public string m_RootBone = "";
	public string m_HipBone = "";
	public string m_LeftFootBone = "";
	public string m_RightFootBone = "";
	public string m_DefaultFilter = "";
	/// <summary>
	/// Setting key format, for example "Outfit_Miderel_Headgear" for character m_Name Miderel and
	/// segment Headgear.
	/// </summary>
	private const string m_OutfitPrefix = "Outfit_{0}_{1}";
	/// <summary>
	/// Twitch clip names that TwitchInvoke draws from while the character idles.
	/// </summary>
	private ShuffleBag<string> m_OutfitTwitchAnimations = new ShuffleBag<string>(new string[] { "Twitch01", "Twitch03", "Twitch02", "Twitch04" });


	#endregion


	#region RenderTexture_Parameters

	[Header("- Render Controls -")]
	public GameObject m_Root;
	public Camera m_AvatarCamera;
	/// <summary>
	/// Indexed by eAvatarSegments value. The avatar camera renders these onto the UV layout to
	/// compose the texture used as m_AvatarMaterial.mainTexture.
	/// </summary>
	public Material[] m_SegmentMaterial;
	public Material m_AvatarMaterial;
	public Material m_SkateboardMaterial;
	/// <summary>
	/// Slot 0 is the face skin, and slots 1 to 4 are Feet, Legs, Torso and Headgear (segment minus
	/// FaceSkin). m_WingsuitTextures shares the same layout and the same face-skin texture.
	/// </summary>
	public Texture2D[] m_AvatarTextures;
	public Texture2D[] m_WingsuitTextures;
	[SerializeField]
	private bool m_RenderAvatar = false;
	[SerializeField]
	private bool m_StoreRenderAvatar = false;
	[SerializeField]
	private RenderTexture m_RenderTexture;
	[SerializeField]
	private Texture2D m_Texture;
	public RenderTexture m_WindowRenderTexture;

	#endregion


	#region Current_Charater_Type

	
	[Header("- Attachments -")]
	public Transform m_EffectGrind;
	public Transform m_Floor;
	public AudioPoolRandomClip m_HeavyFootSound;
	public Transform m_ShadowBone;

	[Header("- Misc -")]
	private CharacterData m_CurrentCharacter;
	private GameObject m_AvatarCameraGameObject;
	private Transform m_HeadBoneTransform;
	private Transform m_FaceBoneTransform;
	private Transform m_MeshTransform;
	private Transform m_SkateboardBoardTransform;
	private Transform m_SkateboardWheelTransform;
	private Transform m_RootBoneTransform;
	private Transform m_HipBoneTransform;
	private bool m_Wingsuit = false;
	/// <summary>
	/// Instantiated clothing prefabs keyed by item name. The texture in the same slot carries that
	/// name, which is how _ChangeItem and RemoveCharacter find the object to destroy.
	/// </summary>
	private Dictionary<string, GameObject> m_ClothingObject;

	private Transform[] m_RigTransforms;
	private Transform[] m_BoneList;
	/// <summary>
	/// Maps a category (Feet, Headgear, Legs, Torso, Skateboard, Filter) to the item in use. Only
	/// the keys seeded by ClearCharacterItems may be indexed.
	/// </summary>
	private Dictionary<string, string> m_CurrentOutfit = null;
	public Dictionary<string, string> CurrentOutfit
	{
		get
		{
			return m_CurrentOutfit;
		}
	}
	private GameObject m_Skateboard_WheelsGO;
	private GameObject m_Skateboard_BoardGO;
	private GameObject m_Skateboard_TrailGO;

	public Transform SkateboardWheelTransform
	{
		get
		{
			return m_SkateboardWheelTransform;
		}
	}

	public Transform HipBoneTransform
	{
		get
		{
			return m_HipBoneTransform;
		}
	}

	public int MaxTokens
	{
		get
		{
			return m_CurrentCharacter.m_MaxTokens;
		}
	}

	public string TokenGraphicName
	{
		get { return string.Format("Icon_Chip_{0}", CharacterName); }
	}

	//Face Animations
	private bool m_Blink = false;
	private float m_BlinkTimer = 0f;

	//leg sounds
	private Transform m_LeftFootBoneTransform;
	private Transform m_RightFootBoneTransform;
	private bool m_LeftFootDown = false;
	private bool m_RightFootDown = false;

	//bonus character
	private bool m_BonusCharacterUnlocked = false;

	//window display
	private GameObject[] m_HeadMeshes;
	private Vector3 m_OldCharacterPos = new Vector3();
	private Quaternion m_OldCharacterRot = new Quaternion();
	private bool m_CharacterWindowActive = false;
	public bool IsCamraWindowActive
	{
		get
		{
			return m_CharacterWindowActive;
		}
	}
	#endregion


	#region Init

	/// <summary>
	/// Sets up the avatar render target and outfit state, then picks the character index. It must
	/// run before any character is created, because CreateCharacter and _ChangeItem depend on
	/// m_ClothingObject and the seeded outfit keys.
	/// </summary>
	public void Start()
	{
		m_AvatarCameraGameObject = m_AvatarCamera.gameObject;

		//Create render texture settings for avatar
		switch (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel)
		{
			case PerformanceDetector.PerformanceLevel.HIGH:
				m_RenderTexture = new RenderTexture(1024, 1024, 16);
				break;
			case PerformanceDetector.PerformanceLevel.MEDIUM:
				m_RenderTexture = new RenderTexture(512, 512, 16);
				break;
			case PerformanceDetector.PerformanceLevel.LOW:
				m_RenderTexture = new RenderTexture(256, 256, 16);
				break;
			case PerformanceDetector.PerformanceLevel.UNKNOWN:
				m_RenderTexture = new RenderTexture(512, 512, 16);
				break;
		}

		m_RenderTexture.Create();
		m_RenderTexture.name = "Avatar Render Texture";

		//Setup avatar objects
		m_AvatarMaterial.mainTexture = m_RenderTexture;

		//Setup Avatar Camara
		m_AvatarCamera.enabled = false;
		// The camera stays disabled, so it draws only when RenderAvatar enables it for one
		// explicit Render call.
		m_AvatarCamera.targetTexture = m_RenderTexture;

		m_ClothingObject = new Dictionary<string, GameObject>();
		// Seeds the outfit keys with empty names. Otherwise the first _ChangeItem would index a
		// missing key, and a non-empty item would not count as a change.
		ClearCharacterItems();
		MoonBug.AddToggle(MoonBug.PanelID.Race, "Face Changes", m_FaceChangeEnabled, delegate(bool enabled)
		{
			m_FaceChangeEnabled = enabled;
		});
		m_CharacterIndex = LoadSelectedCharacterIndex();

		LoadFilter();

		// Lets outfits be checked again when a timed item event ends.
		SingletonMonoBehaviour<DailyEventManager>.Instance.OnEventEnded += DailyEventEndedCallback;
	}

	/// <summary>
	/// Resets every tracked category to "", so any real item name afterwards counts as a change and
	/// is loaded fresh.
	/// </summary>
	private void ClearCharacterItems()
	{
		if (m_CurrentOutfit == null)
		{
			m_CurrentOutfit = new Dictionary<string, string>();
		}
		else
		{
			m_CurrentOutfit.Clear();
		}

		m_CurrentOutfit.Add(eAvatarSegments.Feet.ToString(), "");
		m_CurrentOutfit.Add(eAvatarSegments.Headgear.ToString(), "");
		m_CurrentOutfit.Add(eAvatarSegments.Legs.ToString(), "");
		m_CurrentOutfit.Add(eAvatarSegments.Torso.ToString(), "");
		m_CurrentOutfit.Add("Skateboard", "");
		m_CurrentOutfit.Add("Filter", "");
	}
#endregion

	/// <summary>
	/// Only item-trial and temporary-item events can make a worn item unowned. When
	/// CheckCharacterClothing reverts any saved choice to a default, the clothing and board are
	/// reloaded from settings.
	/// </summary>
	public void DailyEventEndedCallback(DailyEvent lOldEvent)
	{
		if (lOldEvent.type == eDailyEventType.ItemTrial || lOldEvent.type == eDailyEventType.TemporaryItem)
		{
			if (CheckCharacterClothing())
			{
				RefreshCharacter();
				RefreshSkateboard();
			}
		}
	}


	/// <summary>
	/// Rebuilds only when the index differs or no character exists yet, so repeated calls with the
	/// current index keep the loaded model and outfit.
	/// </summary>
	public void InitCharacter(int lCharacterIndex, bool lUser = true)
	{
		if (lCharacterIndex != m_CharacterIndex || m_CurrentCharacter == null)
		{
			RemoveCharacter();
			CreateCharacter(lCharacterIndex, lUser);
		}
	}

	public void RemoveCharacter()
	{
		if (m_CurrentCharacter != null)
		{
			RemoveCharacter(m_CurrentCharacter);
		}
	}

	/// <summary>
	/// Runs the one-time settings migration before rebuilding, so the rebuilt outfit reads the
	/// converted Gear keys.
	/// </summary>
	public void ReloadCharacter()
	{
        AccountConversion();
		RemoveCharacter();
		CreateCharacter(m_CharacterIndex, true);
	}

	public void ResetCharacter()
	{
		RemoveCharacter();
		CreateCharacter(LoadSelectedCharacterIndex(), true);
	}

	public int LoadSelectedCharacterIndex()
	{
		int lCharacterIndex = 0;
		SingletonMonoBehaviour<User>.Instance.SetSetting("Outfit_Character", lCharacterIndex);
		return lCharacterIndex;
	}

	/// <summary>
	/// Dresses the character from explicit arguments instead of saved settings. lUser false stops
	/// CreateCharacter from applying the player's stored outfit. Empty arguments fall back to the
	/// character's defaults, and the wingsuit always uses the defaults.
	/// </summary>
	public void LoadCharacter(eAvatar lAvater, string lGear, string lHeadgear, string lSkateboard)
	{
		InitCharacter((int)lAvater, false);

		if (string.IsNullOrEmpty(lGear))
		{
			lGear = m_CurrentCharacter.m_DefaultGear;
		}
		ChangeItem("Gear", lGear);

		if (string.IsNullOrEmpty(lHeadgear))
		{
			lHeadgear = m_CurrentCharacter.m_DefaultOutfit[(int)eAvatarSegments.Headgear];
		}
		ChangeItem(eAvatarSegments.Headgear.ToString(), lHeadgear);


		if (string.IsNullOrEmpty(lSkateboard))
		{
			lSkateboard = m_CurrentCharacter.m_DefaultSkateboard;
		}
		ChangeItem("Skateboard", lSkateboard);

		LoadWingsuit();//use default wingsuit
		SingletonMonoBehaviour<OutfitPowerManager>.Instance.RegisterOutfit(m_CurrentOutfit);
	}

	#region Container Functions

	//Late Update (Update Before Render)
	public void LateUpdate()
	{
		if (m_CurrentCharacter != null)
		{
			// In Endless the floor is left alone and footsteps play. In other states the floor
			// shadow follows the shadow bone across x and z.
			if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
			{
				DoFootsteps();
			}
			else if (m_ShadowBone != null)
			{
				m_ShadowPos.x = m_ShadowBone.position.x;
				m_ShadowPos.z = m_ShadowBone.position.z;
				SingletonMonoBehaviour<MiderelController>.Instance.m_FloorTransform.position = m_ShadowPos;
			}

			if (m_SkateboardWheelTransform != null)
			{
				// The animation shrinks the wheel bone below 0.1 x scale to signal that the
				// skateboard should be hidden. Wheels and board are toggled together, and the
				// latch keeps this to one SetActive per change.
				if (m_SkateboardWheelTransform.localScale.x < 0.1f)
				{
					if (!m_SkateboardOn && m_Skateboard_WheelsGO != null)
					{
						m_Skateboard_WheelsGO.SetActive(false);
						m_Skateboard_BoardGO.SetActive(false);
						m_SkateboardOn = true;
					}
				}
				else
				{
					if (m_SkateboardOn && m_Skateboard_WheelsGO != null)
					{
						m_Skateboard_WheelsGO.SetActive(true);
						m_Skateboard_BoardGO.SetActive(true);
						m_SkateboardOn = false;
					}
				}
			}

			// In Endless the face is tracked only on HIGH performance devices. Outside Endless it
			// is always tracked, provided face changes are on and a face bone exists.
			if (SingletonMonoBehaviour<GameController>.Instance.state != GameController.State.Endless || SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH) //Only render face change in high during endless
			{
				if (m_FaceChangeEnabled && m_FaceBoneTransform != null)
				{
					DetectFaceChange();
				}
			}

			if (m_RenderAvatar || m_StoreRenderAvatar)
			{
				RenderAvatar();

				if (m_StoreRenderAvatar)
				{
					m_StoreRenderAvatar = false;
					StoreRenderTexture();
				}
			}
		}
	}

	/// <summary>
	/// Shows the floor again and levels it. It also copies the character position into m_ShadowPos,
	/// which fixes the shadow's height until the next reset.
	/// </summary>
	public void ResetShadow()
	{
		SingletonMonoBehaviour<MiderelController>.Instance.m_FloorTransform.gameObject.SetActive(true);
		SingletonMonoBehaviour<MiderelController>.Instance.m_FloorTransform.rotation = Quaternion.identity;
		m_ShadowPos = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position;
	}

	/// <summary>
	/// Tears down the current model. Each loaded texture is unloaded, and its clothing object is
	/// found by the texture name and destroyed. Clearing the outfit afterwards makes the next
	/// CreateCharacter load every item again.
	/// </summary>
	private void RemoveCharacter(CharacterData lCharacterData)
	{
		for (int i = 0; i < m_AvatarTextures.Length; i++)
		{
			if (m_AvatarTextures[i] != null)
			{
				string lName = m_AvatarTextures[i].name;
				m_HeadMeshes = null;
				Resources.UnloadAsset(m_AvatarTextures[i]);
				m_AvatarTextures[i] = null;

				if (m_ClothingObject.ContainsKey(lName))
				{
					Destroy(m_ClothingObject[lName]);
					m_ClothingObject.Remove(lName);
				}
			}
		}

		// The grind effect is moved back to the character root first, because it was attached
		// inside the model that is about to be destroyed.
		m_EffectGrind.parent = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform;

		Destroy(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationManager.gameObject);
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationManager = null;
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelRigTransformRoot = null;

		Destroy(SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationTransform.gameObject);
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationTransform = null;

		ClearCharacterItems();
	}

	/// <summary>
	/// Builds the selected character. It instantiates the model and animation manager, finds the
	/// named bones, builds the skinning bone list, loads the face skin, and for user characters
	/// applies the saved outfit. The bone fields must be set before any item is attached, because
	/// _ChangeItem and MakeSkateboardWeighted use them.
	/// </summary>
	private void CreateCharacter(int lCharacterIndex, bool lUser)
	{
		m_CharacterIndex = lCharacterIndex;
		m_CurrentCharacter = m_CharacterList[lCharacterIndex];
		// Settings are checked first, so clothing the player no longer owns is replaced by
		// defaults before the Refresh calls read it.
		CheckCharacterClothing();

		//Character model
		GameObject lObject = Instantiate(m_CurrentCharacter.m_CharacterBase);
		Transform lTransform = lObject.transform;
		Generic.ObjectAttach(lTransform, SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform);

		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationTransform = lTransform;
		// The model must contain a child named "SquashStretchRoot". Its descendants are the rig
		// searched for clothing bones.
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelRigTransformRoot = lTransform.Find("SquashStretchRoot");
		m_RigTransforms = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelRigTransformRoot.GetComponentsInChildren<Transform>();

		m_HeadBoneTransform = lTransform.Find(m_HeadBone);

		if (m_CurrentCharacter.m_UpdatedFace != eFaceRenderType.None)
		{
			m_FaceBoneTransform = lTransform.Find(m_FaceBone);
			// A scale of 10 differs from any real face scale by at least 0.01, so this
			// DetectFaceChange call and the next one always compute fresh eye and mouth indices.
			m_OldFaceBoneScale = Vector3.one * 10f;
			DetectFaceChange();
		}
		else
		{
			m_FaceBoneTransform = null;
		}

		m_RootBoneTransform = lTransform.Find(m_RootBone);
		m_MeshTransform = lTransform.Find(m_MeshBone);
		m_SkateboardBoardTransform = lTransform.Find(m_SkateboardBoardBone);
		m_SkateboardWheelTransform = lTransform.Find(m_SkateboardWheelBone);
		m_LeftFootBoneTransform = lTransform.Find(m_LeftFootBone);
		m_RightFootBoneTransform = lTransform.Find(m_RightFootBone);
		m_HipBoneTransform = lTransform.Find(m_HipBone);

		SingletonMonoBehaviour<MiderelController>.Instance.SkateboardRoot = m_SkateboardWheelTransform.gameObject;

		//Bone list used by the clothing renderers
		OutfitItem lOutfitItem = lObject.GetComponent<OutfitItem>();
		// Builds the bone array in the order of the OutfitItem's bone names, taking the first rig
		// transform with each name. A name that is not found leaves a null slot. Without an
		// OutfitItem, the previous list is kept.
		if (lOutfitItem != null)
		{
			m_BoneList = new Transform[lOutfitItem.bones.Length];
			for (int i = 0; i < m_BoneList.Length; i++)
			{
				for (int j = 0; j < m_RigTransforms.Length; j++)
				{
					if (m_RigTransforms[j].name == lOutfitItem.bones[i])
					{
						m_BoneList[i] = m_RigTransforms[j];
						break;
					}
				}
			}
		}

		if (!string.IsNullOrEmpty(m_EffectGrindBone))
		{
			Generic.ObjectAttach(m_EffectGrind, lTransform.Find(m_EffectGrindBone));
		}

		//Animation manager
		lObject = Instantiate(m_CurrentCharacter.m_AnimationManager);
		lTransform = lObject.transform;
		Generic.ObjectAttach(lTransform, SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransformRoot);

		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationManager = lObject.GetComponent<AnimationManager>();
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationManager.m_Animation = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationTransform.GetComponent<Animation>();
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelAnimationManager.PreLoadAnimation();

		//Face skin
		m_AvatarTextures[0] = m_WingsuitTextures[0] = LoadTextureResource(string.Format("Characters/{0}/face/{1}", m_CurrentCharacter.m_Name, m_CurrentCharacter.m_DefaultOutfit[(int)eAvatarSegments.FaceSkin]), (Texture2D)m_SegmentMaterial[(int)eAvatarSegments.FaceSkin].mainTexture, true);

		// The face-skin texture above becomes slot 0 of both texture arrays. The eyes start open,
		// with a random open time.
		m_Blink = false;
		m_BlinkTimer = UnityEngine.Random.Range(m_CurrentCharacter.m_EyesOpenMin, m_CurrentCharacter.m_EyesOpenMax);

		if (m_CurrentCharacter.m_UpdatedFace == eFaceRenderType.Mesh)
		{
			// One head mesh per mouth frame, found as children "Head1", "Head2" and so on. A
			// missing child leaves a null entry.
			m_HeadMeshes = new GameObject[m_CurrentCharacter.m_MouthTexture.Length];
			for (int i = 0; i < m_CurrentCharacter.m_MouthTexture.Length; i++)
			{
				lTransform = m_MeshTransform.Find(string.Format("Head{0}", (i + 1).ToString()));
				if (lTransform != null)
				{
					m_HeadMeshes[i] = lTransform.gameObject;
				}
			}
		}

		// With 0 here, the first mesh swap in DetectFaceChange hides Head1 before showing the new
		// head.
		m_OldMouthIndex = 0;

		m_ShadowBone = m_HipBoneTransform;
		ResetShadow();

		// Only user characters load saved settings. LoadCharacter dresses non-user characters
		// itself after this returns.
		if (lUser)
		{
			RefreshCharacter();
			RefreshSkateboard();
		}
	}

	/// <summary>
	/// Loads gear (torso, legs and feet) and headgear from settings and reloads the wingsuit
	/// textures. It then passes the final outfit to OutfitPowerManager, so registration must come
	/// last.
	/// </summary>
	public void RefreshCharacter()
	{
		LoadGear();
		LoadItem(eAvatarSegments.Headgear);
		LoadWingsuit();
		SingletonMonoBehaviour<OutfitPowerManager>.Instance.RegisterOutfit(m_CurrentOutfit);
	}

	public void RefreshSkateboard()
	{
		LoadSkateboard();
	}

	public void RefreshFilter()
	{
		LoadFilter();
	}

	/// <summary>
	/// Any earlier trail is removed first, so at most one trail instance exists. Null input leaves
	/// the current trail in place.
	/// </summary>
	public void AttachSkateboardTrail(GameObject lParticleSystem)
	{
		if(lParticleSystem != null)
		{
			RemoveSkateboardTrail();

			m_Skateboard_TrailGO = Instantiate(lParticleSystem.gameObject);
			Transform lTransform = m_Skateboard_TrailGO.transform;

			SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter = m_Skateboard_TrailGO.GetComponent<ParticleSystem>(); //Some times it lives on the root of the game object
			
			if (SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter == null) //Other times it lives as the root's first child object
			{
				SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter = m_Skateboard_TrailGO.GetComponentInChildren<ParticleSystem>();
			}

			Generic.ObjectAttach(lTransform, SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform);
		}

	}

	public void RemoveSkateboardTrail()
	{
		if(m_Skateboard_TrailGO != null)
		{
			Destroy(m_Skateboard_TrailGO);
			m_Skateboard_TrailGO = null;
			SingletonMonoBehaviour<MiderelController>.Instance.TrailEmitter = null;
		}
	}

	/// <summary>
	/// Gear is stored as one base name and expanded by ChangeItem into three parts. A missing
	/// setting is filled with the default and saved, so later reads find it.
	/// </summary>
	public void LoadGear()
	{
		string lItemName = "";
		string lSettingName = string.Format("Outfit_{0}_Gear", m_CurrentCharacter.m_Name);

		if (!SingletonMonoBehaviour<User>.Instance.GetSetting(lSettingName, out lItemName))
		{
			lItemName = m_CurrentCharacter.m_DefaultGear;
			SingletonMonoBehaviour<User>.Instance.SetSetting(lSettingName, lItemName);
		}

		ChangeItem("Gear", lItemName);
	}

	/// <summary>
	/// Reads "Outfit_{name}_{segment}". A missing setting gets the segment's default from
	/// m_DefaultOutfit, which is saved back.
	/// </summary>
	public void LoadItem(eAvatarSegments lItem)
	{
		string lItemName = "";
		string lSettingName = "";

		lSettingName = string.Format(m_OutfitPrefix, m_CurrentCharacter.m_Name, lItem);

		if (!SingletonMonoBehaviour<User>.Instance.GetSetting(lSettingName, out lItemName))
		{ //Don't have outfit locked in so use default
			lItemName = m_CurrentCharacter.m_DefaultOutfit[(int)lItem];
			SingletonMonoBehaviour<User>.Instance.SetSetting(lSettingName, lItemName);
		}

		ChangeItem(lItem.ToString(), lItemName);
	}

	public void LoadSkateboard()
	{
		string lSettingName = "";
		string lItemName = "";

		lSettingName = string.Format("Outfit_{0}_Skateboard", m_CurrentCharacter.m_Name);

		if (!SingletonMonoBehaviour<User>.Instance.GetSetting(lSettingName, out lItemName))
		{ //Don't have outfit locked in so use default
			lItemName = m_CurrentCharacter.m_DefaultSkateboard;
			SingletonMonoBehaviour<User>.Instance.SetSetting(lSettingName, lItemName);
		}

		ChangeItem("Skateboard", lItemName);
	}

	/// <summary>
	/// Slot i is filled from m_DefaultWingsuit[i - 1] with the segment that starts at Feet and
	/// advances once per entry. For example, entry 0 is loaded from
	/// Characters/{name}/Feet/{item}_Col into slot 1. Each texture is renamed to its item name.
	/// </summary>
	public void LoadWingsuit()
	{
		string lTexturePath = "";
		string lItemName = "";
		eAvatarSegments lCurrentSegment = eAvatarSegments.Feet;

		for (int i = 1; i < m_CurrentCharacter.m_DefaultWingsuit.Length + 1; i++)
		{
			lItemName = m_CurrentCharacter.m_DefaultWingsuit[i - 1];

			lTexturePath = string.Format("Characters/{0}/{1}/{2}", m_CurrentCharacter.m_Name, lCurrentSegment.ToString(), lItemName);

			m_WingsuitTextures[i] = LoadTextureResource(lTexturePath + "_Col", m_WingsuitTextures[i], true);
			m_WingsuitTextures[i].name = lItemName;

			lCurrentSegment++;
		}
	}

	/// <summary>
	/// The filter setting is shared by all characters, and the default filter is saved when none
	/// exists.
	/// </summary>
	public void LoadFilter()
	{
		string lSettingName = "Outfit_Filter";
		string lItemName = "";

		if (!SingletonMonoBehaviour<User>.Instance.GetSetting(lSettingName, out lItemName))
		{ //Don't have filter locked in so use default
			lItemName = m_DefaultFilter;
			SingletonMonoBehaviour<User>.Instance.SetSetting(lSettingName, m_DefaultFilter);
		}

		ChangeItem("Filter", lItemName);
	}

	/// <summary>
	/// Enables the UV reference object only for this one camera render. This redraws the segment
	/// materials into the render texture that m_AvatarMaterial samples.
	/// </summary>
	public void RenderAvatar()
	{
		m_RenderAvatar = false;

		m_RenderTexture.DiscardContents();

		m_CurrentCharacter.m_UVRefrence.SetActive(true);
		m_AvatarCamera.enabled = true;
		m_AvatarCamera.Render();
		m_AvatarCamera.enabled = false;
		m_CurrentCharacter.m_UVRefrence.SetActive(false);
	}

	/// <summary>
	/// Shows eye frame 1 and mouth frame 0 right away and requests a render. The blink timer is set
	/// to one second of open eyes.
	/// </summary>
	public void ResetFace()
	{
		m_BlinkTimer = 1f;
		m_Blink = false;

		m_EyeIndex = 1;
		m_MouthIndex = 0;

		m_SegmentMaterial[1].mainTexture = m_CurrentCharacter.m_EyeTexture[m_EyeIndex];
		m_SegmentMaterial[2].mainTexture = m_CurrentCharacter.m_MouthTexture[m_MouthIndex];

		m_RenderAvatar = true;
	}

	#endregion


	#region Private Functions

	private void StoreRenderTexture()
	{
		m_Texture = FFUtils.RenderTextureToTexture2D(m_RenderTexture);
	}

	private void ChangeFace(Vector3 lScale)
	{
		m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.z * 10f) - 1, 0, m_CurrentCharacter.m_EyeTexture.Length - 1);
		m_MouthIndex = Mathf.Clamp(Mathf.RoundToInt(lScale.y * 10f) - 1, 0, m_CurrentCharacter.m_MouthTexture.Length - 1);

		m_OldFaceBoneScale = lScale;
	}

	/// <summary>
	/// Copies the textures into the segment materials starting at FaceSkin, so array slot 0 goes to
	/// material 3. m_SegmentMaterial needs at least 3 + length entries.
	/// </summary>
	private void UpdatedTeuxtures(Texture[] lTextureList)
	{
		int lCurrentSegment = (int)eAvatarSegments.FaceSkin;

		for (int i = 0; i < lTextureList.Length; i++)
		{
			m_SegmentMaterial[i + lCurrentSegment].mainTexture = lTextureList[i];
		}
	}

	/// <summary>
	/// Switches the segment materials between the outfit textures and the wingsuit textures, then
	/// requests a render. Outside the wingsuit, a headgear texture narrower than 64 pixels turns
	/// the hat renderer off.
	/// </summary>
	public void WingSuit(bool lState)
	{
		m_Wingsuit = lState;
		if (!lState)
		{
			int lHeadgearIndex = (int)eAvatarSegments.Headgear - (int)eAvatarSegments.FaceSkin;
			if(m_AvatarTextures[lHeadgearIndex] != null && m_AvatarTextures[lHeadgearIndex].width < 64)
			{ //Issue with hat and head disappearing when invisible
				m_CurrentCharacter.m_HatRender.SetActive(false);
			}
			else
			{
				m_CurrentCharacter.m_HatRender.SetActive(true);
			}
			UpdatedTeuxtures(m_AvatarTextures);
		}
		else
		{
			m_CurrentCharacter.m_HatRender.SetActive(true);
			UpdatedTeuxtures(m_WingsuitTextures);
		}

		m_RenderAvatar = true;
	}

	/// <summary>
	/// The animation encodes face frames in the face bone's local scale: frame = round(scale * 10)
	/// - 1, clamped to the texture count. For example, z = 0.3 gives eye frame 2. A new index is
	/// recorded on the frame when the scale moves by at least 0.01. It is applied on a later frame
	/// once the scale holds steady, and then cleared to -1.
	/// </summary>
	private void DetectFaceChange()
	{
		m_BlinkTimer -= Time.deltaTime;

		if (m_BlinkTimer <= 0)
		{
			// Blinking alternates. Closing shows eye frame 0 for a random blink time. Opening
			// picks a random open time and restores the last eye frame if none is pending.
			m_Blink = !m_Blink;

			if (m_Blink)
			{
				m_BlinkTimer = UnityEngine.Random.Range(m_CurrentCharacter.m_EyesBlinkMin, m_CurrentCharacter.m_EyesBlinkMax);
				m_SegmentMaterial[1].mainTexture = m_CurrentCharacter.m_EyeTexture[0];
				m_RenderAvatar = true;
			}
			else
			{
				m_BlinkTimer = UnityEngine.Random.Range(m_CurrentCharacter.m_EyesOpenMin, m_CurrentCharacter.m_EyesOpenMax);

				if (m_EyeIndex < 0)
				{
					m_EyeIndex = m_OldEyeIndex;
				}
			}
		}

		// While a blink is showing, the pending eye index is kept, so the eye frame is applied
		// once the eyes reopen.
		if (Mathf.Abs(m_OldFaceBoneScale.z - m_FaceBoneTransform.localScale.z) >= 0.01f)
		{
			m_EyeIndex = Mathf.Clamp(Mathf.RoundToInt(m_FaceBoneTransform.localScale.z * 10f) - 1, 0, m_CurrentCharacter.m_EyeTexture.Length - 1);
		}
		else if (!m_Blink && m_EyeIndex >= 0)
		{
			m_SegmentMaterial[1].mainTexture = m_CurrentCharacter.m_EyeTexture[m_EyeIndex];
			m_OldEyeIndex = m_EyeIndex;
			m_EyeIndex = -1;
			m_RenderAvatar = true;
		}


		if (Mathf.Abs(m_OldFaceBoneScale.y - m_FaceBoneTransform.localScale.y) >= 0.01f)
		{
			m_MouthIndex = Mathf.Clamp(Mathf.RoundToInt(m_FaceBoneTransform.localScale.y * 10f) - 1, 0, m_CurrentCharacter.m_MouthTexture.Length - 1);
		}
		else if (m_MouthIndex >= 0)
		{
			// The Length check guards the texture and head-mesh lookups. The pending index is
			// still consumed and a render requested.
			if (m_MouthIndex < m_CurrentCharacter.m_MouthTexture.Length)
			{
				m_SegmentMaterial[2].mainTexture = m_CurrentCharacter.m_MouthTexture[m_MouthIndex];
				if(m_CurrentCharacter.m_UpdatedFace == eFaceRenderType.Mesh)
				{
					// This depends on every HeadN child existing. A null entry at the old or new
					// index would fail here.
					m_HeadMeshes[m_OldMouthIndex].SetActive(false);
					m_HeadMeshes[m_MouthIndex].SetActive(true);
				}
			}

			m_OldMouthIndex = m_MouthIndex;
			m_MouthIndex = -1;
			m_RenderAvatar = true;
		}

		// Storing the scale makes the next frame compare against this frame, which is how a steady
		// scale is detected.
		m_OldFaceBoneScale = m_FaceBoneTransform.localScale;

	}

	/// <summary>
	/// Routes a category to the matching loader. Torso is turned into Gear by dropping "_Torso".
	/// Gear expands into three parts, for example "Punk" into Punk_Torso, Punk_Legs and Punk_Feet.
	/// Any other category goes to _ChangeItem and must be one of the seeded outfit keys.
	/// </summary>
	public void ChangeItem(string lCatagory, string lName)
	{
		switch(lCatagory)
		{
			case "Torso":
				ChangeItem("Gear", lName.Replace("_Torso", ""));
				break;
			case "Gear":
				_ChangeItem("Torso", lName + "_Torso");
				_ChangeItem("Legs", lName + "_Legs");
                _ChangeItem("Feet", lName + "_Feet");
                break;
			case "Skateboard":
				_ChangeSkateboard(lName);
				break;
			case "Filter":
				_ChangeFilter(lName);
				break;
			default:
				_ChangeItem(lCatagory, lName);
				break;
		}
	}

	/// <summary>
	/// Does nothing when the name is already worn. Otherwise the old clothing object is destroyed,
	/// and the texture and prefab are loaded from Characters/{name}/{segment}/{item} and its "_Col"
	/// texture. The prefab's skinned renderers are then bound to the character rig.
	/// </summary>
	private void _ChangeItem(string lCatagory, string lName)
	{
		if (m_CurrentOutfit[lCatagory] != lName)
		{
			eAvatarSegments lAvatarSegment = (eAvatarSegments)System.Enum.Parse(typeof(eAvatarSegments), lCatagory);
			// Converts the segment to a texture slot, for example Legs 5 - FaceSkin 3 = slot 2.
			int lIndex = (int)lAvatarSegment - (int)eAvatarSegments.FaceSkin;
			m_CurrentOutfit[lCatagory] = lName;

			string lOldName = "";
			if (m_AvatarTextures[lIndex] != null)
			{
				lOldName = m_AvatarTextures[lIndex].name;

				if(lOldName != lName)
				{
					if(m_ClothingObject.ContainsKey(lOldName))
					{
						Destroy(m_ClothingObject[lOldName]);
						m_ClothingObject.Remove(lOldName);
					}
				}
			}

			// When the texture already carries this name, the object in m_ClothingObject is kept
			// instead of being instantiated again.
			if(lOldName != lName) //Only create new item if new
			{
				string lTexturePath = string.Format("Characters/{0}/{1}/{2}", m_CurrentCharacter.m_Name, lAvatarSegment.ToString(), lName);
				m_AvatarTextures[lIndex] = LoadTextureResource(lTexturePath + "_Col", m_AvatarTextures[lIndex], true);
				m_AvatarTextures[lIndex].name = lName;

				GameObject lSegment = Instantiate((GameObject)Resources.Load(lTexturePath, typeof(GameObject)));
				lSegment.name = lName;
				m_ClothingObject.Add(lName, lSegment);
				
				Generic.ObjectAttach(lSegment.transform, m_MeshTransform);

				// Each skinned renderer is rebound to the character's bones in the OutfitItem
				// order and drawn with the shared avatar material. That material shows the
				// composed render texture.
				var lRenders = lSegment.GetComponentsInChildren<SkinnedMeshRenderer>();
				if(lRenders != null)
				{
					for (int i = 0; i < lRenders.Length; i++)
					{
						lRenders[i].rootBone = m_RootBoneTransform;
						lRenders[i].material = m_AvatarMaterial;
						lRenders[i].bones = m_BoneList;
					}
				}
				
				// Reapplies the current wingsuit state, so the new texture reaches the segment
				// materials and a render is requested.
				WingSuit(m_Wingsuit);
			}
		}
	}

	/// <summary>
	/// Wheels and the board texture are rebuilt only when the name changes. Registration, the board
	/// upgrade model and the trail are refreshed on every call, so a changed upgrade state is
	/// picked up even for the same board.
	/// </summary>
	private void _ChangeSkateboard(string lName)
	{
		if (m_CurrentOutfit["Skateboard"] != lName)
		{
			m_CurrentOutfit["Skateboard"] = lName;
			string lTexturePath2 = string.Format("Skateboard/{0}", lName);

			if (m_Skateboard_WheelsGO != null)
			{
				Destroy(m_Skateboard_WheelsGO);
				m_Skateboard_WheelsGO = null;

				Destroy(m_Skateboard_BoardGO);
				m_Skateboard_BoardGO = null;

				if(m_Skateboard_TrailGO != null)
				{
					Destroy(m_Skateboard_TrailGO);
					m_Skateboard_TrailGO = null;
				}
			}

			m_SkateboardMaterial.mainTexture = LoadTextureResource(lTexturePath2 + "_Col", (Texture2D)m_SkateboardMaterial.mainTexture, true);

			var lSkateboard = (GameObject)Resources.Load(lTexturePath2 + "_Wheels", typeof(GameObject));
			m_Skateboard_WheelsGO = Instantiate(lSkateboard);

			Generic.ObjectAttach(m_Skateboard_WheelsGO.transform, m_SkateboardWheelTransform);
			MakeSkateboardWeighted(m_Skateboard_WheelsGO, m_SkateboardWheelTransform.transform);
		}

		// OutfitPowerManager decides whether the board is upgraded. That choice selects the
		// Upgrade0 or Upgrade1 model and the trail to attach.
		bool lIsUpgraded = SingletonMonoBehaviour<OutfitPowerManager>.Instance.RegisterSkateboard(lName);
		ChangeSkateboardUpgrade(lName, lIsUpgraded);
        AttachSkateboardTrail(SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardTrail());
    }

	/// <summary>
	/// Replaces the board model with Resources "Skateboard/{name}_Upgrade1" or "_Upgrade0". The
	/// prefab must contain a "TrailNode" child, which is passed to MiderelController as the trail
	/// anchor.
	/// </summary>
	public void ChangeSkateboardUpgrade(string lName, bool lUpgrade)
	{
		if (m_Skateboard_BoardGO != null)
		{
			Destroy(m_Skateboard_BoardGO);
			m_Skateboard_BoardGO = null;
		}

		var lSkateboard = (GameObject)Resources.Load(string.Format("Skateboard/{0}_Upgrade{1}", lName, lUpgrade ? 1 : 0), typeof(GameObject));
		m_Skateboard_BoardGO = Instantiate(lSkateboard);

		Generic.ObjectAttach(m_Skateboard_BoardGO.transform, m_SkateboardBoardTransform);
		MakeSkateboardWeighted(m_Skateboard_BoardGO, m_SkateboardBoardTransform.transform);

		SingletonMonoBehaviour<MiderelController>.Instance.Skateboard = m_Skateboard_BoardGO.transform.Find("TrailNode").gameObject;
	}

	/// <summary>
	/// The filter is attached on every call, even when the name is unchanged.
	/// </summary>
	private void _ChangeFilter(string lName)
	{
		if (m_CurrentOutfit["Filter"] != lName)
		{
			m_CurrentOutfit["Filter"] = lName;
		}

		SingletonMonoBehaviour<CameraFilterManager>.Instance.AttachFilter(lName);

	}
	
	/// <summary>
	/// Converts a static board mesh into a skinned mesh bound to one bone. Every vertex gets weight
	/// 1 on bone 0 with an identity bind pose, so the mesh follows lTransform and is drawn with the
	/// shared skateboard material. The source filter and renderer are destroyed.
	/// </summary>
	private void MakeSkateboardWeighted(GameObject original, Transform lTransform)
	{
		MeshFilter lFilter = original.GetComponent<MeshFilter>();
		MeshRenderer lRenderer = original.GetComponent<MeshRenderer>();

		Mesh mesh = lFilter.sharedMesh;
		Material material = lRenderer.material;

		Mesh lSkinnedMesh = new Mesh();
		lSkinnedMesh.vertices = mesh.vertices;
		lSkinnedMesh.uv = mesh.uv;
		lSkinnedMesh.colors = mesh.colors;
		lSkinnedMesh.bindposes = new Matrix4x4[]
		{
			Matrix4x4.identity
		};

		BoneWeight[] boneWeights = new BoneWeight[mesh.vertexCount];
		for (int i = 0; i < boneWeights.Length; i++)
		{
			boneWeights[i].boneIndex0 = 0;
			boneWeights[i].weight0 = 1f;
		}

		lSkinnedMesh.boneWeights = boneWeights;
		lSkinnedMesh.triangles = mesh.triangles;

		Destroy(lFilter);
		Destroy(lRenderer);

		var lSkinnedMeshRenderer = original.AddComponent<SkinnedMeshRenderer>();
		lSkinnedMeshRenderer.sharedMesh = lSkinnedMesh;
		lSkinnedMeshRenderer.receiveShadows = false;
		lSkinnedMeshRenderer.updateWhenOffscreen = true;
		lSkinnedMeshRenderer.rootBone = m_RootBoneTransform;
		lSkinnedMeshRenderer.material = m_SkateboardMaterial;
		lSkinnedMeshRenderer.bones = new Transform[1] { lTransform };
	}

	/// <summary>
	/// Loads lPath from Resources unless lTexture is non-null and its name ends the path, in which
	/// case the same texture is returned. With lUnload set, the replaced texture is unloaded first.
	/// </summary>
	public Texture2D LoadTextureResource(string lPath, Texture2D lTexture, bool lUnload)
	{
		if (lTexture == null || !lPath.EndsWith(lTexture.name))
		{
			if (lTexture != null)
			{
				if (lUnload)
				{
					Resources.UnloadAsset(lTexture);
				}
			}
			return (Texture2D)Resources.Load(lPath, typeof(Texture2D));
		}
		else
		{
			return lTexture;
		}
	}

	#endregion


	#region Window Functions

	/// <summary>
	/// Creates a new render texture sized by performance level, as in Start. The cutscene camera
	/// draws into it, centred on lFocalPos. The caller displays the returned texture and must call
	/// CloseCharacterRenderWindow to release it.
	/// </summary>
	public RenderTexture OpenCharacterRenderWindow(Vector2 lFocalPos)
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();

		switch (SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel)
		{
			case PerformanceDetector.PerformanceLevel.HIGH:
				m_WindowRenderTexture = new RenderTexture(1024, 1024, 16);
				break;
			case PerformanceDetector.PerformanceLevel.MEDIUM:
				m_WindowRenderTexture = new RenderTexture(512, 512, 16);
				break;
			case PerformanceDetector.PerformanceLevel.LOW:
				m_WindowRenderTexture = new RenderTexture(256, 256, 16);
				break;
			case PerformanceDetector.PerformanceLevel.UNKNOWN:
				m_WindowRenderTexture = new RenderTexture(512, 512, 16);
				break;
		}

		m_WindowRenderTexture.Create();
		m_WindowRenderTexture.name = "Window Render Texture";

		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.targetTexture = m_WindowRenderTexture;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CameraCenterFlocalPosition = lFocalPos;

		return m_WindowRenderTexture;
	}

	public void CloseCharacterRenderWindow()
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		m_WindowRenderTexture.Release();
		m_WindowRenderTexture = null;
	}

	#endregion


	/// <summary>
	/// Counts base boards that are purchased or free (no costs). Names containing "Upgrade" are
	/// skipped, so upgrades do not count as boards.
	/// </summary>
	public int FindOwnedSkateboardCount()
	{
		int lCount = 0;
		StoreFront lSkateboardStore = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Skateboard");
		foreach (StoreItem lSkateboardItem in lSkateboardStore.Items)
		{
			if (!lSkateboardItem.Name.Contains("Upgrade"))
			{
				if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lSkateboardItem.ItemId) || lSkateboardItem.Costs.Length == 0)
				{
					lCount++;
				}
			}
		}
		return lCount;
	}

	/// <summary>
	/// Looks up the store item named Character plus a two-digit index, for example "Character01"
	/// for index 1. Returns that item's enabled flag, or false when no item matches.
	/// </summary>
	public bool IsCharacterEnabled(int lCharacterIndex)
	{
		string lGearName = string.Format("Character{0:d2}", lCharacterIndex);
		StoreFront lStore = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront("Character");
		for (int i = 0; i < lStore.Items.Length; i++)
		{
			if (lStore.Items[i].Name == lGearName)
			{
				return lStore.Items[i].ItemEnabled;
			}
		}

		return false;
	}

	public bool IsBonusCharacterUnlocked()
	{
		return SingletonMonoBehaviour<User>.Instance.CheckPurchase(490);
	}

	/// <summary>
	/// Only Miderel and Monkey depend on a purchase, and every other index is reported as unlocked.
	/// </summary>
	public bool IsCharacterUnlocked(int characterId)
	{
		switch (characterId)
		{
			case (int)eAvatar.Miderel:
				return SingletonMonoBehaviour<User>.Instance.CheckPurchase(490);
			case (int)eAvatar.Monkey:
				return SingletonMonoBehaviour<User>.Instance.CheckPurchase(492);
			default:
				return true;
		}
	}

	public StoreItem GetCharacterItem(int characterId)
	{
		return SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(string.Format("Character{0:d2}", characterId));
	}

	public void SetBonusCharacterUnlocked()
	{
		SingletonMonoBehaviour<User>.Instance.Purchase(490);
	}

	/// <summary>
	/// Lists outfit series the character fully owns. Power names split as X_Series_Part, and
	/// entries of one series must be contiguous. A series is added only if every part applies to
	/// the character and is purchased or free, and at least lMinOutfitSize parts counted. For
	/// example, owning Punk torso and legs gives 2 and adds "Punk" with the default minimum.
	/// </summary>
	public string[] FindFullOwnedOutfits(eAvatar lAvatar, int lMinOutfitSize = 2, bool lIncludeFree = true)
	{
		string lCharName = CharacterAssetNames[(int)lAvatar];
		List<string> lOutfitList = new List<string>();
		string lLastName = null;
		bool lAdd = false;
		int lPriceSum = 0;
		OutfitPowerManager.OutfitPower lPower;
		for (int i = 0; i < SingletonMonoBehaviour<OutfitPowerManager>.Instance.m_OutfitPowers.Count; i++)
		{
			lPower = SingletonMonoBehaviour<OutfitPowerManager>.Instance.m_OutfitPowers[i];
			string[] splitName = lPower.m_Name.Split('_');
			string seriesName = splitName[1];
			string partName = splitName[2];

			// A change of series closes the previous run, so the last run needs the separate check
			// after the loop.
			if (seriesName != lLastName)
			{
				if (lAdd && lPriceSum >= lMinOutfitSize) //Series Changed,  End the list
				{
					lOutfitList.Add(lLastName);
				}

				lLastName = seriesName;
				lPriceSum = 0;
				lAdd = true;
			}

			// The series named after eOutfitSeriesUnlock.No is never listed.
			if (lLastName == eOutfitSeriesUnlock.No.ToString())
			{
				lAdd = false;
			}
			else
			{
				// The part name selects the store front to search. A missing item, one meant for
				// another character, or an unowned paid item stops its whole series from being
				// added.
				StoreItem lStoreItem = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(partName).Items.FirstOrDefault(lCandidate => lCandidate.Name.Equals(lPower.m_Name));
				if (lStoreItem == null || !lStoreItem.CheckCharacter(m_CharacterNames[(int)lAvatar]))
				{
					lAdd = false;
				}
				else if (!SingletonMonoBehaviour<User>.Instance.CheckPurchase(lStoreItem.ItemId) && lStoreItem.Costs.Length != 0)
				{
					lAdd = false;
				}
				else
				{
					lPriceSum++;
				}
			}
		}
		if (lAdd && lPriceSum >= lMinOutfitSize)
		{
			lOutfitList.Add(lLastName);
		}

		return lOutfitList.ToArray();
	}

	// Find for the closest new unlock
	public StoreItem GetNextTokenUnlock(eAvatar lAvatar)
	{
		int lTokens = 0;
		User.Instance.GetSetting($"Tokens_{CharacterManager.Instance.CharacterName}", out lTokens);

		// Returns the cheapest remaining unlock, or null when none are left.
		StoreItem[] lTokenUnlocks = GetRemainingTokenUnlocksOrdered();

		if (lTokenUnlocks.Length > 0)
		{
			return lTokenUnlocks[0];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Gathers enabled items from all store fronts whose first cost is a token package, that suit
	/// the current character and are not yet purchased. Sorts them by token cost, lowest first.
	/// Returns an empty array when there is no store list.
	/// </summary>
	private StoreItem[] GetRemainingTokenUnlocksOrdered()
	{
		if (StoreManager.Instance.StoreFrontList == null)
		{
			return new StoreItem[0];
		}
		return StoreManager.Instance.StoreFrontList
			.SelectMany(lStoreFront => lStoreFront.Items
				.Where(lItem => lItem.ItemEnabled && 
					            lItem.Costs.Length > 0 && 
					            lItem.Costs[0] is TokenPackage && 
					            lItem.CheckCharacter(CharacterManager.Instance.CharacterName) && 
					            !User.Instance.CheckPurchase(lItem.ItemId)))
			.OrderBy(lItem => ((TokenPackage)lItem.Costs[0]).Tokens)
			.ToArray();
	}

	/// <summary>
	/// The character's token total works as a threshold and is not spent. Every remaining unlock
	/// costing at most that total is marked purchased, announced with a toast and badged. For
	/// example, 25 tokens unlocks items costing 10 and 20 but not 30.
	/// </summary>
	public void CheckForTokenUnlocks()
	{
		int lTokens = 0;
		User.Instance.GetSetting($"Tokens_{CharacterManager.Instance.CharacterName}", out lTokens);
        
		StoreItem[] lNextUnlocksOrdered = GetRemainingTokenUnlocksOrdered();
		for (int i = 0; i < lNextUnlocksOrdered.Length; i++)
		{
			int lCost = ((TokenPackage)lNextUnlocksOrdered[i].Costs[0]).Tokens;
			if (lTokens >= lCost)
			{
				StoreItem purchasedItem = lNextUnlocksOrdered[i];
				StoreManager.Instance.MarkAsPurchased(purchasedItem);
				string unlockString = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Toast_TokenUnlocked), LocalisationManager.Instance.GetLocalisation(purchasedItem.Name));
				ToastManager.Instance.QueueToast(ToastMessageData.CreateStoreItem(unlockString, purchasedItem, null));
				var lCharacter = Character.Instance;
				BadgeManager.Instance
					.AddPath("MainMenu", "Celebrity", BadgeManager.EBadgeType.BasicBadge)
					.AddPath("MenuButtons", "Outfits")
					.AddPath("CharacterScreenRight", $"Gear_{purchasedItem.ItemId}")
					.FinalizePath();
			}
		}
	}

	/// <summary>
	/// True when any reward is an ObjectTagRewardPackage tagged "Gift". Null or empty rewards give
	/// false.
	/// </summary>
	public bool CheckGift(StoreItem lItem)
	{
		if (lItem.Rewards == null || lItem.Rewards.Length == 0)
		{
			return false;
		}

		for (int i = 0; i < lItem.Rewards.Length; i++)
		{
			ObjectTagRewardPackage lPackage = lItem.Rewards[i] as ObjectTagRewardPackage;
			if (lPackage != null && lPackage.Tag == "Gift")
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The first "Hidden" tag decides the result. The item stays hidden unless it was purchased or
	/// the current daily event enables it for now. Items without that tag are never hidden.
	/// </summary>
	public static bool CheckHidden(StoreItem lItem)
	{
		if (lItem.Rewards == null || lItem.Rewards.Length == 0) return false;
		for (int i = 0; i < lItem.Rewards.Length; i++)
		{
			if (lItem.Rewards[i] is ObjectTagRewardPackage &&
				((ObjectTagRewardPackage)lItem.Rewards[i]).Tag == "Hidden")
			{
				if (User.Instance.CheckPurchase(lItem.ItemId))
				{
					return false;
				}
				else if (DailyEventManager.Instance.currentEvent != null && 
						 DailyEventManager.Instance.currentEvent.IsTemporaryItemEnabled(lItem.ItemId))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		return false;
	}

	//****************************** Private Functions *******************************************//

	private void DoFootsteps()
	{
		// Edge detection per foot. A sound plays once when the foot drops below the threshold
		// height above m_Floor, and it rearms only after the foot rises above it again.
		if (m_CurrentCharacter != null && m_LeftFootBoneTransform != null && m_RightFootBoneTransform != null)
		{
			if (m_LeftFootBoneTransform.position.y - m_Floor.position.y < m_CurrentCharacter.m_FoostepThreshold)
			{
				if (!m_LeftFootDown)
				{
					m_LeftFootDown = true;
					m_CurrentCharacter.m_FootSound.PlayClip();
				}
			}
			else
			{
				m_LeftFootDown = false;
			}

			if (m_RightFootBoneTransform.position.y - m_Floor.position.y < m_CurrentCharacter.m_FoostepThreshold)
			{
				if (!m_RightFootDown)
				{
					m_RightFootDown = true;
					m_CurrentCharacter.m_FootSound.PlayClip();
				}
			}
			else
			{
				m_RightFootDown = false;
			}
		}
	}

	/// <summary>
	/// Checks each saved outfit choice against the store. A choice is reset to its default and
	/// saved when the item is gone, or when it is disabled, paid or hidden and neither purchased
	/// nor on trial. Returns whether any setting was reset. m_CurrentOutfit itself is not changed.
	/// </summary>
	private bool CheckCharacterClothing()
	{
		if(m_CurrentOutfit == null || m_CurrentCharacter == null)
		{
			return false;
		}

		StoreItem lItem = null;
		eAvatarSegments lSegment = eAvatarSegments.Headgear;
		string lName = "";
		string lPath = "";
		bool lChanged = false;

		foreach (KeyValuePair<string, string> lKeyValuePair in m_CurrentOutfit)
		{
			lName = string.Format(m_OutfitPrefix, m_CurrentCharacter.m_Name, lKeyValuePair.Key);
			if (SingletonMonoBehaviour<User>.Instance.GetSetting(lName, out lPath))
			{
				lItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(lKeyValuePair.Key, lPath);
				// A free, enabled, unhidden item passes the inner test. An unowned paid item
				// without an active trial fails it and is replaced.
				if (lItem == null || 
					((!lItem.ItemEnabled || lItem.Costs.Length > 0 || CheckHidden(lItem)) && 
					!SingletonMonoBehaviour<User>.Instance.CheckPurchase(lItem.ItemId) &&
					(DailyEventManager.Instance.currentEvent == null || !DailyEventManager.Instance.currentEvent.IsItemTrial(lItem.ItemId))))
				{
					if(lKeyValuePair.Key == "Skateboard")
					{
						lPath = m_CurrentCharacter.m_DefaultSkateboard;
					}
					else if (lKeyValuePair.Key == "Filter")
					{
						lPath = m_DefaultFilter;
					}
					else
					{
						lSegment = (eAvatarSegments)System.Enum.Parse(typeof(eAvatarSegments), lKeyValuePair.Key);
						lPath = m_CurrentCharacter.m_DefaultOutfit[(int)lSegment];
					}
					lName = string.Format(m_OutfitPrefix, m_CurrentCharacter.m_Name, lKeyValuePair.Key);
					SingletonMonoBehaviour<User>.Instance.SetSetting(lName, lPath);
					lChanged = true;
				}
			}
		}

		return lChanged;
	}

	public void CharacterAdditiveColour(Color lColor)
	{
		m_AvatarMaterial.SetColor("_FFAddativeColor", lColor);
		m_SkateboardMaterial.SetColor("_FFAddativeColor", lColor);
	}

    /// <summary>
    /// A one-time migration guarded by the AccountVersion setting: version 0 data is converted and
    /// the version is set to 1. It runs before ReloadCharacter rebuilds, so the character reads the
    /// converted keys.
    /// </summary>
    public void AccountConversion()
    {
        int lVersion = 0;

        SingletonMonoBehaviour<User>.Instance.GetSetting("AccountVersion", out lVersion);

        if(lVersion == 0)
        {
            StoreItem lItem = null;
            string[] lNameSplit = null;
            // The loop runs over a copy of the purchase list taken before any items are marked.
            int[] lPurchaseList = SingletonMonoBehaviour<User>.Instance.PurchaseList.ToArray();
            
            for (int i = 0; i < lPurchaseList.Length; i++)
            {
                lItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(lPurchaseList[i]);
                if (lItem != null)
                {
                    lNameSplit = lItem.Name.Split('_');
                    if (lNameSplit.Length > 1)
                    {
                        // For every purchase whose name has two or more parts, the Gear item named
                        // after the first two parts is also marked purchased. For example,
                        // "A_B_Torso" grants Gear "A_B".
                        lItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Gear", string.Format("{0}_{1}", lNameSplit[0], lNameSplit[1]));
                        if (lItem != null)
                        {
                            SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(lItem);
                        }
                    }
                }
            }

            string lCharacter = "";
            string lGear = "";
            for (int i = 0; i < m_CharacterNames.Length; i++)
            {
                lCharacter = m_CharacterNames[i];
                // Moves each character's old Torso choice to the Gear key, dropping "_Torso". The
                // Torso, Feet and Legs keys are then deleted, which LoadGear and ChangeItem now
                // derive from Gear.
                if (SingletonMonoBehaviour<User>.Instance.GetSetting(string.Format("Outfit_{0}_Torso", lCharacter), out lGear))
                {
                    SingletonMonoBehaviour<User>.Instance.SetSetting(string.Format("Outfit_{0}_Gear", lCharacter), lGear.Replace("_Torso", ""));
                    SingletonMonoBehaviour<User>.Instance.DeleteKey(string.Format("Outfit_{0}_Torso", lCharacter));
                    SingletonMonoBehaviour<User>.Instance.DeleteKey(string.Format("Outfit_{0}_Feet", lCharacter));
                    SingletonMonoBehaviour<User>.Instance.DeleteKey(string.Format("Outfit_{0}_Legs", lCharacter));
                }
            }

			// Convert Hats


			CheckItemConversion("Hat");
			CheckItemConversion("Accessory");

			bool lUnlockedMiderel = false;
			User.Instance.GetSetting("UnlockedMiderel", out lUnlockedMiderel);

			if (lUnlockedMiderel)
			{

				User.Instance.Purchase(491);
				User.Instance.DeleteKey("UnlockedMiderel");
			}

			lVersion = 1;
            SingletonMonoBehaviour<User>.Instance.SetSetting("AccountVersion", lVersion);
        }


    }

	/// <summary>
	/// For each purchased item in the given store, every ItemReferenceReward marks the Headgear
	/// item it names as purchased.
	/// </summary>
	private void CheckItemConversion(string lStoreName)
	{
		StoreFront lHatStore = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lStoreName);
		StoreItem lItem = null;
		StoreItem[] lHatRewards = null;
		StoreItem lRewardItem = null;

		if (lHatStore != null)
		{
			for (int i = 0; i < lHatStore.Items.Length; i++)
			{
				lItem = lHatStore.Items[i];

				// Purchased Hat
				if (SingletonMonoBehaviour<User>.Instance.CheckPurchase(lItem.ItemId) && lItem.Rewards != null && lItem.Rewards.Length > 0)
				{
					// Foreach Reward
					for (int j = 0; j < lItem.Rewards.Length; j++)
					{
						if (lItem.Rewards[j] is ItemReferenceReward)
						{
							lRewardItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName("Headgear", ((ItemReferenceReward)lItem.Rewards[j]).ItemRef);
							SingletonMonoBehaviour<StoreManager>.Instance.MarkAsPurchased(lRewardItem);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts the idle loop. A twitch is scheduled 3 to 5 seconds later, and End_Twitch cancels it.
	/// Invoke calls TwitchInvoke by name, so renaming that method stops the loop.
	/// </summary>
	public void Begin_Twitch()
	{
		SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationInstant("Idle");

		Invoke("TwitchInvoke", UnityEngine.Random.Range(3f, 5f));
		ResetShadow(); //Crash fix.
	}

	public void End_Twitch()
	{
		CancelInvoke("TwitchInvoke");
	}

	/// <summary>
	/// Plays the next twitch only while Idle is playing and queues Idle after it. Otherwise it just
	/// tries again later, so the loop keeps running until it is cancelled.
	/// </summary>
	private void TwitchInvoke()
	{
		if (SingletonMonoBehaviour<MiderelController>.Instance.IsAnimationPlaying("Idle"))
		{
			string lAnimation = m_OutfitTwitchAnimations.Next();

			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimation(lAnimation);
			SingletonMonoBehaviour<MiderelController>.Instance.PlayAnimationQueued("Idle");

			// The next twitch waits for this clip's length plus 3 to 5 seconds, so twitches never
			// overlap.
			Invoke("TwitchInvoke", SingletonMonoBehaviour<MiderelController>.Instance.AnimationTime(lAnimation) + UnityEngine.Random.Range(3f, 5f));
		}
		else
		{
			Invoke("TwitchInvoke", UnityEngine.Random.Range(3f, 5f));
		}
	}

	public void DisplayCharacterWindow(WindowDisplayData lDisplayData)
	{
		DisplayCharacterWindow(lDisplayData.FocalPoint, lDisplayData.Scale, lDisplayData.Rotation);
	}

	/// <summary>
	/// Saves the character's position and rotation before moving it, so StopDisplayCharacterWindow
	/// can put it back. Depth 15 sets where the cutscene camera draws in the order of cameras.
	/// </summary>
	public void DisplayCharacterWindow(Vector2 lFocalPostion, float lSize, float lRotation)
	{
		m_OldCharacterPos = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position;
		m_OldCharacterRot = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation;

		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCameraGameObject = true;
		SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15f;

		DisplayCharacterPosition(lFocalPostion, lSize, lRotation);
		SingletonMonoBehaviour<CharacterManager>.Instance.ResetShadow();

		m_CharacterWindowActive = true;
	}

	/// <summary>
	/// Must follow DisplayCharacterWindow. Otherwise the character is moved to whatever position
	/// was last saved.
	/// </summary>
	public void StopDisplayCharacterWindow()
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();

		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position = m_OldCharacterPos;
		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation = m_OldCharacterRot;
		SingletonMonoBehaviour<CharacterManager>.Instance.ResetShadow();

		m_CharacterWindowActive = false;
	}

	public void DisplayCharacterPosition(WindowDisplayData lDisplayData)
	{
		DisplayCharacterPosition(lDisplayData.FocalPoint, lDisplayData.Scale, lDisplayData.Rotation);
	}

	/// <summary>
	/// Places the character at its window anchor pushed by lSize along z, with lRotation degrees of
	/// yaw. A larger size moves it further along z instead of scaling it.
	/// </summary>
	public void DisplayCharacterPosition(Vector2 lFocalPostion, float lSize, float lRotation)
	{
		SingletonMonoBehaviour<CutsceneManager>.Instance.CameraCenterFlocalPosition = lFocalPostion;

		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.position
			= new Vector3(
				m_CurrentCharacter.m_CharacterWindowPosition.position.x,
				m_CurrentCharacter.m_CharacterWindowPosition.position.y,
				m_CurrentCharacter.m_CharacterWindowPosition.position.z + lSize);

		SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform.rotation = Quaternion.Euler(0f, lRotation, 0f);
	}

	/// <summary>
	/// Accepts an index from 0 up to the number of character names. Anything else sets Miderel and
	/// returns false.
	/// </summary>
	public bool TryConvertToAvatar(int lCharacterIndex, out eAvatar lAvatar)
	{
		if (lCharacterIndex >= 0 && lCharacterIndex < CharacterNames.Length)
		{
			lAvatar = (eAvatar)lCharacterIndex;
			return true;
		}

		lAvatar = eAvatar.Miderel;
		return false;
	}

	/// <summary>
	/// Null or empty input reads the current character's count. A missing setting leaves 0.
	/// </summary>
	public int GetCharacterTokens(string lCharacterName = null)
	{
		if (string.IsNullOrEmpty(lCharacterName))
			lCharacterName = SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName;

		int lTokens = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting($"Tokens_{lCharacterName}", out lTokens);
		return lTokens;
	}
}
