/*
 * Runs a step-by-step tutorial overlay in which each line either types a speaker's script into a
 * message box or points an arrow at a target framed by four blocks. SetLines activates the object
 * with currentLine at -1, so the next Update calls CompletedAction. That call advances the index
 * and starts the line's coroutine. Clicks on the message box, a mouse press while a UI object is
 * selected under an arrow, or the target going inactive move it on. Passing the last line hides
 * both panels and invokes the completion callback.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TutorialManager : SceneSingleton<TutorialManager>, IPressedBackKey {
    [System.Serializable]
    public class Line {
        public enum Type {
            Script,
            Arrow,
        }

        public enum Speaker {
            Boy,
            Girl,
        }

        public enum ArrayDirection {
            Top,
            Bottom,
            Left,
            Right,
        };

        public Type type;
        public float startDelay;
        public Speaker speaker;
        public Sprite speakerSprite;

        [TextArea(3, 10)]
        public string script;
        public float scriptDelaySeconds;

        public Transform targetTransfrom;
        public ArrayDirection arrowDirection;
    };

    public Image arrowDirection;
    public GameObject messageBoxPanel;
    public GameObject boy;
    public GameObject girl;
    public RectTransform arrorBlockLeft;
    public RectTransform arrorBlockRight;
    public RectTransform arrorBlockBottom;
    public RectTransform arrorBlockTop;

    public GameObject arrowPanel;
    public GameObject arrowParent;

    List<Line> lines;
    /// <summary>
    /// -1 means lines were just set and not yet started; a value at or past lines.Count means the
    /// scenario is finished.
    /// </summary>
    int currentLine;
    RectTransform targetRectTransform;
    /// <summary>
    /// Shared by StartSpeak and OnClickMessageBox: false while text is still typing, true once it
    /// is fully shown.
    /// </summary>
    bool scriptCompleted;

    public bool isTutorialMode {
        get;
        private set;
    }
    /// <summary>
    /// Not changed here; when false, scenarios marked first-game-only are completed without being
    /// shown.
    /// </summary>
    public bool isFirstPlay = true;

    /// <summary>
    /// Defaults to a no-op so CompleteScenario can call it safely before SetLines supplies one.
    /// </summary>
    System.Action scenarioCompletedAction = () => { };

    void Awake() {
        PrepareInstance();
        // Stays hidden until SetLines activates it, so Update does not run before lines exist.
        this.gameObject.SetActive(false);
    }

    public void SetLines(List<Line> lines, bool firstGameOnly, System.Action completedAction) {
        this.scenarioCompletedAction = completedAction;

        // Skipped scenarios still invoke completedAction, so callers can record them as done.
        if(firstGameOnly && !isFirstPlay) {
            CompleteScenario();
        }
        else {
            this.gameObject.SetActive(true);
            this.lines = lines;
            this.currentLine = -1;
        }
    }

    IEnumerator StartSpeak(Text targetText, string script, float charSeconds) {
        // Zero falls back to 0.05 seconds per character.
        if(charSeconds == 0) { charSeconds = 0.05f; }

        targetText.text = string.Empty;
        scriptCompleted = false;

        var wait = new WaitForSeconds(charSeconds);
        // Reveals a growing prefix, one wait at a time, and checks the flag after each wait, so a
        // click stops typing at the next tick. For "Hi" at 0.05s the text is "", then "H", then
        // the full "Hi" is set after the loop, about 0.1s in.
        for(var i = 0; i < script.Length; i++) {
            targetText.text = script.Substring(0, i);
            yield return wait;

            if(scriptCompleted) { break; }
        }

        targetText.text = script;
        scriptCompleted = true;
    }

    void ResizeTargetRect(RectTransform targetRectTransform) {
        if(targetRectTransform != null) {
            arrowPanel.transform.position = targetRectTransform.position;
            // Blocks go at the target rect's edges in local coordinates: a 200x100 rect with a
            // centred pivot puts left and right at -100 and 100, and bottom and top at -50 and 50.
            arrorBlockLeft.anchoredPosition = new Vector2(targetRectTransform.rect.xMin, 0);
            arrorBlockRight.anchoredPosition = new Vector2(targetRectTransform.rect.xMax, 0);
            arrorBlockBottom.anchoredPosition = new Vector2(0, targetRectTransform.rect.yMin);
            arrorBlockTop.anchoredPosition = new Vector2(0, targetRectTransform.rect.yMax);
            // The arrow sits at the rect centre, which is offset from the target position when the
            // pivot is not centred.
            arrowParent.transform.GetComponent<RectTransform>().anchoredPosition = targetRectTransform.rect.center;
        }
    }

    IEnumerator StartLine(Line line) {
        // During a start delay both panels are hidden so nothing from the previous line lingers.
        if(line.startDelay > 0) {
            messageBoxPanel.SetActive(false);
            arrowPanel.SetActive(false);

            yield return new WaitForSeconds(line.startDelay);
        }

        yield return null;

        if(line.type == Line.Type.Script) {
            string scriptText = line.script;

            messageBoxPanel.SetActive(true);
            arrowPanel.SetActive(false);
            // Only the speaker's object stays visible; any speaker other than Boy takes the girl
            // path.
            boy.SetActive(line.speaker == Line.Speaker.Boy);
            girl.SetActive(line.speaker == Line.Speaker.Girl);

            Text targetText;
            if(line.speaker == Line.Speaker.Boy) {
                boy.transform.Find("Boy").GetComponent<Image>().sprite = line.speakerSprite;
                targetText = boy.GetComponentInChildren<Text>();
            }
            else {
                girl.transform.Find("Girl").GetComponent<Image>().sprite = line.speakerSprite;
                targetText = girl.GetComponentInChildren<Text>();
            }

            // Typing runs as its own coroutine, so StartLine ends while text is still appearing.
            StartCoroutine(StartSpeak(targetText, scriptText, line.scriptDelaySeconds));
        }

        if(line.type == Line.Type.Arrow) {
            messageBoxPanel.SetActive(false);
            arrowPanel.SetActive(true);

            targetRectTransform = line.targetTransfrom.GetComponent<RectTransform>();

            if(targetRectTransform != null) {
                ResizeTargetRect(targetRectTransform);
            }
            else {
                // A target without a RectTransform gets a fixed 100x100 frame, with blocks at ±50
                // around its position.
                arrowPanel.transform.position = line.targetTransfrom.position;
                var targetSize = new Vector2(100, 100);

                arrorBlockLeft.anchoredPosition = new Vector2(-targetSize.x / 2, 0);
                arrorBlockRight.anchoredPosition = new Vector2(targetSize.x / 2, 0);
                arrorBlockBottom.anchoredPosition = new Vector2(0, -targetSize.y / 2);
                arrorBlockTop.anchoredPosition = new Vector2(0, targetSize.y / 2);
            }

            // Rotation is about Z: Right is 0°, Top 90°, Left 180°, Bottom 270°.
            if(line.arrowDirection == Line.ArrayDirection.Right) {
                arrowParent.transform.eulerAngles = new Vector3(0, 0, 0);
            }
            else if(line.arrowDirection == Line.ArrayDirection.Top) {
                arrowParent.transform.eulerAngles = new Vector3(0, 0, 90);
            }
            else if(line.arrowDirection == Line.ArrayDirection.Left) {
                arrowParent.transform.eulerAngles = new Vector3(0, 0, 180);
            }
            else if(line.arrowDirection == Line.ArrayDirection.Bottom) {
                arrowParent.transform.eulerAngles = new Vector3(0, 0, 270);
            }
        }
    }

    public void OnClickMessageBox() {
        // The first click finishes the typing and the second advances to the next line.
        if(scriptCompleted) {
            CompletedAction();
        }
        else {
            scriptCompleted = true;
        }
    }

    void Update() {
        if(currentLine == -1) {
            CompletedAction();
        }
        else {
            // Arrow steps advance on a mouse press while any UI object is selected in the
            // EventSystem.
            if(Input.GetMouseButtonDown(0)) {
                if(arrowPanel.activeSelf) {
                    GameObject selectedObject = EventSystem.current.currentSelectedGameObject;

                    if(selectedObject != null) {
                        CompletedAction();
                    }
                }
            }

            if(lines != null && currentLine < lines.Count) {
                if(arrowPanel.activeSelf && targetRectTransform != null) {
                    // If the pointed target is deactivated, the index jumps to lines.Count so
                    // CompletedAction ends the whole scenario. Otherwise the frame follows the
                    // target each frame.
                    if(targetRectTransform.gameObject.activeSelf == false) {
                        currentLine = lines.Count;
                        CompletedAction();
                    }
                    else {
                        ResizeTargetRect(targetRectTransform);
                    }
                }
            }
        }
    }

    void CompletedAction() {
        currentLine++;

        if(currentLine < lines.Count) {
            // isTutorialMode stays true while a line is running and turns false only once the list
            // is exhausted.
            isTutorialMode = true;
            StartCoroutine(StartLine(lines[currentLine]));
        }
        else {
            isTutorialMode = false;

            messageBoxPanel.SetActive(false);
            arrowPanel.SetActive(false);
            CompleteScenario();
        }
    }

    void CompleteScenario() {
        this.gameObject.SetActive(false);
        scenarioCompletedAction();
    }

    /// <summary>
    /// Always reports false to the back-key interface.
    /// </summary>
    public bool OnPressedBackKey() {
        return false;
    }
}
