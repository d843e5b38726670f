/*
 * Adds every filter type named in AllFilters to the main camera's GameObject at start, each one
 * disabled, and registers a MoonBug toggle that shows or hides a debug panel. NextFilter and
 * PrevFilter step one shared index through the list, turning off the filter at the old index and
 * turning on the one at the new index, so these calls leave only the filter at the current index
 * on. ClearFilter turns that filter off and resets the index. The stepping methods look the
 * components up on Camera.main by type name, so they depend on Start having added them to that
 * same camera.
 */
using UnityEngine;

public class DebugCameraFXManager : SingletonMonoBehaviour<DebugCameraFXManager>
{
	/// <summary>
	/// Each entry must be a type name that System.Type.GetType resolves to a Behaviour. Start adds
	/// components from these names and the stepping methods look them up by the same strings, so
	/// the list order is also the cycling order.
	/// </summary>
	private string[] AllFilters = 
	{
		"CameraFilterPack_AAA_SuperHexagon",
		"CameraFilterPack_AAA_WaterDrop",
		 "CameraFilterPack_Blur_Bloom",
		"CameraFilterPack_Blur_Blurry",
		"CameraFilterPack_Blur_DitherOffset",
		"CameraFilterPack_Blur_Dithering2x2",
		"CameraFilterPack_Blur_Focus",
		"CameraFilterPack_Blur_GaussianBlur",
		"CameraFilterPack_Blur_Movie",
		"CameraFilterPack_Blur_Noise",
		"CameraFilterPack_Blur_Regular",
		"CameraFilterPack_Blur_Steam",
		//----------COLORS
		"CameraFilterPack_Color_BrightContrastSaturation",
		"CameraFilterPack_Color_Chromatic_Aberration",
		"CameraFilterPack_Color_Contrast",
		"CameraFilterPack_Color_GrayScale",
		"CameraFilterPack_Color_Invert",
		"CameraFilterPack_Color_Noise",
		"CameraFilterPack_Color_RGB",
		"CameraFilterPack_Color_Sepia",
		"CameraFilterPack_Color_Switching",
		"CameraFilterPack_Colors_Brightness",
		"CameraFilterPack_Colors_HSV",
		"CameraFilterPack_Colors_HUE_Rotate",
		"CameraFilterPack_Colors_Threshold",
		//-----------DISTORTION
		"CameraFilterPack_Distortion_BigFace",
		"CameraFilterPack_Distortion_BlackHole",
		"CameraFilterPack_Distortion_Dream",
		"CameraFilterPack_Distortion_Dream2",
		"CameraFilterPack_Distortion_FishEye",
		"CameraFilterPack_Distortion_Flag",
		"CameraFilterPack_Distortion_Half_Sphere",
		"CameraFilterPack_Distortion_Heat",
		"CameraFilterPack_Distortion_Lens",
		"CameraFilterPack_Distortion_Noise",
		"CameraFilterPack_Distortion_Water_Drop",
		"CameraFilterPack_Distortion_Wave_Horizontal",
		//-------DRAWING
		"CameraFilterPack_Drawing_CellShading",
		"CameraFilterPack_Drawing_CellShading2",
		"CameraFilterPack_Drawing_Comics",
		"CameraFilterPack_Drawing_Crosshatch",
		"CameraFilterPack_Drawing_Halftone",
		"CameraFilterPack_Drawing_Laplacian",
		"CameraFilterPack_Drawing_Manga",
		"CameraFilterPack_Drawing_Manga2",
		"CameraFilterPack_Drawing_Manga3",
		"CameraFilterPack_Drawing_Manga4",
		"CameraFilterPack_Drawing_Manga5",
		"CameraFilterPack_Drawing_Manga_Color",
		"CameraFilterPack_Drawing_Toon",
		//-----------EDGE
		"CameraFilterPack_Edge_BlackLine",
		"CameraFilterPack_Edge_Edge_filter",
		"CameraFilterPack_Edge_Golden",
		"CameraFilterPack_Edge_Neon",
		"CameraFilterPack_Edge_Sigmoid",
		"CameraFilterPack_Edge_Sobel",
		//------------FX
		"CameraFilterPack_FX_8bits",
		"CameraFilterPack_FX_8bits_gb",
		"CameraFilterPack_FX_Ascii",
		"CameraFilterPack_FX_Dot_Circle",
		"CameraFilterPack_FX_Drunk",
		"CameraFilterPack_FX_Funk",
		"CameraFilterPack_FX_Grid",
		"CameraFilterPack_FX_Hexagon",
		"CameraFilterPack_FX_Hexagon_Black",
		"CameraFilterPack_FX_InverChromiLum",
		"CameraFilterPack_FX_Mirror",
		"CameraFilterPack_FX_Psycho",
		"CameraFilterPack_FX_Spot",
		"CameraFilterPack_FX_ZebraColor",
		"CameraFilterPack_FX_superDot",
		//----------OCULUS
		"CameraFilterPack_Oculus_NightVision1",
		"CameraFilterPack_Oculus_NightVision2",
		"CameraFilterPack_Oculus_NightVision3",
		//---------PIXELISATION
		"CameraFilterPack_Pixelisation_OilPaint",
		"CameraFilterPack_Pixelisation_OilPaintHQ",
		//---------SHARPEN
		"CameraFilterPack_Sharpen_Sharpen",
		//-----------------TV
		"CameraFilterPack_TV_50",
		"CameraFilterPack_TV_80",
		"CameraFilterPack_TV_ARCADE",
		"CameraFilterPack_TV_Artefact",
		"CameraFilterPack_TV_Chromatical",
		"CameraFilterPack_TV_CompressionFX",
		"CameraFilterPack_TV_Distorted",
		"CameraFilterPack_TV_Old",
		"CameraFilterPack_TV_Old_Movie",
		"CameraFilterPack_TV_PlanetMars",
		"CameraFilterPack_TV_Posterize",
		"CameraFilterPack_TV_Rgb",
		"CameraFilterPack_TV_Vcr",
		"CameraFilterPack_TV_Video3D",
		"CameraFilterPack_TV_Videoflip",
		"CameraFilterPack_TV_Vintage"
	};
	/// <summary>
	/// Index into AllFilters of the filter that is on; -1 means none is selected, and
	/// DisableCurrentFilter then does nothing.
	/// </summary>
	private int _currentFilter = -1;
	private bool m_IsActive;

