/*
 * Composes a message to a player: the caller sets the recipient, or leaves it empty to be typed,
 * and optionally the mailbox screen, then calls OpenVC. OnTouchSend checks both fields and calls
 * message/send_message.php; on send_message_ok the message is added to the mailbox's sent list and
 * the window destroys itself, while no_user shows a message and keeps it open.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class SendMessageVC : NetworkObject
{
    public InputField input_nickname;
    public InputField input_message;
    GameObject parent_vc;
    string to_nickname;
    private SendMessageVC.REQUEST request_idx;

    public void SetParentVC(GameObject parent)
    {
        parent_vc = parent;
    }

    public void SetMessageInfo(string nickname)
    {
        to_nickname = nickname;
    }

    public void OpenVC()
    {
        gameObject.SetActive(true);
        input_nickname.text = to_nickname;
        // The name field can be edited only when no recipient was given.
        input_nickname.interactable = string.IsNullOrEmpty(to_nickname);
    }

    public void OnTouchSend()
    {
        // The name is read back from the field, so a typed recipient replaces the given one.
        to_nickname = input_nickname.text;
        // An empty name or message does nothing and shows no message.
        if (to_nickname.Length == 0 || input_message.text.Length == 0)
        {
            return;
        }
        // The backquote separates request fields, so text containing it is refused with a message
        // box.
        if (to_nickname.Contains("`") || input_message.text.Contains("`"))
        {
            this.showMessageBox(2, 99);
            return;
        }
        g.gl.PlaySound_menu_select_ok();
        string data = string.Format("{0}` {1}` {2}` {3}` {4}` {5}", to_nickname, input_message.text, 0, 0, g.gl.UserID, g.gl.Passwd);
        this.request_idx = SendMessageVC.REQUEST.SEND_MESSAGE;
        this.RequestToServer("message/send_message.php", data);
    }

    public void OnTouchClose()
    {
        g.gl.PlaySound_menu_close_cancel();
        this.CloseVC();
    }

    void CloseVC()
    {
        // The window is destroyed rather than hidden, so its recipient and text do not survive
        // closing.
        Destroy(gameObject);
    }

    protected override void ResponseFromServer(string content)
    {
        if (this.request_idx == SendMessageVC.REQUEST.SEND_MESSAGE)
        {
            string[] datas = Regex.Split(content, "` ");
            if (datas[datas.Length - 1].Equals("send_message_ok"))
            {
                // the sent list is the mailbox's file: kept through the open MessageVC, or (from the ranking) its prefab's
                MessageVC vc = (parent_vc != null ? parent_vc : Resources.Load<GameObject>("Prefabs/SubView/Message/MessageVC")).GetComponent<MessageVC>();
                vc.readSendMessage();
                vc.writeSendMessage(new string[] { to_nickname, input_message.text });
                vc.UpdateView();
                this.showMessageBox(MessageBoxType.OK, 55);
                this.CloseVC();
            }
            else if (datas[datas.Length - 1].Equals("no_user"))
            {
                this.showMessageBox(2, 56);
            }
            else
            {
                this.ShowNetworkErrorMsg(content);
            }
        }
    }

    private enum REQUEST
    {
        SEND_MESSAGE
    }
}
