/*
 * Drives the alpha of one Renderer's color property along an AnimationCurve over time, writing it
 * through a MaterialPropertyBlock on that renderer. Fade starts a run backed by a Deferred and
 * returns its promise. Update then moves elapsedFadeTime forward for a fade in or backward for a
 * fade out, and UpdateCurrentFade samples the curve. When the time leaves the range from 0 to the
 * last key's time, EndFade snaps to the target alpha, restores the original materials and resolves
 * the promise. Init must have found the renderer before a fade runs, and the property setters
 * re-derive the cached property ID, curve length and base color.
 */
using UnityEngine;
using System;
using Turbine.Threading.Deferrable;

namespace GameClient.Map
{
	public class MaterialAlphaFader : MonoBehaviour
	{
		public GameObject ObjectToFade
		{
			get { return objectToFade; }
			set
			{
				// Finishing any running fade first leaves the old object at its target alpha with
				// its materials restored. Clearing objectRenderer lets Init, which returns early
				// while a renderer is cached, pick up the new object's renderer.
				EndFade();
				objectRenderer = null;
				objectToFade = value;
				Init();
			}
		}
		public Material[] FadeMaterials
		{
			get { return fadeMaterials; }
			set
			{
				fadeMaterials = value;
				InitMaterialColors();
			}
		}
		public AnimationCurve FadeCurve
		{
			get { return fadeCurve; }
			set
			{
				fadeCurve = value;
				maxFadeTime = GetMaxFadeTime();
			}
		}
		public bool DoMaterialSwap
		{
			get { return doMaterialSwap; }
			set
			{
				doMaterialSwap = value;
				InitMaterialColors();
			}
		}
		public string ColorPropertyName
		{
			get { return colorPropertyName; }
			set
			{
				colorPropertyName = value;
				InitColorPropertyID();
			}
		}

		[SerializeField, Tooltip("The name of the property to set alpha color on. By default, most shaders use _Color.")]
		private string colorPropertyName = "_Color";
		[SerializeField, Tooltip("The materials to swap in while fading, if DoMaterialSwap is true.")]
		private Material[] fadeMaterials;
		[SerializeField, Tooltip("The curve along which to fade in. Should start at 0 and go to 1.")]
		private AnimationCurve fadeCurve;
		[SerializeField, Tooltip("The sub-object with the Renderer component to fade.")]
		private GameObject objectToFade;
		[SerializeField, Tooltip("If true, will swap to a temporary material while fading.")]
		private bool doMaterialSwap = false;

		/// <summary>
		/// Shader property ID derived from colorPropertyName by InitColorPropertyID, used for both
		/// reading the base color and writing alpha.
		/// </summary>
		private int colorProperty;
		private Material[] originalMaterials;
		private Renderer objectRenderer;
		/// <summary>
		/// currentFade is the alpha last applied and desiredFade the target (1 in, 0 out).
		/// elapsedFadeTime is the position on fadeCurve, counting up when fading in and down when
		/// fading out, and maxFadeTime is the last key's time.
		/// </summary>
		private float currentFade;
		private float desiredFade;
		private float elapsedFadeTime;
		private float maxFadeTime;
		private MaterialPropertyBlock propertyBlock;
		/// <summary>
		/// Base color read from a material at init; only its alpha is changed before each write.
		/// </summary>
		private Color currColor;
		/// <summary>
		/// Non-null while a fade runs; FadeSucceeded and FadeFailed resolve it and set it back to
		/// null.
		/// </summary>
		private Deferred fadeDeferred;

		public void Start()
		{
			Init();
		}

		private void Init()
		{
			if(null == objectToFade)
			{
				return;
			}

			if (null != objectRenderer)
			{
				return;
			}

			objectRenderer = objectToFade.GetComponent<Renderer>();
			propertyBlock = new MaterialPropertyBlock();
			// Starts from the renderer's existing block, so other values already in it are kept
			// when the block is written back.
			objectRenderer.GetPropertyBlock(propertyBlock);
			maxFadeTime = GetMaxFadeTime();
			// The property ID must exist before InitMaterialColors reads the base color with it.
			InitColorPropertyID();
			InitMaterialColors();
		}

		public bool FadeInProgress()
		{
			return null != fadeDeferred && fadeDeferred.Promise.IsPending;
		}

