/*
 * Wraps one pooled Unity object in a handle that records its source pool and the asset. When the
 * asset is a GameObject or a component, it also records that GameObject, its transform and every
 * IAssetTokenMessages found through GetInterfacesInChildren. InstantiateFromReference copies a
 * reference object and builds the token, and both constructors finish in CaptureComponents.
 * OnTakenFromPool and OnReturnToPool forward to the collected message targets. Return hands the
 * token back to its source pool, and Destroy removes the Unity object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public interface IAssetPool
{
    /// <summary>
    /// Return an asset to this pool
    /// </summary>
    void Return(AssetToken returnToken);
}

public class AssetToken
{
    public IAssetPool sourcePool { get; private set; }
    /// <summary>
    /// Filled by CaptureComponents; it is an empty array rather than null when the asset has no
    /// GameObject, so the notification loops can run without a null check.
    /// </summary>
    public IAssetTokenMessages[] messageTargets = null;
    public int instance { get; private set; }

    public string name { get { return asset.name; } }
    public Object asset { get; private set; }
    public GameObject assetGameObject { get; private set; }
    public Transform assetTransform { get; private set; }
    public string debugTakenStackTrace;

    /// <summary>
    /// Counter for the name suffix of copies made without an explicit instance number; it is shared
    /// by all tokens and advanced only on that path.
    /// </summary>
    private static int globalInstances = 0;

    static Object InstantiatePrefab(UnityEngine.Object pPrefab)
    {
        return Object.Instantiate(pPrefab);
    }

    public static AssetToken InstantiateFromReference(IAssetPool pSourcePool, UnityEngine.Object pReferenceObject, int pInstance = -1)
    {
        UnityEngine.Object newObject;
        System.Type newObjectType = pReferenceObject.GetType();
        if(newObjectType == typeof(GameObject))
        {
            newObject = (GameObject)InstantiatePrefab(pReferenceObject);
        }
        else if(typeof(UnityEngine.Component).IsAssignableFrom(newObjectType))
        {
            // A component reference is copied by instantiating its whole GameObject and then
            // fetching the component of the same type from the copy, so the token points at the
            // copy's component, not the reference's.
            newObject = ((GameObject)InstantiatePrefab(((UnityEngine.Component)pReferenceObject).gameObject)).GetComponent(newObjectType);
        }
        else
        {
            newObject = Object.Instantiate(pReferenceObject);
        }

        if (pInstance != -1)
        {
            // Names get a four-digit suffix: a reference named "Rock" with instance 7 becomes
            // "Rock 0007".
            newObject.name = pReferenceObject.name + " " + pInstance.ToString("D4");
        }
        else
        {
            // Without an instance number the shared counter supplies the suffix, and the token's
            // instance stays -1.
            newObject.name = pReferenceObject.name + " " + globalInstances.ToString("D4");
            ++globalInstances;
        }

        return new AssetToken(pSourcePool, newObject, pInstance);
    }
    
    public AssetToken(IAssetPool pSourcePool, UnityEngine.Object pAsset, int pInstance = -1)
    {
        sourcePool = pSourcePool;
        instance = pInstance;
        System.Type assetObjectType = pAsset.GetType();
        if(assetObjectType == typeof(GameObject))
        {
            this.assetGameObject = (GameObject)pAsset;
            this.asset = pAsset;
        }
        else if(typeof(UnityEngine.Component).IsAssignableFrom(assetObjectType))
        {
            UnityEngine.Component component = (UnityEngine.Component)pAsset;
            this.assetGameObject = component.gameObject;
            this.asset = component;
        }
        else
        {
            // Other asset types have no GameObject, so assetGameObject and assetTransform stay
            // null.
            this.asset = pAsset;
        }
        CaptureComponents();
    }

    /// <summary>
    /// Takes the asset and its GameObject separately, without inspecting the asset's type, so the
    /// caller decides which GameObject supplies the transform and message targets.
    /// </summary>
    public AssetToken(IAssetPool pSourcePool, int pInstance, UnityEngine.Object pAsset, GameObject pGameObject)
    {
        sourcePool = pSourcePool;
        asset = pAsset;
        instance = pInstance;
        assetGameObject = pGameObject;

        CaptureComponents();
    }

    private void CaptureComponents()
    {
        // Unity's bool conversion also treats a destroyed GameObject as absent.
        if (assetGameObject)
        {
            assetTransform = assetGameObject.transform;
            messageTargets = GameObject_GetInterfacesInChildren.GetInterfacesInChildren<IAssetTokenMessages>(assetGameObject, true);
        }
        else
        {
            messageTargets = new IAssetTokenMessages[0];
        }
    }

    public T GetCachedComponent<T>() where T : Component
    {
        // Queries GetComponent on every call and returns null for assets without a GameObject.
        if(assetGameObject != null)
        {
            return assetGameObject.GetComponent<T>();
        }

        return default(T);
    }

    public T GetAsset<T>()
    {
        // The cast via object throws InvalidCastException when T does not match the asset's
        // runtime type.
        return (T)(object)asset;
    }

    public void OnTakenFromPool()
    {
        for(int messageTargetsIdx = 0; messageTargetsIdx < messageTargets.Length; ++messageTargetsIdx)
        {
            messageTargets[messageTargetsIdx].OnTakenFromPool();
        }
    }

    public void OnReturnToPool()
    {
        for (int messageTargetsIdx = 0; messageTargetsIdx < messageTargets.Length; ++messageTargetsIdx)
        {
            messageTargets[messageTargetsIdx].OnReturnToPool();
        }
    }

    public void Return()
    {
        // Hands the token to the pool it was created for; the token itself keeps no record of
        // whether it is in or out of a pool.
        sourcePool.Return(this);
    }
    
    public void Destroy()
    {
        UnityEngine.Object destroyTarget;
        // Destroying the whole GameObject also removes a component asset together with its object;
        // the references are cleared afterwards, so the token must not be used again.
        if(assetGameObject != null)
        {
            destroyTarget = assetGameObject;
        }
        else
        {
            destroyTarget = asset;
        }
        
        UnityEngine.Object.Destroy(destroyTarget);
        assetGameObject = null;
        asset = null;
        assetTransform = null;
    }
}
