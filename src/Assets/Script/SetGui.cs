/*
 * Switches whether a uGUI Button takes clicks; the enable and disable helpers each pass a fixed
 * flag to SetButton.
 */
using UnityEngine.UI;

public static class SetGui
{
	public static void SetButton(Button button, bool enable)
	{
		button.interactable = enable;
	}

	public static void SetButtonEnable(Button button)
	{
		SetButton(button, true);
	}

	public static void SetButtonDisable(Button button)
	{
		SetButton(button, false);
	}
}
