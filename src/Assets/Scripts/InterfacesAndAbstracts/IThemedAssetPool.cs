/*
 * Hands out AssetTokens by asset path, with TryTake reporting success, and exposes the current
 * ResourceMan context.
 */
using UnityEngine;

public interface IThemedAssetPool  {
	bool TryTake(string pAssetPath, out AssetToken pAssetToken);
	void Take(string pAssetPath, out AssetToken pAssetToken);
	ResourceMan.Context currentContext { get; }
}
