using UnityEngine;

public class SendMessageVC : NetworkObject
{
    GameObject parent_vc;
    string to_nickname;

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
    }
}
