/*
 * Singleton that plays named particle effects, either the configured system itself or a pooled
 * copy placed at a point. Awake builds the name lookup and fills each entry's pool with stopped
 * copies under one shared group object. Every lookup depends on Awake having run. Pooled copies
 * are reused once they stop playing, and a busy pool recycles a random copy.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TrackParticleMgr : SingletonMonoBehaviour<TrackParticleMgr> {

    #region PFX Stuff
    /// <summary>
    /// One named effect: the template system, plus how many stopped copies Awake creates into pool.
    /// </summary>
    [System.Serializable]
    public class PfxEntry
    {
        public string name;
        public ParticleSystem system;
        public int poolInstances;
        [HideInInspector]
        public List<ParticleSystem> pool;
    }
    [SerializeField]
    private List<PfxEntry> pfxList;
    private Dictionary<string, PfxEntry> pfxDict;
    private Transform _poolGroup;
    /// <summary>
    /// Created on first access, so the group object exists only when some entry asks for pool
    /// copies.
    /// </summary>
    private Transform poolGroup
    {
        get
        {
            if (_poolGroup == null)
                _poolGroup = new GameObject("MiderelParticleMgr Pool").transform;
            return _poolGroup;
        }
    }
    #endregion

    public List<string> GetParticleNames()
    {
        List<string> names = new List<string>();
        for (int i = 0; i < pfxList.Count; ++i)
        {
            PfxEntry pfxEntry = pfxList[i];
            names.Add(pfxEntry.name);
        }
        return names;
    }

    /// <summary>
    /// Parents this singleton's transform under the MiderelController's transform so it moves with
    /// it.
    /// </summary>
    public void AttachToMiderel()
    {
        SingletonMonoBehaviour<TrackParticleMgr>.Instance.transform.parent = SingletonMonoBehaviour<MiderelController>.Instance.m_MiderelTransform;
    }

    public override void Awake()
    {
        base.Awake();

        // Names must be unique, because Dictionary.Add throws on a repeated key.
        UpdateDictionary();

        // If we want, we can populate pools to avoid any issues with spawning new PFX
        for (int i = 0; i < pfxList.Count; ++i)
        {
            var entry = pfxList[i];

            entry.pool = new List<ParticleSystem>();

            for (int j = 0; j < entry.poolInstances; ++j)
            {
                var go = Instantiate(entry.system.gameObject);
                go.name = entry.name;
                go.transform.parent = poolGroup;

                var groupPfx = go.GetComponent<ParticleSystem>();

                entry.pool.Add(groupPfx);

                // Copies start stopped so TakeFromPool sees them as free.
                groupPfx.Stop(true);
            }
        }
    }

    private void UpdateDictionary()
    {
        if (pfxDict == null)
            pfxDict = new Dictionary<string, PfxEntry>();

        pfxDict.Clear();
        for (int i = 0; i < pfxList.Count; ++i)
            pfxDict.Add(pfxList[i].name, pfxList[i]);
    }

    /// <summary>
    /// Returns the entry's template system, not a pooled copy, or null for an unknown name.
    /// </summary>
    public ParticleSystem GetParticles(string name)
    {
        PfxEntry entry;
        if (pfxDict.TryGetValue(name, out entry))
            return entry.system;
        else
            return null;
    }

    /// <summary>
    /// Plays appropriate particle system directly on Miderel.
    /// </summary>
    public bool PlayParticlesOnMiderel(string name)
    {
        PfxEntry entry;
        if (pfxDict.TryGetValue(name, out entry))
        {
            entry.system.Play(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Stops each entry's template system along with its children; pooled copies are not touched.
    /// </summary>
    public void StopAllMiderelParticles()
    {
        var enumerator = pfxDict.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current.Value != null)
                if (enumerator.Current.Value.system)
                    enumerator.Current.Value.system.Stop(true);
        }
    }
    /// <summary>
    /// Plays appropriate particle system at position and rotation.
    /// </summary>
    public bool PlayAtPoint(string name, Vector3 position, Quaternion rotation)
    {
        // Returns false only when the name is unknown or its pool is empty.
        var poolPfx = TakeFromPool(name);
        if (!poolPfx) return false;

        poolPfx.transform.position = position;
        poolPfx.transform.rotation = rotation;
        poolPfx.Play(true);
        return true;
    }

    /// <summary>
    /// Prefers the first copy that is not playing. If all are busy, a random one is stopped and
    /// handed back. An empty pool or an unknown name gives null.
    /// </summary>
    public ParticleSystem TakeFromPool(string name)
    {
        PfxEntry entry;

        if (pfxDict.TryGetValue(name, out entry))
        {
            ParticleSystem pfx = null;
            for (int i = 0; i < entry.pool.Count; ++i)
            {
                if (!entry.pool[i].isPlaying)
                {
                    pfx = entry.pool[i];
                    break;
                }
            }

            if (pfx == null)
            {
                if (entry.pool.Count > 0)
                {
                    // Range with int arguments excludes the upper bound, so the index stays within
                    // the pool.
                    pfx = entry.pool[UnityEngine.Random.Range(0, entry.pool.Count)];
                    pfx.Stop();
                }
                else
                {
                    return null;
                }
            }

            return pfx;
        }
        return null;
    }

    /// <summary>
    /// Emits pCount particles one at a time. Each direction is pDirection tilted about Z by up to
    /// half of pConeAngleMax either way, then spun about Y by a whole-degree angle from 0 to 359.
    /// Speed, size and lifetime each vary by up to half their range, so pVelocity 5 with
    /// pVelocityRange 2 gives speeds from 4 to 6.
    /// </summary>
    public static void EmitParticles(ParticleSystem pParticles, Vector3 pPosition, Vector3 pDirection, float pConeAngleMax, float pVelocity, float pVelocityRange, int pCount, float pSize, float pSizeRange, float pLifetime, float pLifetimeRange, Color pColor)
    {
        for (int i = 0; i < pCount; ++i)
        {
            float spinAngle = UnityEngine.Random.Range(0, 360);
            float coneAngle = UnityEngine.Random.Range(-pConeAngleMax / 2, pConeAngleMax / 2);
            Quaternion spinRotation = Quaternion.Euler(0, spinAngle, 0);
            Quaternion coneRotation = Quaternion.Euler(0, 0, coneAngle);
            Vector3 emitDirection = spinRotation * (coneRotation * pDirection);
            pParticles.Emit(pPosition, emitDirection * (pVelocity + UnityEngine.Random.Range(-pVelocityRange / 2, pVelocityRange / 2)),
                pSize + UnityEngine.Random.Range(-pSizeRange / 2, pSizeRange / 2),
                pLifetime + UnityEngine.Random.Range(-pLifetimeRange / 2, pLifetimeRange / 2), pColor);
        }
    }
}
