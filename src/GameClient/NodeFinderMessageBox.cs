/*
 * Shows a text message on this panel and hides it once the given duration has counted down in
 * Update; a remainingTime of zero or below means no countdown is running.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Turbine.Unity;
namespace GameClient {
	public class NodeFinderMessageBox : PanelView {
		# region Fields

		[SerializeField]
		private Text messageLabel;

		private float remainingTime = -1;

		# endregion

		# region Methods

		public void ShowMessage(String text, float duration = 2f) {
			if (!IsShowing) {
				Show();
			}
			messageLabel.text = text;
			remainingTime = duration;
		}

		# endregion

		void Update() {
			if(remainingTime > 0) {
				remainingTime -= Time.deltaTime;
				if(remainingTime <= 0) {
					Hide();
				}
			}
		}

	}
}
