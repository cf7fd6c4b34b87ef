/*
 * Applies fade values to UI, setting the CanvasGroup alpha when one exists and otherwise the
 * CanvasRenderer alpha. Beginning a fade changes nothing, and ending one applies the final value.
 */
using UnityEngine;

namespace GameClient.Map
{
	public class CanvasFader : BaseFader
	{
		private CanvasRenderer canvasRenderer;
		private CanvasGroup canvasGroup;

		protected override void Init()
		{
			base.Init();

			canvasRenderer = GetComponent<CanvasRenderer>();
			canvasGroup = GetComponent<CanvasGroup>();
		}

		protected override void BeginFade(object sender, FadeEventArgs eventArgs)
		{}

		protected override void EndFade(object sender, FadeEventArgs eventArgs)
		{
			UpdateFade(sender, eventArgs);
		}

		protected override void UpdateFade(object sender, FadeEventArgs eventArgs)
		{
			// A CanvasGroup takes precedence, so its alpha also governs child elements.
			if (null != canvasGroup)
			{
				canvasGroup.alpha = eventArgs.CurrentFade;
			}
			else
			{
        canvasRenderer.SetAlpha(eventArgs.CurrentFade);
      }
		}
	}
}
