/*
 * Serializable, inspector-edited criteria for choosing a track and its layers. It holds category
 * flags that the track and each layer type must include or exclude, and prefab path fields for
 * lane items and base meshes. It also sets which layer types are required and how errors are
 * reported. It only holds data and performs no checks itself.
 */
using System;
using ResourceMan;
using UnityEngine;
using UnityEngine.Assertions;


// This class is for holding track hierarchy criteria.
[Serializable]
public class EndlessTrackCriteriaData
{
	[Header("~ Track Criteria ~")]
	[EnumFlags(typeof(TrackCategory))] public TrackCategory trackCatsRequire;
	[EnumFlags(typeof(TrackCategory))] public TrackCategory trackCatsExclude;
		
	[Header("~ Lane Item Layer Criteria ~")]
	[ResManAsset("Prefabs/Track Layers/LaneItems", ".prefab")] public string laneItemPathContains;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory laneItemsRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory laneItemsExclude;
		
	[Header("~ Basemesh Layer Criteria ~")]
	[ResManAsset("Prefabs/Track Layers/Base Meshes", ".prefab")] public string baseMeshPathContains;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory baseMeshesRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory baseMeshesExclude;

	[Header("~ Decoration Layer Criteria ~")]
	[EnumFlags(typeof(LayerCategory))] public LayerCategory decorationsRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory decorationsExclude;

	[Header("~ Boost Layer Criteria ~")]
	[EnumFlags(typeof(LayerCategory))] public LayerCategory boostLayerRequire;
	[EnumFlags(typeof(LayerCategory))] public LayerCategory boostLayerExclude;

	/// <summary>
	/// Defaults to requiring both lane items and base meshes, combined as bit flags.
	/// </summary>
	[EnumFlags(typeof(QueueConstructor.LayerType))] public QueueConstructor.LayerType layersRequired = 
		QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes;
	/// <summary>
	/// Field initialisers apply only to new instances; values already saved in serialized data take
	/// their place.
	/// </summary>
	[EnumFlags(typeof(QueueConstructor.ErrorReport))] public QueueConstructor.ErrorReport errorReporting = QueueConstructor.ErrorReport.Any;
}
