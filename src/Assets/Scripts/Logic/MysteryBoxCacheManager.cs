using UnityEngine;
using UnityEngine.SceneManagement;
using FullInspector;
using FuzzPhysics;
using EvneDor;
using ResMan;
using DG.Tweening;

public class MysteryBoxCacheManager {
	public MysteryBoxCacheManager(){}
}
