/*
 * Resolves an asset from a bundle id, asset id and type, returning a promise for the
 * UnityEngine.Object.
 */
using System;
using Turbine.Threading;
using UnityEngine;

namespace Turbine.Unity.Styling
{
  public interface IStyleSheetAssetReferenceResolver
  {
    Turbine.Threading.Deferrable.IPromise<UnityEngine.Object> ResolveAsset(string assetBundleId, string assetId, Type assetType);
  }
}
