/*
 * Keeps a count between 0 and MaximumValue: setChangeValue clamps it, shows it, and disables
 * whichever button would leave that range, so minus is off at 0 and plus at the maximum.
 */
using UnityEngine;
using UnityEngine.UI;

public class MinusPlusManager : MonoBehaviour
{
	public int MaximumValue;
	public Text text_value;
	public Button button_minus;
	public Button button_plus;

	private int value;

	public void setChangeValue(int value)
	{
		this.value = Mathf.Clamp(value, 0, MaximumValue);
		text_value.text = this.value.ToString();
		SetGui.SetButton(button_minus, this.value > 0);
		SetGui.SetButton(button_plus, this.value < MaximumValue);
	}

	public void OnTouchMinus()
	{
		setChangeValue(value - 1);
	}

	public void OnTouchPlus()
	{
		setChangeValue(value + 1);
	}
}
