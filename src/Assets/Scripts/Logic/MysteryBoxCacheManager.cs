/*
 * Holds no state or behaviour, only an empty constructor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using FullInspector;
using EvneDor;
using DG.Tweening;

public class MysteryBoxCacheManager {
	public MysteryBoxCacheManager(){}
}
