/*
 * MonoBehaviour that keeps the list of asset variants for a game object. DetachForBuild hands the
 * list out and destroys the component; ReattachFromBuild sets a list back. When the static
 * DebugVariants flag is set, each instance constructed is recorded in a static list and logs
 * itself on Start. CheckForRuntimeComponents reports the recorded object names and clears the
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Turbine.Logging;
using UnityEngine;
using ILogger = Turbine.Logging.ILogger;

namespace Turbine.Assets
{
	[DisallowMultipleComponent, AddComponentMenu("Turbine/Assets/Asset Variants", 10)]
	public class AssetVariants : MonoBehaviour
	{
		private static ILogger Log = LogManager.GetLogger<AssetVariants>();
		/// <summary>
		/// Must be set before instances are constructed for them to be recorded.
		/// </summary>
		public static bool DebugVariants = false;
		private static IList<AssetVariants> assetVariantsComponent = null;

		[SerializeField]
		private List<AssetVariant> variants = new List<AssetVariant>();

		public IList<AssetVariant> Variants
		{
			get
			{
				return variants;
			}
		}

		/// <summary>
		/// Tracking happens in the constructor, so it records instances as soon as they are
		/// created.
		/// </summary>
		public AssetVariants()
		{
			InitializeDebug();
		}

		public List<AssetVariant> DetachForBuild()
		{
			var detachedVariants = variants;
			// Afterwards Variants returns null until ReattachFromBuild is called. The second
			// DestroyImmediate argument allows destroying the component even when it belongs to an
			// asset.
			variants = null;

			DestroyImmediate(this, true);
			return detachedVariants;
		}

		public void ReattachFromBuild(List<AssetVariant> variants)
		{
			Guard.Argument.IsNotNull(variants, "variants");

			this.variants = variants;
		}

		private void InitializeDebug()
		{
			if (DebugVariants)
			{
				InitializeAssetVariantsTracking();
				assetVariantsComponent.Add(this);
			}
		}

		private void Start()
		{
			if (DebugVariants)
			{
				StartCoroutine(LogInfo());
			}
		}

		private IEnumerator LogInfo()
		{
			Log.Error("Asset variants component constructed on {0}.", gameObject.name);

			yield break;
		}

		private static void InitializeAssetVariantsTracking()
		{
			if (!DebugVariants || assetVariantsComponent != null)
			{
				return;
			}

			assetVariantsComponent = new List<AssetVariants>();
			Log.Warn("Asset variants tracking is enabled.");
		}

		public static void CheckForRuntimeComponents()
		{
			InitializeAssetVariantsTracking();

			if (DebugVariants && assetVariantsComponent != null && assetVariantsComponent.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("Asset variant component on:");
				sb.AppendLine();

				foreach (var assetVariantComponent in assetVariantsComponent)
				{
					// Destroyed Unity objects compare equal to null, so entries for them are
					// skipped.
					if (assetVariantComponent != null)
					{
						sb.AppendFormat("  {0}\n", assetVariantComponent.gameObject.name);
					}
				}

				// Clearing means each component is reported only once.
				assetVariantsComponent.Clear();
				Log.Error(sb.ToString());
			}
		}
	}
}
