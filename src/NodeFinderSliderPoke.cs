using GameClient;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class NodeFinderSliderPoke : MonoBehaviour {
	void OnEnable() {
		// Fire the onChange event a second time to force a refresh.
		int originalValue = NodeFinderService.Current.TargetNodeLevel;
		// Setting -1 first makes restoring the original value a change from the previous one.
		NodeFinderService.Current.TargetNodeLevel = -1;
		NodeFinderService.Current.TargetNodeLevel = originalValue;
	}
}
