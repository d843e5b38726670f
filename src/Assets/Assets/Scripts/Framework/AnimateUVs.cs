/*
 * Scrolls a renderer's texture offset by speed units per second, applying it to _MainTex and, when
 * hasBumpMap is set, to _BumpMap. Each component wraps back toward the -1 to 1 range.
 */
using UnityEngine;
 
public class AnimateUVs : MonoBehaviour {
	
	Material targetMaterial;
	
	public UnityEngine.Vector2 speed = new UnityEngine.Vector2(0.0f, 0.0f);
	
	private UnityEngine.Vector2 _offset = new UnityEngine.Vector2(0.0f, 0.0f);
	public bool hasBumpMap = true;
 
	void Awake () {
		targetMaterial = GetComponent<Renderer>().material;	
	}
	
	void Update () {
	    _offset += (Time.deltaTime * speed);
	   
	    // Example: 1.02 becomes 0.02. Only one unit is removed per frame.
	    if(_offset.x > 1.0f) _offset.x -= 1f;
	    if(_offset.x < -1f) _offset.x += 1f;
	
	    if(_offset.y > 1.0f) _offset.y -= 1f;
	    if(_offset.y < -1f) _offset.y += 1f;
	    
	    targetMaterial.SetTextureOffset("_MainTex", _offset);
	    if (hasBumpMap) {
		    targetMaterial.SetTextureOffset("_BumpMap", _offset);
		}
	}
}
