/*
 * Keeps a UI RectTransform over a world point. Each frame it projects Target plus Offset through
 * the main camera to a screen point and converts that point into the parent's local space.
 */
using GameClient;
using UnityEngine;

namespace GameClient
{
	public class UIFollowTarget : MonoBehaviour
	{
		private RectTransform rectTransform;
		
		[SerializeField]
		private Vector3 _target = defaultTarget;
		
		[SerializeField]
		private Vector3 _offset = Vector3.zero;

		public Vector3 Target
		{
			get { return _target; }
			set
			{
				_target = value;
				// Setting Target re-enables the component, so Update resumes tracking.
				enabled = true;
			}
		}

		public Vector3 Offset
		{
			get { return _offset; }
			set { _offset = value; }
		}

		void Start()
		{
			rectTransform = GetComponent<RectTransform>();
			// As the first sibling, this element draws behind its siblings.
			rectTransform.SetAsFirstSibling();
		}

		void OnEnable()
		{
			// OnEnable runs before Start, so on the first enable the RectTransform has to be
			// fetched here.
			if (rectTransform == null)
				rectTransform = GetComponent<RectTransform>();
			// A zero target skips the immediate placement; Update still places the element on the
			// next frame.
			if (_target != Vector3.zero)
			{
				Vector2 screenPos = RectTransformUtility.WorldToScreenPoint( Camera.main, _target + Offset );
				Vector3 localPos = rectTransform.parent.transform.InverseTransformPoint(screenPos);
				rectTransform.anchoredPosition = localPos;
			}
		}

		void Update()
		{
			Vector2 screenPos = RectTransformUtility.WorldToScreenPoint( Camera.main, _target + Offset );
			Vector3 localPos = rectTransform.parent.transform.InverseTransformPoint(screenPos);
			rectTransform.anchoredPosition = localPos;
		}

		private static Vector3 defaultTarget = new Vector3(100F, 0, 100F);
	}
}	
