/*
 * Holds the remove button and the three texts of one sent-message row.
 */
using UnityEngine;
using UnityEngine.UI;

public class SendMessageItem : MonoBehaviour
{
    public Button removeBtn;
    public Text userNickname;
    public Text sendTime;
    public Text message;
}
