/*
 * Attaches at most one filter component to the main camera, chosen by name from AllFilters and
 * limited by the device's current performance level. AvailableFilterList is a fixed catalogue of
 * component type names. Each FilterType entry in AllFilters pairs a display name with one of those
 * definitions, a color and a minimum performance level. AttachFilter destroys the previously added
 * component, picks the best eligible entry, adds the named component type and passes it any
 * parameters.
 */
using UnityEngine;
using System.Collections.Generic; 

[ExecuteInEditMode]
public class CameraFilterManager : SingletonMonoBehaviour<CameraFilterManager>
{
	[System.Serializable]
	public class FilterDefinitions
	{
		public string FilterComponent;
		// Parameters
		public enum EParameterType { None, Color }
		public EParameterType ParameterType;
		
	}
	
	/// <summary>
	/// Not serialized, so the list is always rebuilt from this initializer rather than loaded with
	/// the object. The "No Filter" entry is matched by string in AttachFilter.
	/// </summary>
	[System.NonSerialized]
	public FilterDefinitions[] AvailableFilterList = {
		new FilterDefinitions{ FilterComponent = "No Filter", ParameterType = FilterDefinitions.EParameterType.None},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_Color_RGB", ParameterType = FilterDefinitions.EParameterType.Color},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_Color_Sepia", ParameterType = FilterDefinitions.EParameterType.None},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_TV_ARCADE_2", ParameterType = FilterDefinitions.EParameterType.None},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_TV_Old_Movie", ParameterType = FilterDefinitions.EParameterType.None},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_Oculus_NightVision3", ParameterType = FilterDefinitions.EParameterType.None},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_Pixelisation_OilPaintHQ", ParameterType = FilterDefinitions.EParameterType.None},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_FX_Hexagon_Black", ParameterType = FilterDefinitions.EParameterType.None},
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_Color_GrayScale", ParameterType = FilterDefinitions.EParameterType.None},
		
		// Does somthing odd with all green
		new FilterDefinitions{ FilterComponent = "CameraFilterPack_Drawing_CellShading", ParameterType = FilterDefinitions.EParameterType.None}
	};
	
	[System.Serializable]
	public class FilterType
	{
		public string FilterName;
		public FilterDefinitions filterType;
		public Color filterColor;
		public PerformanceDetector.PerformanceLevel performance;
	}
	
	/// <summary>
	/// Several entries may share one FilterName at different performance levels; AttachFilter
	/// chooses among them.
	/// </summary>
	public List<FilterType> AllFilters;
	
	/// <summary>
	/// The only component this manager tracks; it is destroyed on the next AttachFilter call.
	/// </summary>
	private Component _ActiveFilter;
	

	public void AttachFilter (string name)
	{
		// Removal comes first, so a null name or a name with no eligible entry simply clears the
		// current filter.
		RemoveExistingFilter();
		
		if(name == null)
			return;
		
		FilterType ft = null;
		// Keeps the matching entry with the highest level not above the device's level. With
		// entries at levels 0 and 2, a level-1 device gets the level-0 entry and a level-2 device
		// gets the level-2 one. Equal levels keep the first found because the comparison is
		// strict.
		for(int i = 0; i < AllFilters.Count; i++)
		{
			if(AllFilters[i].FilterName == name && 
				(int)AllFilters[i].performance <= (int)PerformanceDetector.Instance.performanceLevel)
			{
				if(ft == null || ((int)ft.performance < (int)AllFilters[i].performance)) 
				{
					ft = AllFilters[i];
				}
			}
		}
		if(ft != null)
		{
			if (ft.filterType.FilterComponent == "No Filter")
			{
				return;
			}
	
			// The component class is resolved from the FilterComponent string at runtime, so that
			// string must name a loadable type.
			_ActiveFilter = CameraController.Instance.mainCamera.gameObject.AddComponent(System.Type.GetType(ft.filterType.FilterComponent));
			SetupFilterParams(ft, _ActiveFilter);
		}
	}
	
	private void SetupFilterParams (FilterType pFilterType, Component pComponent)
	{
		// Only the RGB filter takes parameters; its color is written both to the instance and to
		// the class's static ChangeColorRGB.
		if (pFilterType.filterType.FilterComponent == "CameraFilterPack_Color_RGB")
		{
			((CameraFilterPack_Color_RGB)pComponent).ColorRGB = pFilterType.filterColor;
			CameraFilterPack_Color_RGB.ChangeColorRGB = pFilterType.filterColor;
		}
	}
	
	private void RemoveExistingFilter()
	{
		if(_ActiveFilter != null)
		{
			Object.Destroy(_ActiveFilter);
			_ActiveFilter = null;
		}
	}
}
