/*
 * Holds the name, message and time texts of one notice row.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoticeItem : MonoBehaviour
{
    public Text noticeName;
    public Text noticeMessage;
    public Text noticeTime;
}