		/// <summary>
		/// Fade the materials of the object to be faded.
		/// </summary>
		/// <param name="fadeIn">Whether to fade in (as opposed to out).</param>
		/// <returns>A promise that the fade is complete.</returns>
		public IPromise Fade(bool fadeIn)
		{
			if (null == objectRenderer)
			{
				Init();				
			}

			// A running fade has its promise succeeded, and the new fade keeps the current elapsed
			// time and only flips direction. Example: a fade in at 0.3 on a curve lasting 1
			// followed by Fade(false) counts down from 0.3 to below 0.
			bool inProgress = FadeInProgress();
			if (inProgress)
			{
				FadeSucceeded();
			}
			fadeDeferred = new Deferred();

			try
			{
				desiredFade = fadeIn ? 1 : 0;
				if (!inProgress)
				{
					SwapToFadeMaterials();
					// A fresh fade in starts at the curve's beginning, and a fresh fade out starts
					// at its end and runs back toward 0.
					elapsedFadeTime = fadeIn ? 0 : maxFadeTime;
					UpdateCurrentFade();
				}
			}
			catch (Exception ex)
			{
				FadeFailed(ex);
				return Promise.FromException(ex);
			}

			// UpdateCurrentFade may already have ended the fade and cleared fadeDeferred, in which
			// case a settled success is returned.
			return null != fadeDeferred ? fadeDeferred.Promise : Promise.Success;
		}

		public void EndFade()
		{
			if (null == fadeDeferred)
			{
				return;
			}

			// Snapping to the target ensures a fade that is cut short or overshoots a frame still
			// ends at exactly 0 or 1.
			currentFade = desiredFade;
			UpdateMaterialColors(currentFade);
			SwapToOriginalMaterials();
			// FadeFailed calls this after failing the deferred, so it is succeeded only while
			// still pending.
			if (fadeDeferred.Promise.IsPending)
			{
				FadeSucceeded();
			}
		}

		private void FadeSucceeded()
		{
			if (null == fadeDeferred)
			{
				return;
			}

			fadeDeferred.Succeed();
			fadeDeferred = null;
		}

		private void FadeFailed(Exception ex)
		{
			if (null == fadeDeferred)
			{
				return;
			}

			fadeDeferred.Fail(ex);
			try
			{
				EndFade();
			}
			finally
			{
				fadeDeferred = null;
			}
		}

		private void Update()
		{
			try
			{
				if (!FadeInProgress())
				{
					return;
				}

				// Running time backward while fading out lets one curve serve both directions.
				elapsedFadeTime += Time.deltaTime * (desiredFade > 0 ? 1 : -1);
				UpdateCurrentFade();
			}
			catch (Exception ex)
			{
				FadeFailed(ex);
				throw ex;
			}
		}

		private void UpdateCurrentFade()
		{
			// Leaving the curve's range in either direction ends the fade. For example, with
			// maxFadeTime 1, a fade out ends on the first frame that elapsed time drops below 0.
			if(elapsedFadeTime < 0 || elapsedFadeTime > maxFadeTime)
			{
				EndFade();
				return;
			}
			// The clamp keeps curve overshoot from writing an alpha outside 0 to 1.
			currentFade = Mathf.Clamp(fadeCurve.Evaluate(elapsedFadeTime), 0, 1);
			UpdateMaterialColors(currentFade);
		}

		private void UpdateMaterialColors(float currentFade)
		{
			currColor.a = currentFade;
			propertyBlock.SetColor(colorProperty, currColor);
			objectRenderer.SetPropertyBlock(propertyBlock);
		}

		private float GetMaxFadeTime()
		{
			if (null == fadeCurve)
			{
				return 0;
			}

			return fadeCurve[fadeCurve.length - 1].time;
		}

		private void SwapToFadeMaterials()
		{
			if (doMaterialSwap)
			{
				objectRenderer.sharedMaterials = fadeMaterials;
			}
		}

		private void SwapToOriginalMaterials()
		{
			if (doMaterialSwap)
			{
				objectRenderer.sharedMaterials = originalMaterials;
			}
		}

		private void InitMaterialColors()
		{
			if (null == objectRenderer)
			{
				return;
			}

			// The materials captured here are the ones SwapToOriginalMaterials restores, so the
			// renderer should be showing its own materials when this runs.
			if (doMaterialSwap)
			{
				originalMaterials = objectRenderer.sharedMaterials;
			}

			if (doMaterialSwap && fadeMaterials.Length > 0)
			{
				InitMaterialColors(fadeMaterials[0]);
			}
			else
			{
				InitMaterialColors(objectRenderer.sharedMaterial);
			}
		}

		private void InitMaterialColors(Material material)
		{
			if (null == material)
			{
				return;
			}

			currColor = material.GetColor(colorProperty);
		}

		private void InitColorPropertyID()
		{
			colorProperty = Shader.PropertyToID(colorPropertyName);
		}
	}
}
