/*
 * Creates tokens by cycling through a reordered copy of several reference objects, reshuffling
 * whenever the list is used up. With a single reference, the list is not reshuffled and the same
 * reference is used each time.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackAssetFactory : IAssetFactory
{
    private Object[] references;
    /// <summary>
    /// Starts at -1 so that the first Create uses index 0.
    /// </summary>
    private int pos = -1;
    public int referenceCount { get { return references.Length; } }

    public TrackAssetFactory(IList<Object> pReferences)
    {
        references = new Object[pReferences.Count];
        for (int i = 0; i < pReferences.Count; i++)
        {
            references[i] = pReferences[i];
        }
        references.Shuffle();
    }

    public UnityEngine.Object GetReference(int pRefIdx)
    {
        return references[pRefIdx];
    }

    public AssetToken Create(IAssetPool pRequestingPool, int pInstanceId)
    {
        ++pos;
        if (pos >= references.Length)
        {
            if (references.Length > 1)
            {
                // Example with [A, B, C]: after C is used, a reshuffle to [C, A, B] would repeat
                // C, so the first and last entries swap to give [B, A, C].
                Object lastRef = references[pos - 1];
                references.Shuffle();
                if (references[0] == lastRef)
                {//don't allow duplicates at the boundaries at refills
                    references[0] = references[references.Length - 1];
                    references[references.Length - 1] = lastRef;
                }
            }

            pos = 0;
        }
        return AssetToken.InstantiateFromReference(pRequestingPool, references[pos], pInstanceId);
    }
}
