/*
 * On Start, requests a generic configuration from the server and keeps its key/value elements. A
 * successful response is serialised and cached in the user's settings, and a missing response or a
 * network-access error falls back to that cache. Generic holds static helpers: attaching a
 * transform with a reset local transform, setting a layer recursively, destroying or hiding
 * children, moving children onto a replacement object, and building a slash-separated name path
 * for log messages.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using MiniJSON;

using EvneDor;
using EvneDor.GenericConfiguration.Core;

public class FuzzNetGlobalConfig : MonoBehaviour
{
	private Dictionary<string, object> _configKeyValues;

	protected virtual Dictionary<string, object> ConfigKeyValues {
		get {
			return this._configKeyValues;
		}
		set {
			this._configKeyValues = value;
		}
	}

	private void Start()
	{
		GetGenericConfiguration getGenericConfiguration = new GetGenericConfiguration();
		getGenericConfiguration.fuzznetRequestCompleteCallback = delegate(FuzzNetRequest request) {
			GetGenericConfigurationResponse getGenericConfigurationResponse = request.fuzznetResponse as GetGenericConfigurationResponse;
			// Either no typed response or a network-access error leads to the cached copy; if
			// there is no cached value, ConfigKeyValues stays as it was.
			if (getGenericConfigurationResponse == null || request.fuzznetError is FuzznetNetworkAccessError) {
				UnityEngine.Debug.LogError("Could not get daily challenge from server. Checking for cached version. " + request.fuzznetError.message);
				string value = null;
				if (!SingletonMonoBehaviour<User>.Instance.GetSetting("CachedGenericConfiguration", out value)) {
					return;
				}
				Dictionary<string, object> lJSON = (Dictionary<string, object>)MiniJSON.Json.Deserialize(value);
				getGenericConfigurationResponse = new GetGenericConfigurationResponse();
				getGenericConfigurationResponse.Deserialise(lJSON);
			} else {
				// The fresh response is cached in serialised form, and Deserialise reads that form
				// back after a later failure.
				string value2 = getGenericConfigurationResponse.Serialise();
				SingletonMonoBehaviour<User>.Instance.SetSetting("CachedGenericConfiguration", value2);
			}
			// The elements replace any previous set as a whole; until this callback runs,
			// ConfigKeyValues is null.
			this.ConfigKeyValues = getGenericConfigurationResponse.Elements;
		};
		BasicFuzzNetter.Options options = new BasicFuzzNetter.Options();
		options.networkErrorAsFuzzNetError = true;
		SingletonMonoBehaviour<GameController>.Instance.selnoRelter.Send(getGenericConfiguration, options);
	}

	private void Update()
	{
	}
}
public class Generic {
	public static void ObjectAttach(Transform lObject, Transform parent = null)
	{
		// Setting parent keeps the world position, so the local values are reset afterwards to
		// place the object exactly at the parent's origin with unit scale and no rotation.
		lObject.parent = parent;
		lObject.localPosition = Vector3.zero;
		lObject.localScale = Vector3.one;
		lObject.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Sets the layer on the object and then, recursively and depth first, on every descendant.
	/// </summary>
	public static void ForceLayer(GameObject lGO, int lLayer)
	{
		lGO.layer = lLayer;
		Transform transform = lGO.transform;
		for (int i = 0; i < transform.childCount; i++) {
			Generic.ForceLayer(transform.GetChild(i).gameObject, lLayer);
		}
	}

	public static void DestroyChildren(GameObject lGO)
	{
		Generic.DestroyChildren(lGO.transform);
	}

	public static void DestroyChildren(Transform lTransform)
	{
		if (lTransform != null && lTransform.childCount > 0) {
			Transform transform = null;
			// The loop runs backwards because unparenting each child shrinks childCount and shifts
			// later indices. Unparenting also removes the children from the hierarchy at once,
			// before Destroy takes effect at the end of the frame.
			for (int i = lTransform.childCount - 1; i >= 0; i--) {
				transform = lTransform.GetChild(i);
				if (transform != null) {
					GameObject gameObject = transform.gameObject;
					gameObject.SetActive(false);
					transform.parent = null;
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}
	}

	public static void HideChildren(Transform lTransform, bool lShow = false)
	{
		if (lTransform != null && lTransform.childCount > 0) {
			Transform transform = null;
			// Children are deactivated by default; passing true shows them instead.
			for (int i = lTransform.childCount - 1; i >= 0; i--) {
				transform = lTransform.GetChild(i);
				if (transform != null) {
					transform.gameObject.SetActive(lShow);
				}
			}
		}
	}

	public static void ReplaceGameObject(GameObject lStart, GameObject lReplacement)
	{
		Transform transform = lStart.transform;
		Transform transform2 = lReplacement.transform;
		transform2.name = transform.name;
		transform2.localPosition = transform.localPosition;
		transform2.localScale = transform.localScale;
		transform2.localRotation = transform.localRotation;
		// Looping from the last child keeps indices valid as each child leaves, and the children
		// arrive in reverse sibling order. Only the name and local transform are copied; the
		// replacement keeps its own parent.
		for (int i = transform.childCount - 1; i >= 0; i--) {
			transform.GetChild(i).parent = transform2;
		}
		UnityEngine.Object.Destroy(lStart);
	}

	/// <summary>
	/// The root object's name is left out: for a chain A/B/C the result is B/C, and an object with
	/// no parent, or whose parent is a root, gives just its own name.
	/// </summary>
	public static string GameObjectPath(GameObject lObject)
	{
		string text = lObject.name;
		Transform transform = lObject.transform.parent;
		if (transform != null) {
			while (null != transform.parent) {
				text = string.Format("{0}/{1}", transform.name, text);
				transform = transform.parent;
			}
		}
		return text;
	}
}
