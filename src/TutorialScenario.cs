/*
 * Holds one tutorial's lines and hands them to TutorialManager once its start conditions hold.
 * Completion is remembered in PlayerPrefs under tutorialTag so the tutorial does not run again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialScenario : MonoBehaviour {
    public string conditionIfCompletedTag = string.Empty;
    public string tutorialTag = string.Empty;
    public bool firstGameOnly = true;

    public GameObject conditionIfDisabledObject;
    public GameObject conditionIfEnabledObject;

    public List<TutorialManager.Line> lines;

    void Awake() {
        // An empty tag, or a tag already stored as 1, disables the scenario before Start, so it
        // never runs.
        if(tutorialTag.Length == 0) {
            this.gameObject.SetActive(false);
        }
        else if(PlayerPrefs.GetInt(tutorialTag, 0) == 1) {
            this.gameObject.SetActive(false);
        }
    }

    void Start() {
        StartCoroutine(CheckCondition());
    }

    IEnumerator CheckCondition() {
        // Unset conditions count as met. With none set, the lines are handed over at once;
        // otherwise they are checked every 0.3 seconds until all hold.
        if(conditionIfCompletedTag.Length > 0 || conditionIfDisabledObject != null || conditionIfEnabledObject != null) {
            while(true) {
                yield return new WaitForSeconds(0.3f);

                if((conditionIfCompletedTag.Length == 0 || PlayerPrefs.GetInt(conditionIfCompletedTag, 0) == 1)
                    && (conditionIfDisabledObject == null || conditionIfDisabledObject.activeSelf == false)
                    && (conditionIfEnabledObject == null || conditionIfEnabledObject.activeSelf == true)) {
                    break;
                }
            }
        }

        TutorialManager.Instance.SetLines(lines, firstGameOnly, () => {
            // This also runs when the manager skips a first-game-only scenario, so the tag is
            // still marked done.
            PlayerPrefs.SetInt(tutorialTag, 1);
            gameObject.SetActive(false);
        });
    }
}
