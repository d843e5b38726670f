/// <summary>
/// Breakable object layer view.
/// </summary>
using UnityEngine;


/// <summary>
/// Editor layer view for breakable track objects. It names the model and collision types it expects
/// and previews either the intact or the broken prefab held by the object's BreakableObjectModel,
/// chosen by one static setting shared by every instance.
/// </summary>
public class BreakableObjectLayerView : TrackObjectLayerView
{
	// Override Functions ---------------------------
	
	//override
	public override System.Type GetExpectedModelType()
	{
		return typeof(BreakableObjectModel);
	}

	//override
	public override System.Type GetExpectedCollisionType()
	{
		return typeof(BreakableObjectCollision);
	}

	//override
	protected override string GetTrackObjectTypeName()
	{
		return "Break";
	}
	
	//override
	public override ResourceMan.ResManAsset GetModelPrefabPathAttrib()
	{
		return new ResourceMan.ResManAsset("Prefabs/Obstacles", ".prefab");
	}
	
	/// <summary>
	/// Static, so one value switches every breakable view at once between previewing the Original
	/// and the Broken prefab.
	/// </summary>
	public static VisualisationState visualiseState;
	public enum VisualisationState
	{
		Original=0,
		Broken=1,
	}
	
	public override void BuildVisualisation()
	{
		if(parent == null)
			return;
			
		GameObject prefabOrInstance = GetGameObjectForVisualisation();
		if(prefabOrInstance == null)
			return;
		
		BreakableObjectModel objInfo = prefabOrInstance.GetComponent<BreakableObjectModel>();
		// Each missing piece (parent, game object, model component) ends the build quietly with
		// nothing added to the visualiser.
		if(objInfo == null)
			return;
		
		GameObject prefabToVisualise = visualiseState == VisualisationState.Original ? objInfo.original : objInfo.broken;
		
		// An empty prefab slot for the chosen state builds nothing.
		if(prefabToVisualise != null)
		{
			visualiser.BuildGameObject(prefabToVisualise, objInfo.transform.worldToLocalMatrix);
		}
	}
	

	
	//override
	protected override void Awake()
	{
		base.Awake();
	}
	
	//override
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	//override
	protected override void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}
	
	//override
	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
	}
	
	//override
	public override void Update()
	{
		base.Update();
	}
}
