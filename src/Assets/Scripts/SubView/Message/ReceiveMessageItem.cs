/*
 * Holds the four buttons, the image and the five texts of one received-message row; it has no
 * behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReceiveMessageItem : MonoBehaviour
{
    public Button replyBtn;
    public Button removeBtn;
    public Button reportBtn;
    public Button revengeBtn;
    public Image allienceImage;
    public Text allienceName;
    public Text userNickName;
    public Text receiveTime;
    public Text message;
}
