/*
 * Renders one world boss entry in a list: Create instantiates the prefab, binds a WorldBossInfo
 * and draws it once through UpdateUI, which sets the title, frame colour, finder text, button and
 * description. While enabled, the item redraws on Player.UpdatedWorldBossEvent and refreshes its
 * countdown text every half second. Polling stops once the boss needs a reward. Entry requires
 * clearing LimitStage or being the boss's finder.
 */
using UnityEngine;
using UnityEngine.UI;
using Datas;
using System.Collections;

public class WorldBossListItem : MonoBehaviour
{
	public Text title;
	public Text description;
	public Text finderText;
	public Image frameImage;
	public WorldBossInfo worldBossInfo;
	public Button openButton;
	public Text openButtonText;
	public Image lockIcon;

	/// <summary>
	/// 몇 스테이지를 깨야 월드보스 입장 가능하도록 할것인지
	/// </summary>
	readonly int LimitStage = 500;

	public static WorldBossListItem Create(WorldBossInfo worldBossInfo, Transform parent)
	{
		var prefab = Resources.Load<GameObject> ("Prefabs/UI/WorldBossListItem");
		var obj = GameObject.Instantiate (prefab);

		var item = obj.GetComponent<WorldBossListItem> ();
		// OnEnable reads worldBossInfo, so it must be assigned before the object is activated
		// below.
		item.worldBossInfo = worldBossInfo;

		// Passing false keeps the prefab's local layout under the list parent instead of
		// preserving its world position.
		obj.transform.SetParent (parent, false);
		obj.SetActive (true);
		item.UpdateUI ();

		return item;
	}

	void OnEnable()
	{
		// OnDisable removes this handler, so disabled or destroyed items stop redrawing on the
		// static event.
		Player.UpdatedWorldBossEvent += UpdatedWorldBossEvent;

		// Unity stops coroutines when the object is disabled, so each enable restarts the
		// countdown unless the boss is already waiting for a reward.
		if ( ! worldBossInfo.IsNeedReward ())
		{
			StartCoroutine (StartUpdateDescription ());
		}
	}

	void OnDisable()
	{
		Player.UpdatedWorldBossEvent -= UpdatedWorldBossEvent;
	}

	void UpdatedWorldBossEvent()
	{
		UpdateUI ();
	}

	public bool CanEnter()
	{
		// Example: with topClearStage 499 and no finder, this returns false; the finder may enter
		// at any stage.
		return Player.main.topClearStage >= LimitStage || worldBossInfo.IsFinder ();
	}

	public void UpdateButton()
	{
		// The lock icon only reflects CanEnter; the colour states below depend on IsEnd and
		// IsNeedReward.
		lockIcon.gameObject.SetActive (! CanEnter ());

		if ( worldBossInfo.IsEnd ())
		{
			openButton.image.color = Color.white;
			openButtonText.color = Color.white;

			if ( worldBossInfo.IsNeedReward ())
			{
				openButtonText.color = Jewel.GetColor (Jewel.Type.HeroBook);
				openButtonText.text = Localization.Format ("보상받기");
			}
			else
			{
				openButtonText.color = Color.gray;
				openButtonText.text = Localization.Format ("닫힘");
			}
		}
		else
		{
			openButton.image.color = new Color32 (211, 96, 96, 255);
			openButtonText.color = new Color32 (210, 187, 163, 255);
			openButtonText.text = Localization.Format ("입장");
		}
	}

	void UpdateDescription()
	{
		if ( ! worldBossInfo.IsNeedReward ())
		{
			description.text = worldBossInfo.GetRemainTimeText () + "\n" + worldBossInfo.GetProgressText ();
		}
		else
		{
			// Once a reward is pending, the countdown and progress text are replaced by a fixed
			// grey notice.
			description.text = Localization.Format ("종료된 차원문은 24시간 후에 사라집니다").ConvertColorText (Color.gray);
		}
	}

	IEnumerator StartUpdateDescription()
	{
		while (true)
		{
			yield return new WaitForSeconds (0.5f);

			// When the reward becomes pending, a full redraw switches the button and text, and the
			// loop ends.
			if ( worldBossInfo.IsNeedReward ())
			{
				UpdateUI ();
				break;
			}

			UpdateDescription ();
		}
	}

	public void UpdateUI()
	{
		var stage = worldBossInfo.MakeStage ();

		frameImage.color = worldBossInfo.GetEquipDice ().GetColor ();
		title.text = stage.GetFullTitle ();
		finderText.text = worldBossInfo.GetFinderText ();

		UpdateButton ();
		UpdateDescription ();
	}

	public void TouchedOpenButton()
	{
		if ( ! CanEnter ())
		{
			// The required stage comes from LimitStage, so the message always matches the check in
			// CanEnter.
			MFMsgBox.Show (Localization.Format ("{0}스테이지 완료 후 입장할 수 있습니다", LimitStage));
			return;
		}

		SceneSingleton<WorldBossDetailPanel>.Instance.Show (worldBossInfo);
	}
}