	void Start()
	{
		// Components are added only when a main camera exists at start; otherwise the MoonBug
		// toggle is not registered either.
		if (Camera.main != null && Camera.main.transform != null && Camera.main.transform.gameObject != null)
		{
			for (int i = 0; i < AllFilters.Length; ++i)
			{
				Behaviour filter = (Behaviour)Camera.main.transform.gameObject.AddComponent(System.Type.GetType(AllFilters[i]));
				// Added disabled so that no filter renders until one is chosen.
				filter.enabled = false;
			}

			MoonBug.AddFunction(4, "Camera Filter Test: " + ((m_IsActive)? "ON" : "OFF"), ToggleFilterTest);
		}
	}

	void ToggleFilterTest()
	{
		m_IsActive = !m_IsActive;
		// Re-registers under the same id with a label built from the value just toggled.
		MoonBug.RemoveFunction(4);
		MoonBug.AddFunction(4, "Camera Filter Test: " + ((m_IsActive)? "ON" : "OFF"), ToggleFilterTest);
		UI.Instance.DisplayPanel("CameraFXDebug", m_IsActive);
	}

	void Update()
	{
	}

	public void NextFilter()
	{
		DisableCurrentFilter();
		// From the last index this wraps to 0, and from -1 (nothing selected) the first call
		// selects index 0.
		_currentFilter++;
		if (_currentFilter >= AllFilters.Length)
		{
			_currentFilter = 0;
		}
		
		Behaviour filter = (Behaviour)Camera.main.transform.gameObject.GetComponent(AllFilters[_currentFilter]);
		filter.enabled = true;
	}
	
	public void PrevFilter()
	{
		DisableCurrentFilter();
		// From -1 the decrement gives -2, which wraps to the last index, so the first PrevFilter
		// after a clear selects the final filter; from 0 it also wraps to the last.
		_currentFilter--;
		if (_currentFilter < 0)
		{
			_currentFilter = AllFilters.Length - 1;
		}
		
		Behaviour filter = (Behaviour)Camera.main.transform.gameObject.GetComponent(AllFilters[_currentFilter]);
		filter.enabled = true;
	}
	
	public void ClearFilter()
	{
		DisableCurrentFilter();

		// Back to -1, so the next NextFilter starts at index 0 and the next PrevFilter starts at
		// the last entry.
		_currentFilter = -1;
	}

	void DisableCurrentFilter()
	{
		// Skips the lookup when nothing is selected or the index is out of range.
		if( _currentFilter >= 0 && _currentFilter < AllFilters.Length)
		{
			Behaviour filter = (Behaviour)Camera.main.transform.gameObject.GetComponent(AllFilters[_currentFilter]);
			filter.enabled = false;
		}
	}
}
