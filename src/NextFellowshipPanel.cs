/*
 * Panel that offers two ways to return and shows the reward for the plain one. OnEnable rebuilds
 * the reward text each time the panel is enabled. The OK button returns with argument 1. The
 * double button, wired in Start, first asks for confirmation and then returns with argument 2.
 */
using System;
using Datas;
using UnityEngine.UI;

public class NextFellowshipPanel : SingleInstanceUI<NextFellowshipPanel>
{
	public override void Show(UnityEngine.Transform parent)
	{
		base.Show(parent);
        SceneSingleton<ResourceManager>.Instance.PlayUISound("OpenPanel", 1f);
	}

	public override void Hide()
	{
		base.Hide();
	}

	private void Start()
	{
		// The button click builds the HeroScroll reward string from the player's current stage and
		// shows it in a confirmation before ReturnGame(2) runs.
		this.doubleButton.Init(UpgradeBase.GetBase("DoubleReturn"), delegate
		{
            string reward = Player.main.GetJewelColorString(Jewel.Type.HeroScroll, SceneSingleton<WorldManager>.Instance.GetReturnRewardCount((int)Player.main.stage, 2), true);
            this.doubleButton.ConfirmQuestionWithAfterAction(Localization.Format("귀환하시겠습니까?\n[귀환보상] {0}", reward), delegate
            {
                SceneSingleton<WorldManager>.Instance.ReturnGame(2);
            }, null, false);
        });
	}

	private void OnEnable()
	{
		double oriReturnRewardCount = SceneSingleton<WorldManager>.Instance.GetOriReturnRewardCount(0);
		double returnRewardCount = SceneSingleton<WorldManager>.Instance.GetReturnRewardCount(0, 1);
		// Bonus is the extra over the base count: base 100 and total 120 give 20, shown on its own
		// line; 0 or less adds no line.
		double bonusRewardCount = returnRewardCount - oriReturnRewardCount;
		this.rewardText.text = Localization.Format("[귀환 보상]\n{0}강화스크롤", oriReturnRewardCount);
		if (bonusRewardCount > 0.0)
		{
			this.rewardText.text += "\n";
			this.rewardText.text += Localization.Format("영웅의 인장 보너스 {0}강화스크롤", bonusRewardCount);
		}
        this.rewardText.color = SceneSingleton<ResourceManager>.Instance.GetJewelColor(Jewel.Type.HeroScroll);
	}

	public void TouchedOkButton()
	{
        SceneSingleton<WorldManager>.Instance.ReturnGame(1);
	}

	public UnityEngine.UI.Text rewardText;

	public BuyButton doubleButton;
}
