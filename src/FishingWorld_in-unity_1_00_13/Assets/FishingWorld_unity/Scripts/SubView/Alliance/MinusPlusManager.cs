using UnityEngine;

public class MinusPlusManager : MonoBehaviour
{
	public int MaximumValue;

	public void setChangeValue(int value)
	{
	}
}
