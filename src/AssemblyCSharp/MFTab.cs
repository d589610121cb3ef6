/*
 * Activates a tab's panel and its button together, and does nothing unless both references are
 * set.
 */
using UnityEngine;
using UnityEngine.UI;


namespace AssemblyCSharp {
	public class MFTab  {	
		public RectTransform tabTransform;
		public UITab tabButton;

		public void Toggle() {
			if(tabTransform == null || tabButton == null) {
				return;
			}
			tabTransform.gameObject.SetActive(true);
			tabButton.Activate();
		}
	}
}
