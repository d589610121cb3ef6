/*
 * Validates a hero name as the user types and hands an accepted name to a callback. Show
 * instantiates the panel, focuses the input field and stores the callback. Start then wires value
 * changes to ValueChangeCheck, which shows the validation message live. TouchedStart reruns the
 * same check, invokes the callback only on success and destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroNameInputPanel : MonoBehaviour
{
    public InputField userNameInputField;
    public Text userNameText;
    public Text descriptionText;
    
    System.Action<string> OkAction;

    public static void Show(System.Action<string> OkAction)
    {
        var prefab = Resources.Load<GameObject>("Prefabs/UI/HeroNameInputPanel");
        var go = Instantiate(prefab);
        var script = go.GetComponent<HeroNameInputPanel>();

        script.userNameInputField.ActivateInputField();
        script.userNameInputField.Select();
        script.OkAction = OkAction;
        script.descriptionText.text = Localization.Format("주의! 최초 1회만 수정 가능하며,\n타인에게 불쾌감을 줄 수 있는 이름은 \n제재를 받을 수 있습니다.");
    }

    public void Start()
    {
        userNameInputField.onValueChanged.AddListener((string a) => { ValueChangeCheck(); });
    }

    /// <summary>
    /// Checks run in order and the first failure wins. The LenghtToWide length must be 3 to 12, the
    /// text must pass IsLangOrDigit, and text that parses as a long, such as "12345", is refused.
    /// </summary>
    public bool CheckInputText(out string helpText)
    {
        var len = userNameInputField.text.LenghtToWide();

        if ( len < 3)
        {
            helpText = Localization.Format("이름이 너무 짧습니다");
            return false;
        }

        if (len > 12)
        {
            helpText = Localization.Format("이름이 너무 깁니다");
            return false;
        }

        if (!userNameInputField.text.IsLangOrDigit())
        {
            helpText = Localization.Format("특수문자나 공백은 사용할 수 없습니다");
            return false;
        }

        long output;
        if (long.TryParse(userNameInputField.text, out output))
        {
            helpText = Localization.Format("이름이 숫자로만 이루어져 있습니다. 1자 이상은 문자를 입력해주세요");
            return false;
        }

        helpText = Localization.Format("가능한 이름입니다");
        return true;
    }

    public void ValueChangeCheck()
    {
        string helpText;
        CheckInputText(out helpText);
        descriptionText.text = helpText;
    }

    public void TouchedStart()
    {
        string helpText;
        if (!CheckInputText(out helpText))
        {
            MFMsgBox.Show(helpText, string.Empty, (bool isOk) => { return; });
            return;
        }

        // The callback runs before the panel is destroyed.
        OkAction.Invoke(userNameInputField.text);

        Hide();
    }

    public void TouchedCancelButton()
    {
        Hide();
    }

    public void Hide()
    {
        Destroy(gameObject);
    }
}
