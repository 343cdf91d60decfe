/*
 * Holds references to one UI entry's image and count text, with no behavior.
 */
using UnityEngine;
using UnityEngine.UI;

public class LostBomberContentPointer : MonoBehaviour
{
	public Image img;
	public Text	count;

	////////////////////////////////////////////////////////////////////////////
}
