/*
 * Scene singleton holding two parent transforms; TopPanel opens its popups under popupContainer.
 */
using UnityEngine;

public class UIOver : SceneSingleton<UIOver> {
    public Transform defaultTop;
    public Transform popupContainer;
}
