/*
 * Shows a three-tab message screen: received messages fetched from the server, sent messages kept
 * in a local text file, and notices copied from g.gl.Announce. OpenVC sets up labels and empty
 * lists, then RequestMessageData loads the local file and notices and posts a GET_MESSAGE request.
 * ResponseFromServer parses the reply and, on the first success only, builds a pool of ten
 * reusable row objects per tab and picks a tab. Rows are bound by updateScrollList and
 * updateScrollListItem, which rename each pooled object with a prefix plus its data index.
 * drawScrollList and every button handler read that index back out of the name. The shared
 * request_idx tells ResponseFromServer which request a reply belongs to.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MessageVC : NetworkObject
{
    /// <summary>
    /// One received message as parsed from the GET_MESSAGE reply; from_user_idx and in_app_num are
    /// filled only when the viewer is the admin account.
    /// </summary>
    public class rcv_message_unit
    {
        public int message_id;

        public string from_user_nickname;

        public string message;

        /// <summary>
        /// Stored on a scale one hundredth of g.gl.CurrentTime, so it is multiplied by 100 before
        /// the interval is computed.
        /// </summary>
        public long receive_time;

        public int from_server;

        public int alliance;

        public int data;

        public int from_user_idx;

        public int in_app_num;

        public string from_alliance_name;

        public int from_alliance_idx;
    }

    /// <summary>
    /// One sent message as stored in the local file; send_time uses the same divided-by-100 scale
    /// as receive_time.
    /// </summary>
    public class snd_message_unit
    {
        public string to_user_nickname;

        public long send_time;

        public string message;
    }

    /// <summary>
    /// One notice copied from g.gl.Announce; notice_time is passed to the interval function
    /// unscaled.
    /// </summary>
    public class notice_unit
    {
        public string notice_name;

        public string notice_message;

        public long notice_time;
    }

    /// <summary>
    /// Each tab keeps this many pooled row objects however many messages exist, and data index n is
    /// always shown by pool slot n % 10.
    /// </summary>
    private const int total_snd_message_obj_num = 10;
    private const int total_rcv_message_obj_num = 10;
    private const int total_notice_obj_num = 10;
    private List<rcv_message_unit> rcv_message_list;
    private List<snd_message_unit> snd_message_list;
    private List<notice_unit> notice_list;
    /// <summary>
    /// Holds the kind of the most recent request, so a reply is always interpreted as belonging to
    /// the last request sent.
    /// </summary>
    private MessageVC.REQUEST request_idx;
    private List<GameObject> rcv_message_obj_list;
    private List<GameObject> snd_message_obj_list;
    private List<GameObject> notice_obj_list;
    private List<snd_message_unit> write_message_list;
    /// <summary>
    /// Data index shown by the top row of the pooled window; the window covers indices start to
    /// start + 9.
    /// </summary>
    private int rcv_message_start_main_idx;
    private int snd_message_start_main_idx;
    private int notice_start_main_idx;
    /// <summary>
    /// Height of the visible viewport, read from the scroll layer's parent, used to decide when the
    /// bottom of the window needs the next row.
    /// </summary>
    private float rcv_message_scroll_view_height;
    private float snd_message_scroll_view_height;
    private float notice_scroll_view_height;
    private const int SECOND = 1;
    private const int MINUTE = 60;
    private const int HOUR = 3600;
    private const int DAY = 86400;
    public CanvasGroup canvas_toast;
    public Text text_toast;
    public Transform panel_rcv_message;
    public Transform panel_snd_message;
    public Transform panel_notice;
    public RectTransform rcv_message_scrollLayer;
    public RectTransform snd_message_scrollLayer;
    public RectTransform notice_scrollLayer;
    public RectTransform rcv_message_update_rect;
    public RectTransform snd_message_update_rect;
    public Image rcv_message_update_image;
    public Image snd_message_update_image;
    public Text rcv_message_update_text;
    public Text snd_message_update_text;
    public GameObject pref_rcv_message_item;
    public GameObject pref_snd_message_item;
    public GameObject pref_notice_item;
    /// <summary>
    /// File name under Application.persistentDataPath that holds the sent-message history.
    /// </summary>
    private string snd_message_fileName = "airraid_send_message.txt";
    /// <summary>
    /// Prefixes joined with a data index to name pooled rows, for example "rcv_message_7"; handlers
    /// parse the index back by stripping the prefix.
    /// </summary>
    private string rcv_message_pref_name = "rcv_message_";
    private string snd_message_pref_name = "snd_message_";
    private string notice_pref_name = "notice_";
    /// <summary>
    /// Row prefab rect transforms whose height is the fixed row pitch for positioning and content
    /// sizing.
    /// </summary>
    private RectTransform rt_rcv_message;
    private RectTransform rt_snd_message;
    private RectTransform rt_notice;
    private int rcv_message_item_num;
    private int snd_message_item_num;
    private int notice_item_num;
    /// <summary>
    /// Starts at -1 so the first selectTab call, even for tab 0, passes its same-tab early return.
    /// </summary>
    private int now_tab = -1;
    public Button rcv_Tab;
    public Button snd_Tab;
    public Button notice_Tab;
    public Image messageNewMark;
    public Image noticeNewMark;
    public Text messageTitle;
    public Text messageNoRcvMessage;
    public Text messageNoSndMessage;
    public Text messageNoNotice;
    public Sprite[] tabImages;
    /// <summary>
    /// Data index of the row a remove or report acts on, held across the confirmation box until
    /// closeMessageYes runs.
    /// </summary>
    private int selected_message;
    private bool is_admin;
    private string to_nickname;
    private string message;
    private bool isInit;
    /// <summary>
    /// Set while the list is pulled past the refresh threshold; scrollViewEndDrag only refreshes
    /// when it is set.
    /// </summary>
    private bool isUpdate;
    /// <summary>
    /// Tells ResponseFromServer that the reply is a refresh, so it rebinds the existing pool
    /// instead of building a new one.
    /// </summary>
    private bool isUpdating;
    private long serverDateTime;
    /// <summary>
    /// Long-press tracking state used by Update: start and current touch positions, press start
    /// time and whether a press is being tracked.
    /// </summary>
    private Vector2 before_vec;
    private Vector2 after_vec;
    private bool pressed;
    private float press_time;
    private bool click;
    private float distance;
    private bool longClickDone;
    private bool stationary;
    /// <summary>
    /// Opens the screen: disables the g.gmm cameras while it is visible, marks the viewer as admin
    /// when the nickname matches the fixed literal, then sets labels and starts loading.
    /// Multi-touch is turned off here and restored in CloseVC.
    /// </summary>
    public void OpenVC()
    {
        if (g.gmm != null)
        {
            g.gmm._mainCamera.enabled = false;
            g.gmm._buildingCamera.enabled = false;
        }
        base.gameObject.SetActive(true);
        if (string.Compare(g.gl.User[0].nick_name, "admin") == 0)
        {
            this.is_admin = true;
        }
        else
        {
            this.is_admin = false;
        }
        this.initView();
        this.initData();
        Input.multiTouchEnabled = false;
    }
    /// <summary>
    /// Detects a long press on a message text to copy it. A press starts only on a touch that
    /// begins while the selected UI object is named Text_Message, is cancelled once the finger
    /// drifts 10 or more pixels, and fires after more than 0.5 seconds. For example, holding for
    /// 0.6 s while moving 4 pixels copies the message; moving 12 pixels at any point cancels it.
    /// </summary>
    private void Update()
    {
        // Lifting every finger ends any tracked press.
        if (Input.touchCount <= 0)
        {
            this.pressed = false;
            return;
        }
        // Multi-finger touches are ignored without resetting the press state.
        if (Input.touchCount > 1)
        {
            return;
        }
        if (!this.pressed && Input.GetTouch(0).phase == TouchPhase.Began)
        {
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                return;
            }
            if (!EventSystem.current.currentSelectedGameObject.name.Equals("Text_Message"))
            {
                return;
            }
            // Both points start at the touch position so the first distance is zero.
            this.before_vec = (this.after_vec = new Vector2(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y));
            this.distance = 0f;
            this.press_time = Time.time;
            this.pressed = true;
        }
        if (this.pressed && (Input.GetTouch(0).phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Stationary))
        {
            this.after_vec = new Vector2(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y);
            this.distance = Vector2.Distance(this.before_vec, this.after_vec);
        }
        // Once cancelled, pressed stays false until a new touch begins, so drifting back does not
        // revive the press.
        if (this.pressed && this.distance >= 10f)
        {
            this.pressed = false;
        }
        if (this.pressed && Time.time - this.press_time > 0.5f)
        {
            UnityEngine.Debug.Log("LONG!!!!!");
            this.OnCopyMessage();
            // Clearing pressed right after copying prevents a second copy while the finger is
            // still down.
            this.pressed = false;
        }
    }
    /// <summary>
    /// Fills localized labels and sizes each refresh hint to its text's preferred width so the rect
    /// fits the translated string. The title follows the same notice-first choice that
    /// initScrollList later makes for the opening tab.
    /// </summary>
    private void initView()
    {
        if (g.gl == null)
        {
            return;
        }
        this.messageNoRcvMessage.text = g.sub_lang.getString("message_noreceive");
        this.messageNoSndMessage.text = g.sub_lang.getString("message_nosend");
        this.rcv_message_update_text.text = g.sub_lang.getString("message_pullrefresh");
        this.rcv_message_update_text.rectTransform.sizeDelta = new Vector2(this.rcv_message_update_text.preferredWidth, this.rcv_message_update_text.rectTransform.sizeDelta.y);
        this.snd_message_update_text.text = g.sub_lang.getString("message_pullrefresh");
        this.snd_message_update_text.rectTransform.sizeDelta = new Vector2(this.snd_message_update_text.preferredWidth, this.snd_message_update_text.rectTransform.sizeDelta.y);
        if (g.gl.IsNewAnnounce)
        {
            this.messageTitle.text = g.sub_lang.getString("message_notice_title");
        }
        else
        {
            this.messageTitle.text = g.sub_lang.getString("message_rcv_title");
        }
        // New-mark badges are only hidden here; they stay in whatever state the prefab had when
        // the flags are set.
        if (!g.gl.IsNewMessage)
        {
            this.messageNewMark.gameObject.SetActive(false);
        }
        if (!g.gl.IsNewAnnounce)
        {
            this.noticeNewMark.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// The lists must exist before RequestMessageData, because initNoticeMessage and
    /// ResponseFromServer append to them.
    /// </summary>
    private void initData()
    {
        if (g.gl == null)
        {
            return;
        }
        this.rcv_message_obj_list = new List<GameObject>();
        this.snd_message_obj_list = new List<GameObject>();
        this.notice_obj_list = new List<GameObject>();
        this.rcv_message_list = new List<rcv_message_unit>();
        this.snd_message_list = new List<snd_message_unit>();
        this.notice_list = new List<notice_unit>();
        this.RequestMessageData();
    }
    /// <summary>
    /// Builds the three pooled row sets once, sizes each scroll content to row height times item
    /// count, and finally selects the opening tab, which binds and positions the rows. For example
    /// 25 received messages with 100-unit rows give a 2500-unit tall content.
    /// </summary>
    private void initScrollList()
    {
        // rcv_message
        this.rcv_message_start_main_idx = 0;
        this.rcv_message_scroll_view_height = this.rcv_message_scrollLayer.transform.parent.GetComponent<RectTransform>().rect.height;
        this.rt_rcv_message = this.pref_rcv_message_item.GetComponent<RectTransform>();
        this.rcv_message_scrollLayer.sizeDelta = new Vector2(this.rcv_message_scrollLayer.sizeDelta.x, this.rt_rcv_message.sizeDelta.y * (float)this.rcv_message_item_num);

        // Every received row's buttons call the same handlers; the handlers find which row was
        // pressed from the parent object's name.
        for (int i = 0; i < total_rcv_message_obj_num; i++)
        {
            GameObject newMessageItem = UnityEngine.Object.Instantiate<GameObject>(this.pref_rcv_message_item);
            ReceiveMessageItem rcv_item = newMessageItem.GetComponent<ReceiveMessageItem>();
            rcv_item.replyBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnReplyMessage));
            rcv_item.removeBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnRemoveMessage));
            rcv_item.reportBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnReportMessage));
            rcv_item.revengeBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnRevengeMessage));
            newMessageItem.transform.SetParent(this.rcv_message_scrollLayer.transform);
            newMessageItem.transform.localScale = Vector3.one;
            this.rcv_message_obj_list.Add(newMessageItem);
        }

        // snd_message
        this.snd_message_start_main_idx = 0;
        this.snd_message_scroll_view_height = this.snd_message_scrollLayer.transform.parent.GetComponent<RectTransform>().rect.height;
        this.rt_snd_message = this.pref_snd_message_item.GetComponent<RectTransform>();
        this.snd_message_scrollLayer.sizeDelta = new Vector2(this.snd_message_scrollLayer.sizeDelta.x, this.rt_snd_message.sizeDelta.y * (float)this.snd_message_item_num);

        for (int i = 0; i < total_snd_message_obj_num; i++)
        {
            GameObject snd_message_object = UnityEngine.Object.Instantiate<GameObject>(this.pref_snd_message_item);
            SendMessageItem snd_item = snd_message_object.GetComponent<SendMessageItem>();
            snd_item.removeBtn.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnRemoveMessage));
            snd_message_object.transform.SetParent(this.snd_message_scrollLayer.transform);
            snd_message_object.transform.localScale = Vector3.one;
            this.snd_message_obj_list.Add(snd_message_object);
        }

        // notice
        this.notice_start_main_idx = 0;
        this.notice_scroll_view_height = this.notice_scrollLayer.transform.parent.GetComponent<RectTransform>().rect.height;
        this.rt_notice = this.pref_notice_item.GetComponent<RectTransform>();
        this.notice_scrollLayer.sizeDelta = new Vector2(this.notice_scrollLayer.sizeDelta.x, this.rt_notice.sizeDelta.y * (float)this.notice_item_num);

        for (int i = 0; i < total_notice_obj_num; i++)
        {
            GameObject notice_object = UnityEngine.Object.Instantiate<GameObject>(this.pref_notice_item);
            notice_object.transform.SetParent(this.notice_scrollLayer.transform);
            notice_object.transform.localScale = Vector3.one;
            this.notice_obj_list.Add(notice_object);
        }

        // Pins the newest announcement at the top of the received panel. It is named notice_0 so
        // that OnCopyMessage's notice branch on tab 0 maps it to notice_list[0].
        if (g.gl.Announce.Count > 0)
        {
            GameObject latestAnnounce = UnityEngine.Object.Instantiate<GameObject>(this.pref_notice_item);
            latestAnnounce.name = notice_pref_name + 0;
            NoticeItem item = latestAnnounce.GetComponent<NoticeItem>();
            latestAnnounce.transform.SetParent(this.panel_rcv_message.transform);
            latestAnnounce.transform.localScale = Vector3.one;
            latestAnnounce.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            item.noticeName.text = g.gl.Announce[0].title;
            item.noticeMessage.text = g.gl.Announce[0].content;
            item.noticeTime.text = get_timer.getMessageTimer(TGDate.DateFunc.getTimeInterval(g.gl.Announce[0].time, g.gl.CurrentTime), true);
        }

        // A new announcement opens the notice tab; both other cases open the received tab.
        if (g.gl.IsNewAnnounce)
        {
            this.selectTab(2);
        }
        else if (g.gl.IsNewMessage)
        {
            this.selectTab(0);
        }
        else
        {
            this.selectTab(0);
        }
    }
    /// <summary>
    /// Rebinds all ten pooled rows of the current tab for indices start to start + 9 and resizes
    /// the content to the current item count. For example start 12 binds slots 2..9 to indices
    /// 12..19 and slots 0..1 to 20..21. The empty-list label is toggled for tabs 0 and 1 only.
    /// </summary>
    private void updateScrollList()
    {
        if (now_tab == 0)
        {
            for (int i = 0; i < total_rcv_message_obj_num; i++)
            {
                int main_idx = i + rcv_message_start_main_idx;
                int idx = main_idx % total_rcv_message_obj_num;
                this.updateScrollListItem(idx, main_idx);
            }
            this.rcv_message_scrollLayer.sizeDelta = new Vector2(this.rcv_message_scrollLayer.sizeDelta.x, (float)this.rcv_message_item_num * this.rt_rcv_message.sizeDelta.y);
            
            if (rcv_message_item_num == 0)
            {
                messageNoRcvMessage.gameObject.SetActive(true);
            }
            else
            {
                messageNoRcvMessage.gameObject.SetActive(false);
            }
        }
        else if (now_tab == 1)
        {
            for (int i = 0; i < total_snd_message_obj_num; i++)
            {
                int main_idx = i + snd_message_start_main_idx;
                int idx = main_idx % total_snd_message_obj_num;
                this.updateScrollListItem(idx, main_idx);
            }
            this.snd_message_scrollLayer.sizeDelta = new Vector2(this.snd_message_scrollLayer.sizeDelta.x, (float)this.snd_message_item_num * this.rt_snd_message.sizeDelta.y);

            if (snd_message_item_num == 0)
            {
                messageNoSndMessage.gameObject.SetActive(true);
            }
            else
            {
                messageNoSndMessage.gameObject.SetActive(false);
            }
        }
        else if (now_tab == 2)
        {
            for (int i = 0; i < total_notice_obj_num; i++)
            {
                int main_idx = i + notice_start_main_idx;
                int idx = main_idx % total_notice_obj_num;
                this.updateScrollListItem(idx, main_idx);
            }
            this.notice_scrollLayer.sizeDelta = new Vector2(this.notice_scrollLayer.sizeDelta.x, (float)this.notice_item_num * this.rt_notice.sizeDelta.y);
        }
    }

    /// <summary>
    /// Binds one pooled object to one data index, or hides it when the index is past the item
    /// count. Every visual property is reset on each bind because pooled objects keep state from
    /// the row they last showed.
    /// </summary>
    private void updateScrollListItem(int idx, int main_idx)
    {
        if (now_tab == 0)
        {
            if (main_idx < this.rcv_message_item_num)
            {
                this.rcv_message_obj_list[idx].SetActive(true);
                this.rcv_message_obj_list[idx].name = rcv_message_pref_name + main_idx;
                ReceiveMessageItem item = this.rcv_message_obj_list[idx].GetComponent<ReceiveMessageItem>();
                // Restores the emblem size each time, since the no-alliance branch below shrinks
                // it to zero.
                item.allienceImage.rectTransform.sizeDelta = new Vector2(38, 38);
                // An alliance index of 0 means no alliance: the emblem is hidden and collapsed so
                // the nickname can sit in its place.
                if (this.rcv_message_list[main_idx].from_alliance_idx == 0)
                {
                    if (item.allienceImage.enabled)
                    {
                        item.allienceImage.enabled = false;
                    }
                    item.allienceImage.sprite = null;
                    item.allienceImage.rectTransform.sizeDelta = Vector2.zero;
                    item.allienceName.text = string.Empty;
                }
                else
                {
                    if (!item.allienceImage.enabled)
                    {
                        item.allienceImage.enabled = true;
                    }
                    // The sprite path ends with the alliance index, e.g. index 12 loads
                    // Sprite/Symbol/cf_sym_12.
                    item.allienceImage.sprite = Resources.Load<Sprite>("Sprite/Symbol/cf_sym_" + this.rcv_message_list[main_idx].from_alliance_idx);
                    item.allienceName.text = string.Format("( {0} )", this.rcv_message_list[main_idx].from_alliance_name);
                    item.allienceName.rectTransform.sizeDelta = new Vector2(item.allienceName.preferredWidth, item.allienceName.rectTransform.sizeDelta.y);
                }
                item.userNickName.text = this.rcv_message_list[main_idx].from_user_nickname;
                item.userNickName.rectTransform.sizeDelta = new Vector2(item.userNickName.preferredWidth, item.userNickName.rectTransform.sizeDelta.y);
                // Multiplying by 100 brings the stored time to the scale of g.gl.CurrentTime
                // before the elapsed interval is formatted.
                item.receiveTime.text = get_timer.getMessageTimer(TGDate.DateFunc.getTimeInterval(this.rcv_message_list[main_idx].receive_time * 100L, g.gl.CurrentTime), true);
                item.receiveTime.rectTransform.sizeDelta = new Vector2(item.receiveTime.preferredWidth, item.receiveTime.rectTransform.sizeDelta.y);
                item.message.text = this.rcv_message_list[main_idx].message;
            }
            else
            {
                this.rcv_message_obj_list[idx].SetActive(false);
            }
        }
        else if (now_tab == 1)
        {
            if (main_idx < this.snd_message_item_num)
            {
                this.snd_message_obj_list[idx].SetActive(true);
                this.snd_message_obj_list[idx].name = snd_message_pref_name + main_idx;
                SendMessageItem item = this.snd_message_obj_list[idx].GetComponent<SendMessageItem>();
                item.userNickname.text = this.snd_message_list[main_idx].to_user_nickname;
                item.userNickname.rectTransform.sizeDelta = new Vector2(item.userNickname.preferredWidth, item.userNickname.rectTransform.sizeDelta.y);
                item.sendTime.text = get_timer.getMessageTimer(TGDate.DateFunc.getTimeInterval(this.snd_message_list[main_idx].send_time * 100L, g.gl.CurrentTime), true);
                item.sendTime.rectTransform.sizeDelta = new Vector2(item.sendTime.preferredWidth, item.sendTime.rectTransform.sizeDelta.y);
                item.message.text = this.snd_message_list[main_idx].message;
            }
            else
            {
                this.snd_message_obj_list[idx].SetActive(false);
            }
        }
        else if (now_tab == 2)
        {
            if (main_idx < this.notice_item_num)
            {
                this.notice_obj_list[idx].SetActive(true);
                this.notice_obj_list[idx].name = notice_pref_name + main_idx;
                NoticeItem item = this.notice_obj_list[idx].GetComponent<NoticeItem>();
                item.noticeName.text = this.notice_list[main_idx].notice_name;
                item.noticeMessage.text = this.notice_list[main_idx].notice_message;
                item.noticeTime.text = get_timer.getMessageTimer(TGDate.DateFunc.getTimeInterval(this.notice_list[main_idx].notice_time, g.gl.CurrentTime), true);
            }
            else
            {
                this.notice_obj_list[idx].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Places pooled rows vertically by the data index parsed from each object's name, at y =
    /// -rowHeight × index; for example rcv_message_12 with 100-unit rows sits at y = -1200. It
    /// walks the pool in list order and stops after item_num objects, so it depends on
    /// updateScrollListItem having named them first.
    /// </summary>
    private void drawScrollList()
    {
        int main_idx;
        int cnt = 0;
        if (now_tab == 0)
        {
            foreach (GameObject item in rcv_message_obj_list)
            {
                if (cnt >= this.rcv_message_item_num)
                {
                    break;
                }
                main_idx = int.Parse(item.name.Replace(rcv_message_pref_name, string.Empty));
                item.transform.localPosition = new Vector3(0f, -this.rt_rcv_message.sizeDelta.y * (float)(main_idx), 0f);
                cnt++;
            }
        }
        else if (now_tab == 1)
        {
            foreach (GameObject item in snd_message_obj_list)
            {
                if (cnt >= this.snd_message_item_num)
                {
                    break;
                }
                main_idx = int.Parse(item.name.Replace(snd_message_pref_name, string.Empty));
                item.transform.localPosition = new Vector3(0f, -this.rt_snd_message.sizeDelta.y * (float)(main_idx), 0f);
                cnt++;
            }
        }
        else if (now_tab == 2)
        {
            foreach (GameObject item in notice_obj_list)
            {
                if (cnt >= this.notice_item_num)
                {
                    break;
                }
                main_idx = int.Parse(item.name.Replace(notice_pref_name, string.Empty));
                item.transform.localPosition = new Vector3(0f, -this.rt_notice.sizeDelta.y * (float)(main_idx), 0f);
                cnt++;
            }
        }
    }
    /// <summary>
    /// Hooked to the end of a drag: refreshes only when a pull past the threshold armed isUpdate.
    /// With several fingers down it waits until every touch has ended.
    /// </summary>
    public void scrollViewEndDrag()
    {
        if (!this.isUpdate || g.gl == null)
        {
            return;
        }

        if (Input.touchCount > 1)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                // touch가 종료되지 않은 경우return
                if (Input.GetTouch(i).phase != TouchPhase.Ended)
                {
                    UnityEngine.Debug.Log("[" + i + "] " + Input.GetTouch(i).phase.ToString());
                    return;
                }
            }
        }

        this.UpdateMessageVC();
    }
    /// <summary>
    /// Runs on each scroll change and recycles pooled rows. Scrolling down moves the top slot to
    /// the row just past the window; scrolling up moves the slot back to the row above. At the top
    /// it drives the pull-to-refresh arrow. Content y grows as the list scrolls down and goes
    /// negative when pulled past the top.
    /// </summary>
    public void scrollViewDidScroll()
    {
        if (now_tab == 0)
        {
            float pos_y = this.rcv_message_scrollLayer.localPosition.y;
            // Forward recycling only happens while rows exist beyond the current window.
            if (this.rcv_message_start_main_idx + total_rcv_message_obj_num < this.rcv_message_item_num)
            {
                // Fires when the viewport bottom passes half a row before the window's end. With
                // 100-unit rows, a 500-unit view and start 0, that is pos_y above 450; at pos_y
                // 460, cnt = (int)(9.6 − 9.5) + 1 = 1, so slot 0 is rebound to index 10 and start
                // becomes 1.
                if ((pos_y + this.rcv_message_scroll_view_height) / this.rt_rcv_message.sizeDelta.y > (float)(this.rcv_message_start_main_idx + total_rcv_message_obj_num) - 0.5f)
                {
                    int cnt = (int)((pos_y + this.rcv_message_scroll_view_height) / this.rt_rcv_message.sizeDelta.y - ((float)this.rcv_message_start_main_idx + total_rcv_message_obj_num - 0.5f)) + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        // The slot leaving the top, start % 10, is reused for index start + 10
                        // before start advances.
                        this.updateScrollListItem((this.rcv_message_start_main_idx) % total_rcv_message_obj_num, this.rcv_message_start_main_idx + total_rcv_message_obj_num);
                        this.rcv_message_start_main_idx++;
                        if (this.rcv_message_start_main_idx == this.rcv_message_item_num - 1)
                        {
                            break;
                        }
                    }
                    this.drawScrollList();
                    return;
                }
            }
            // Fires when the top of the viewport comes within half a row below start. With start 1
            // and 100-unit rows, pos_y 140 gives cnt = (int)(1.5 − 1.4) + 1 = 1, so start drops to
            // 0 and slot 0 is rebound to index 0.
            if (this.rcv_message_start_main_idx > 0)
            {
                if (pos_y / this.rt_rcv_message.sizeDelta.y < (float)this.rcv_message_start_main_idx + 0.5f)
                {
                    int cnt = (int)((float)this.rcv_message_start_main_idx + 0.5f - pos_y / this.rt_rcv_message.sizeDelta.y) + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        this.rcv_message_start_main_idx--;
                        this.updateScrollListItem(this.rcv_message_start_main_idx % total_rcv_message_obj_num, this.rcv_message_start_main_idx);
                        if (this.rcv_message_start_main_idx == 0)
                        {
                            break;
                        }
                    }
                    this.drawScrollList();
                    return;
                }
            }

            if (pos_y < 0.0f) // pull to refresh
            {
                // Pull distance as a fraction of the refresh header's height; e.g. pos_y −80 with
                // an 80-unit... a 100-unit header gives 0.8.
                float pull_ratio = Mathf.Round(pos_y) / this.rcv_message_update_rect.sizeDelta.y * -1;
                // Beyond 0.7 the pull is armed once: the arrow is restored to sprite height,
                // pivoted at its bottom, flipped 180 degrees and the hint text switches.
                if (pull_ratio > .7f)
                {
                    if (!this.isUpdate)
                    {
                        this.rcv_message_update_image.rectTransform.sizeDelta = new Vector2(this.rcv_message_update_image.rectTransform.sizeDelta.x, this.rcv_message_update_image.sprite.rect.size.y);
                        this.rcv_message_update_image.rectTransform.pivot = new Vector2(0.5f, 0f);
                        this.rcv_message_update_image.rectTransform.Rotate(new Vector3(0, 0, 180));
                        rcv_message_update_text.text = g.sub_lang.getString("message_placerefresh");
                        rcv_message_update_text.rectTransform.sizeDelta = new Vector2(rcv_message_update_text.preferredWidth, rcv_message_update_text.rectTransform.sizeDelta.y);
                        UnityEngine.Debug.Log("1. isUpdate = true;");
                        this.isUpdate = true;
                    }
                    return;
                }
                else if (pull_ratio < .7f)
                {
                    if (isUpdate)
                    {
                        this.rcv_message_update_image.rectTransform.pivot = new Vector2(0.5f, 1f);
                        this.rcv_message_update_image.rectTransform.Rotate(new Vector3(0, 0, 180));
                        this.rcv_message_update_text.text = g.sub_lang.getString("message_pullrefresh");
                        rcv_message_update_text.rectTransform.sizeDelta = new Vector2(rcv_message_update_text.preferredWidth, rcv_message_update_text.rectTransform.sizeDelta.y);
                        UnityEngine.Debug.Log("1. isUpdate = false;");
                        this.isUpdate = false;
                    }
                    else if (!isUpdate)
                    {
                        // The 0.35 offset makes the arrow reach about sprite height × 1.35 right
                        // at the 0.7 threshold.
                        this.rcv_message_update_image.rectTransform.sizeDelta = new Vector2(this.rcv_message_update_image.rectTransform.sizeDelta.x, this.rcv_message_update_image.sprite.rect.size.y + this.rcv_message_update_image.sprite.rect.size.y * (Mathf.Round(pos_y) / this.rcv_message_update_rect.sizeDelta.y * -1 - 0.35f));
                    }
                }
            }
        }
        else if (now_tab == 1)
        {
            // Same recycling and pull logic for the sent tab, with a 0.8 threshold and a 0.4
            // stretch offset.
            float pos_y = this.snd_message_scrollLayer.localPosition.y;
            if (this.snd_message_start_main_idx + total_snd_message_obj_num < this.snd_message_item_num)
            {
                if ((pos_y + this.snd_message_scroll_view_height) / this.rt_snd_message.sizeDelta.y > (float)(this.snd_message_start_main_idx + total_snd_message_obj_num) - 0.5f)
                {
                    int cnt = (int)((pos_y + this.snd_message_scroll_view_height) / this.rt_snd_message.sizeDelta.y - ((float)this.snd_message_start_main_idx + total_snd_message_obj_num - 0.5f)) + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        this.updateScrollListItem((this.snd_message_start_main_idx) % total_snd_message_obj_num, this.snd_message_start_main_idx + total_snd_message_obj_num);
                        this.snd_message_start_main_idx++;
                        if (this.snd_message_start_main_idx == this.snd_message_item_num - 1)
                        {
                            break;
                        }
                    }
                    this.drawScrollList();
                    return;
                }
            }
            if (this.snd_message_start_main_idx > 0)
            {
                if (pos_y / this.rt_snd_message.sizeDelta.y < (float)this.snd_message_start_main_idx + 0.5f)
                {
                    int cnt = (int)((float)this.snd_message_start_main_idx + 0.5f - pos_y / this.rt_snd_message.sizeDelta.y) + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        this.snd_message_start_main_idx--;
                        this.updateScrollListItem(this.snd_message_start_main_idx % total_snd_message_obj_num, this.snd_message_start_main_idx);
                        if (this.snd_message_start_main_idx == 0)
                        {
                            break;
                        }
                    }
                    this.drawScrollList();
                    return;
                }
            }

            if (pos_y < 0.0f) // pull to refresh
            {
                float pull_ratio = Mathf.Round(pos_y) / this.snd_message_update_rect.sizeDelta.y * -1;
                if (pull_ratio > .8f)
                {
                    if (!this.isUpdate)
                    {
                        this.snd_message_update_image.rectTransform.sizeDelta = new Vector2(this.snd_message_update_image.rectTransform.sizeDelta.x, this.snd_message_update_image.sprite.rect.size.y);
                        this.snd_message_update_image.rectTransform.pivot = new Vector2(0.5f, 0f);
                        this.snd_message_update_image.rectTransform.Rotate(new Vector3(0, 0, 180));
                        snd_message_update_text.text = g.sub_lang.getString("message_placerefresh");
                        snd_message_update_text.rectTransform.sizeDelta = new Vector2(snd_message_update_text.preferredWidth, snd_message_update_text.rectTransform.sizeDelta.y);
                        this.isUpdate = true;
                    }
                    return;
                }
                else if (pull_ratio < .8f)
                {
                    if (isUpdate)
                    {
                        this.snd_message_update_image.rectTransform.pivot = new Vector2(0.5f, 1f);
                        this.snd_message_update_image.rectTransform.Rotate(new Vector3(0, 0, 180));
                        this.snd_message_update_text.text = g.sub_lang.getString("message_pullrefresh");
                        snd_message_update_text.rectTransform.sizeDelta = new Vector2(snd_message_update_text.preferredWidth, snd_message_update_text.rectTransform.sizeDelta.y);
                        this.isUpdate = false;
                    }
                    else if (!isUpdate)
                    {
                        this.snd_message_update_image.rectTransform.sizeDelta = new Vector2(this.snd_message_update_image.rectTransform.sizeDelta.x, this.snd_message_update_image.sprite.rect.size.y + this.snd_message_update_image.sprite.rect.size.y * (Mathf.Round(pos_y) / this.snd_message_update_rect.sizeDelta.y * -1 - 0.4f));
                    }
                }
            }
        }
        else if (now_tab == 2)
        {
            // Notice tab recycling has no pull-to-refresh branch.
            float pos_y = this.notice_scrollLayer.localPosition.y;
            if (this.notice_start_main_idx + total_notice_obj_num < this.notice_item_num)
            {
                if ((pos_y + this.notice_scroll_view_height) / this.rt_notice.sizeDelta.y > (float)(this.notice_start_main_idx + total_notice_obj_num) - 0.5f)
                {
                    int cnt = (int)((pos_y + this.notice_scroll_view_height) / this.rt_notice.sizeDelta.y - ((float)this.notice_start_main_idx + total_notice_obj_num - 0.5f)) + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        this.updateScrollListItem((this.notice_start_main_idx) % total_notice_obj_num, this.notice_start_main_idx + total_notice_obj_num);
                        this.notice_start_main_idx++;
                        if (this.notice_start_main_idx == this.notice_item_num - 1)
                        {
                            break;
                        }
                    }
                    this.drawScrollList();
                    return;
                }
            }
            if (this.notice_start_main_idx > 0)
            {
                if (pos_y / this.rt_notice.sizeDelta.y < (float)this.notice_start_main_idx + 0.5f)
                {
                    int cnt = (int)((float)this.notice_start_main_idx + 0.5f - pos_y / this.rt_notice.sizeDelta.y) + 1;
                    for (int i = 0; i < cnt; i++)
                    {
                        this.notice_start_main_idx--;
                        this.updateScrollListItem(this.notice_start_main_idx % total_notice_obj_num, this.notice_start_main_idx);
                        if (this.notice_start_main_idx == 0)
                        {
                            break;
                        }
                    }
                    this.drawScrollList();
                }
            }
        }
    }
    /// <summary>
    /// Refreshes after a pull: flags the reply as an update and replaces the received and sent
    /// lists before requesting again.
    /// </summary>
    public void UpdateMessageVC()
    {
        if (g.gl == null)
        {
            return;
        }
        
        this.isUpdating = true;
        this.rcv_message_list = new List<rcv_message_unit>();
        this.snd_message_list = new List<snd_message_unit>();
        this.RequestMessageData();
    }
    /// <summary>
    /// Loads local data first so the sent count and notices are in place before the server reply
    /// arrives. The request body joins the user id and password with the backtick-space separator
    /// that the reply also uses.
    /// </summary>
    public void RequestMessageData()
    {
        this.readSendMessage();
        this.initNoticeMessage();
        string data = g.gl.UserID + "` " + g.gl.Passwd;
        this.request_idx = MessageVC.REQUEST.GET_MESSAGE;
        this.RequestToServer("message/get_message.php", data);
    }
    /// <summary>
    /// Copies every announcement into notice_list and sets the notice count from
    /// g.gl.Announce.Count.
    /// </summary>
    public void initNoticeMessage()
    {
        this.notice_item_num = g.gl.Announce.Count;
        for (int i = 0; i < this.notice_item_num; i++)
        {
            notice_unit item = new notice_unit();
            item.notice_name = g.gl.Announce[i].title;
            item.notice_message = g.gl.Announce[i].content;
            item.notice_time = g.gl.Announce[i].time;
            this.notice_list.Add(item);
        }
    }
    /// <summary>
    /// Interprets a server reply according to request_idx. Success is recognized by a fixed token,
    /// either as the whole reply or as the last backtick-space separated field. Any other reply is
    /// shown in brackets in an error box.
    /// </summary>
    protected override void ResponseFromServer(string content)
    {
        if (this.request_idx == MessageVC.REQUEST.GET_MESSAGE)
        {
            int index = 0;
            // Reply layout: a count, then 9 fields per message (11 for admin), then the ok token.
            // Two messages for a non-admin viewer come to 1 + 18 + 1 = 20 fields.
            string[] datas = Regex.Split(content, "` ");

            if (string.Compare(datas[datas.Length - 1], "get_message_ok") == 0)
            {
                this.rcv_message_item_num = int.Parse(datas[index++]);
                for (int i = 0; i < this.rcv_message_item_num; i++)
                {
                    rcv_message_unit item = new rcv_message_unit();
                    item.message_id = int.Parse(datas[index++]);
                    item.from_user_nickname = datas[index++];
                    item.message = datas[index++];
                    item.receive_time = long.Parse(datas[index++]);
                    item.from_server = int.Parse(datas[index++]);
                    item.alliance = int.Parse(datas[index++]);
                    item.data = int.Parse(datas[index++]);
                    item.from_alliance_name = datas[index++];
                    item.from_alliance_idx = int.Parse(datas[index++]);
                    if (this.is_admin)
                    {
                        item.from_user_idx = int.Parse(datas[index++]);
                        item.in_app_num = int.Parse(datas[index++]);
                    }
                    this.rcv_message_list.Add(item);
                }
                // A refresh rebinds the existing pool from the top; initScrollList is guarded by
                // isInit so the pool is only built by the first successful load.
                if (this.isUpdating)
                {
                    this.rcv_message_start_main_idx = 0;
                    this.snd_message_start_main_idx = 0;
                    this.updateScrollList();
                    this.drawScrollList();
                    this.isUpdating = false;
                    return;
                }
                if (!this.isInit)
                {
                    this.initScrollList();
                    this.isInit = true;
                }
            }
            else
            {
                g.gl.MessageAdd = string.Format("[{0}]", content);
                this.showMessageBox(2, 15);
            }
        }
        else if (this.request_idx == MessageVC.REQUEST.REMOVE_MESSAGE)
        {
            if (string.Compare(content, "remove_message_ok") == 0)
            {
                // Removal is applied locally only after the server confirms, using the row index
                // chosen before the confirmation box.
                this.rcv_message_list.RemoveAt(this.selected_message);
                this.rcv_message_item_num = this.rcv_message_list.Count;
                this.updateScrollList();
                this.drawScrollList();
            }
            else
            {
                g.gl.MessageAdd = string.Format("[{0}]", content);
                this.showDelayMessageBox(2, 15);
            }
        }
        else if (this.request_idx == MessageVC.REQUEST.REMOVE_MESSAGE_ALL)
        {
            if (string.Compare(content, "remove_message_all_ok") == 0)
            {
                this.rcv_message_list.Clear();
                this.rcv_message_item_num = this.rcv_message_list.Count;
                this.updateScrollList();
                this.drawScrollList();
            }
            else
            {
                g.gl.MessageAdd = string.Format("[{0}]", content);
                this.showDelayMessageBox(2, 15);
            }
        }
        else if (this.request_idx == MessageVC.REQUEST.REPORT_MESSAGE)
        {
            string[] datas = Regex.Split(content, "` ");

            if (datas[datas.Length - 1].Equals("send_message_ok"))
            {
                this.showDelayMessageBox(MessageBoxType.OK, 54);
                int idx = 0;
                // Rebinds only the reported row, using the same slot rule as elsewhere: index %
                // 10.
                idx = this.selected_message % total_rcv_message_obj_num;
                this.updateScrollListItem(idx, this.selected_message);
            }
            else
            {
                g.gl.MessageAdd = string.Format("[{0}]", content);
                this.showDelayMessageBox(2, 15);
            }
        }
    }
    /// <summary>
    /// Switches the visible tab. It resets every scroll position and window start, turns off
    /// scrolling on all three lists, then enables only the chosen one. tabImages[1] marks the
    /// selected tab, which is also made non-interactable with no transition; tabImages[0] is used
    /// for the others.
    /// </summary>
    public void selectTab(int changeTab)
    {
        if (this.now_tab == changeTab)
        {
            return;
        }
        this.now_tab = changeTab;
        this.rcv_message_start_main_idx = 0;
        this.snd_message_start_main_idx = 0;
        this.notice_start_main_idx = 0;
        this.rcv_message_scrollLayer.localPosition = Vector3.zero;
        this.snd_message_scrollLayer.localPosition = Vector3.zero;
        this.notice_scrollLayer.localPosition = Vector3.zero;
        this.panel_rcv_message.gameObject.SetActive(false);
        this.panel_snd_message.gameObject.SetActive(false);
        this.panel_notice.gameObject.SetActive(false);
        this.rcv_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().inertia = false;
        this.snd_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().inertia = false;
        this.notice_scrollLayer.transform.parent.GetComponent<ScrollRect>().inertia = false;
        this.rcv_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().vertical = false;
        this.snd_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().vertical = false;
        this.notice_scrollLayer.transform.parent.GetComponent<ScrollRect>().vertical = false;
        switch (this.now_tab)
        {
            case 0:
                this.messageTitle.text = g.sub_lang.getString("message_rcv_title");
                this.rcv_Tab.image.sprite = this.tabImages[1];
                this.snd_Tab.image.sprite = this.tabImages[0];
                this.notice_Tab.image.sprite = this.tabImages[0];

                this.rcv_Tab.transition = Selectable.Transition.None;
                this.snd_Tab.transition = Selectable.Transition.ColorTint;
                this.notice_Tab.transition = Selectable.Transition.ColorTint;

                rcv_Tab.interactable = false;
                snd_Tab.interactable = true;
                notice_Tab.interactable = true;
                this.panel_rcv_message.gameObject.SetActive(true);
                this.rcv_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().inertia = true;
                this.rcv_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().vertical = true;
                g.gl.IsNewMessage = false;
                break;
            case 1:
                this.messageTitle.text = g.sub_lang.getString("message_snd_title");
                this.rcv_Tab.image.sprite = this.tabImages[0];
                this.snd_Tab.image.sprite = this.tabImages[1];
                this.notice_Tab.image.sprite = this.tabImages[0];

                this.rcv_Tab.transition = Selectable.Transition.ColorTint;
                this.snd_Tab.transition = Selectable.Transition.None;
                this.notice_Tab.transition = Selectable.Transition.ColorTint;

                rcv_Tab.interactable = true;
                snd_Tab.interactable = false;
                notice_Tab.interactable = true;
                this.panel_snd_message.gameObject.SetActive(true);
                this.snd_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().inertia = true;
                this.snd_message_scrollLayer.transform.parent.GetComponent<ScrollRect>().vertical = true;
                break;
            case 2:
                this.messageTitle.text = g.sub_lang.getString("message_notice_title");
                this.rcv_Tab.image.sprite = this.tabImages[0];
                this.snd_Tab.image.sprite = this.tabImages[0];
                this.notice_Tab.image.sprite = this.tabImages[1];

                this.rcv_Tab.transition = Selectable.Transition.ColorTint;
                this.snd_Tab.transition = Selectable.Transition.ColorTint;
                this.notice_Tab.transition = Selectable.Transition.None;

                rcv_Tab.interactable = true;
                snd_Tab.interactable = true;
                notice_Tab.interactable = false;
                this.panel_notice.gameObject.SetActive(true);
                this.notice_scrollLayer.transform.parent.GetComponent<ScrollRect>().inertia = true;
                this.notice_scrollLayer.transform.parent.GetComponent<ScrollRect>().vertical = true;
                // Saves the newest announcement's time in PlayerPrefs under ANNOUNCE_TIME when the
                // notice tab is opened.
                if (g.gl.Announce.Count > 0)
                {
                    PlayerPrefs.SetString("ANNOUNCE_TIME", g.gl.Announce[0].time.ToString());
                }
                g.gl.IsNewAnnounce = false;
                break;
        }
        this.updateScrollList();
        this.drawScrollList();
    }
    /// <summary>
    /// Copies the text of the row whose Text_Message child is selected; the row index comes from
    /// the parent object's name. On the received tab the pinned announcement, named notice_0,
    /// resolves to the first notice.
    /// </summary>
    public void OnCopyMessage()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        int idx = -1;
        string message = string.Empty;
        if (now_tab == 0)
        {
            if (go.gameObject.transform.parent.gameObject.name.Contains(rcv_message_pref_name))
            {
                idx = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(rcv_message_pref_name, string.Empty));
                message = this.rcv_message_list[idx].message;
            }
            else if(go.gameObject.transform.parent.gameObject.name.Contains(notice_pref_name))
            {
                idx = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(notice_pref_name, string.Empty));
                message = this.notice_list[idx].notice_message;   
            }
        }
        else if (now_tab == 1)
        {
            idx = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(snd_message_pref_name, string.Empty));
            message = this.snd_message_list[idx].message;
        }
        else if (now_tab == 2)
        {
            idx = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(notice_pref_name, string.Empty));
            message = this.notice_list[idx].notice_message;
        }
        copyMessage(message);
    }
    private void copyMessage(string str)
    {
        UnityEngine.Debug.Log("CopyMessage is " + str);
        fadeInToastMessage();
        ClipboardManager.clipboard = str;
    }

    /// <summary>
    /// Shows a localized "copied" toast chosen by g.gl.Language 0 to 7; any other value keeps the
    /// previous text. The toast is 200 units wider than the text.
    /// </summary>
    private void fadeInToastMessage()
    {
        switch (g.gl.Language)
        {
            case 0:
                text_toast.text = "Message is copied";
                break;
            case 1:
                text_toast.text = "메시지가 복사됨";
                break;
            case 2:
                text_toast.text = "Mensaje se copia";
                break;
            case 3:
                text_toast.text = "Nachricht wird kopiert";
                break;
            case 4:
                text_toast.text = "消息被複製";
                break;
            case 5:
                text_toast.text = "メッセージがコピーされる";
                break;
            case 6:
                text_toast.text = "消息被复制";
                break;
            case 7:
                text_toast.text = "Сообщение копируется";
                break;
        }
        RectTransform rt = canvas_toast.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(text_toast.preferredWidth + 200f, rt.sizeDelta.y);
        // Killing running tweens first lets a repeat copy restart the fade from zero instead of
        // fighting an earlier fade-out.
        canvas_toast.DOKill();
        canvas_toast.alpha = 0.0f;
        canvas_toast.DOFade(1f, 0.5f).SetEase(Ease.InOutCubic).OnComplete(new DG.Tweening.TweenCallback(this.fadeOutToastMessage));
    }

    private void fadeOutToastMessage()
    {
        // Fades out after a 1 s delay, so the toast takes about 2 s in total from fade-in start to
        // gone.
        canvas_toast.DOFade(0f, 0.5f).SetEase(Ease.InOutCubic).SetDelay(1f);
    }

    /// <summary>
    /// Opens the compose screen addressed to the sender of the pressed received row.
    /// </summary>
    public void OnReplyMessage()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        int idx = -1;
        string to_nick = string.Empty;
        idx = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(rcv_message_pref_name, string.Empty));
        to_nick = this.rcv_message_list[idx].from_user_nickname;
        this.OnSendMessageVC(to_nick);
    }
    /// <summary>
    /// Remembers which row to report and asks for confirmation with box 53; closeMessageYes then
    /// calls reportMessage.
    /// </summary>
    public void OnReportMessage()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        this.selected_message = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(rcv_message_pref_name, string.Empty));
        this.showMessageBox(MessageBoxType.OK_CANCEL, 53);
    }
    /// <summary>
    /// Reports a received message by sending it to the admin account through the normal send
    /// endpoint. The six fields are recipient, "[Report]# sender# text", "0", the original message
    /// id, user id and password.
    /// </summary>
    public void reportMessage()
    {
        string from_user_nickname = string.Empty;
        string message = string.Empty;
        int message_id = 0;
        from_user_nickname = this.rcv_message_list[selected_message].from_user_nickname;
        message = this.rcv_message_list[selected_message].message;
        message_id = this.rcv_message_list[selected_message].message_id;
        message = "[Report]# " + from_user_nickname + "# " + message;
        string data = string.Format("{0}` {1}` {2}` {3}` {4}` {5}", new object[]
		{
			"admin",
			message,
			"0",
			message_id,
			g.gl.UserID,
			g.gl.Passwd
		});
        this.request_idx = MessageVC.REQUEST.REPORT_MESSAGE;
        this.RequestToServer("message/send_message.php", data);
    }
    /// <summary>
    /// Remembers the pressed row for the current tab and asks for confirmation with box 51; on the
    /// notice tab selected_message is left unchanged.
    /// </summary>
    public void OnRemoveMessage()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        if (this.now_tab == 0)
        {
            this.selected_message = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(rcv_message_pref_name, string.Empty));
        }
        else if (this.now_tab == 1)
        {
            this.selected_message = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(snd_message_pref_name, string.Empty));
        }
        this.showMessageBox(MessageBoxType.OK_CANCEL, 51);
    }
    /// <summary>
    /// Received messages are deleted on the server first; sent messages live only in the local
    /// file, so they are removed from the list, the count is decremented and the file is rewritten
    /// at once.
    /// </summary>
    private void removeMessage()
    {
        if (now_tab == 0)
        {
            string data = string.Format("{0}` {1}` {2}", this.rcv_message_list[this.selected_message].message_id, g.gl.UserID, g.gl.Passwd);
            this.request_idx = MessageVC.REQUEST.REMOVE_MESSAGE;
            this.RequestToServer("message/remove_message.php", data);
        }
        else if (now_tab == 1)
        {
            this.snd_message_list.RemoveAt(this.selected_message);
            this.snd_message_item_num--;
            this.writeSendMessage(null);
            this.UpdateView();
        }
    }
    public void OnRevengeMessage()
    {
        GameObject go = EventSystem.current.currentSelectedGameObject;
        this.selected_message = int.Parse(go.gameObject.transform.parent.gameObject.name.Replace(rcv_message_pref_name, string.Empty));
        revengeMessage();
    }
    private void revengeMessage()
    {
        UnityEngine.Debug.Log("revenge! " + selected_message);
    }
    /// <summary>
    /// Only the sent tab is refreshed here, since only local sent-message changes call it.
    /// </summary>
    public void UpdateView()
    {
        if (this.now_tab == 1)
        {
            this.updateScrollList();
            this.drawScrollList();
        }
    }
    /// <summary>
    /// Parses the sent-message file: a count, then three fields per message (nickname, time, text).
    /// For count 2, message 0 uses fields 1 to 3 and message 1 uses fields 4 to 6. When the file is
    /// missing, the count becomes 0 and the current list is left as it is.
    /// </summary>
    public void readSendMessage()
    {
        if (!System.IO.File.Exists(Application.persistentDataPath + "/" + this.snd_message_fileName))
        {
            UnityEngine.Debug.Log("File not found! " + Application.persistentDataPath + "/" + this.snd_message_fileName);
            this.snd_message_item_num = 0;
            return;
        }
        this.snd_message_list = new List<snd_message_unit>();
        StreamReader streamReader = System.IO.File.OpenText(Application.persistentDataPath + "/" + this.snd_message_fileName);
        UnityEngine.Debug.Log("File Opened! " + Application.persistentDataPath + "/" + this.snd_message_fileName);

        string txt = streamReader.ReadToEnd();
        streamReader.Close();
        string[] datas = Regex.Split(txt, "` ");
        this.snd_message_item_num = int.Parse(datas[0]);
        for (int i = 0; i < this.snd_message_item_num; i++)
        {
            snd_message_unit item = new snd_message_unit();
            item.to_user_nickname = datas[i * 3 + 1];
            item.send_time = long.Parse(datas[i * 3 + 2]);
            item.message = datas[i * 3 + 3];
            this.snd_message_list.Add(item);
        }
        UnityEngine.Debug.Log("Send Message Read! cnt = " + this.snd_message_item_num);
    }
    /// <summary>
    /// Rewrites the sent-message file and reloads it. A non-null data array (nickname at 0, text at
    /// 1) is written first, so the file stays newest-first. Then the first snd_message_item_num
    /// existing entries follow. Passing null just persists the list after a removal. The count is
    /// written first, then "` nick` time` text" for each message.
    /// </summary>
    public void writeSendMessage(string[] data)
    {
        this.write_message_list = new List<snd_message_unit>();
        if (data != null)
        {
            snd_message_unit item = new snd_message_unit();
            item.to_user_nickname = data[0];
            // Divided by 100 to match the scale used when display code multiplies stored times
            // back by 100.
            item.send_time = g.gl.CurrentTime / 100L;
            item.message = data[1];
            this.write_message_list.Add(item);
        }
        // Copies exactly snd_message_item_num entries, so callers that remove an entry must adjust
        // the count first.
        for (int i = 0; i < snd_message_item_num; i++)
        {
            this.write_message_list.Add(this.snd_message_list[i]);
        }
        StreamWriter streamWriter = System.IO.File.CreateText(Application.persistentDataPath + "/" + this.snd_message_fileName);
        streamWriter.Write(this.write_message_list.Count);
        for (int i = 0; i < this.write_message_list.Count; i++)
        {
            streamWriter.Write("` {0}` {1}` {2}", this.write_message_list[i].to_user_nickname, this.write_message_list[i].send_time, this.write_message_list[i].message);
        }
        UnityEngine.Debug.Log(streamWriter.ToString());
        streamWriter.Close();
        this.readSendMessage();
    }
    /// <summary>
    /// Instantiates the compose screen prefab from Resources, gives it this object as parent and a
    /// preset recipient, and opens it; an empty nickname leaves the recipient blank.
    /// </summary>
    public void OnSendMessageVC(string nickName)
    {
        GameObject obj = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/SubView/Message/SendMessageVC"));
        SendMessageVC component = obj.GetComponent<SendMessageVC>();
        component.SetParentVC(base.gameObject);
        component.SetMessageInfo(nickName);
        component.OpenVC();
    }
    public void OnTouchWrite()
    {
        UnityEngine.Debug.Log("Write");
        this.OnSendMessageVC(string.Empty);
    }
    public void OnTouchDebug()
    {
        g.gl.PlaySound_menu_select_ok();
        this.OnSendMessageVC("admin");
    }
    /// <summary>
    /// Asks for confirmation with box 52 before clearing the current tab.
    /// </summary>
    public void OnRemoveAll()
    {
        g.gl.PlaySound_menu_select_ok();
        this.showMessageBox(MessageBoxType.OK_CANCEL, 52);
    }
    /// <summary>
    /// Deletes all received messages on the server, or clears the local sent history by writing a
    /// file whose count is 0.
    /// </summary>
    public void removeAll()
    {
        if (now_tab == 0)
        {
            string data = string.Format("{0}` {1}", g.gl.UserID, g.gl.Passwd);
            this.request_idx = MessageVC.REQUEST.REMOVE_MESSAGE_ALL;
            this.RequestToServer("message/remove_message_all.php", data);
        }
        else if (now_tab == 1)
        {
            this.snd_message_list.Clear();
            this.snd_message_item_num = 0;
            this.writeSendMessage(null);
            this.UpdateView();
        }
    }
    public void TestMessage()
    {
    }
    /// <summary>
    /// Re-enables the cameras and multi-touch that OpenVC turned off, updates the new-message
    /// badge, then destroys this screen.
    /// </summary>
    public void CloseVC()
    {
        if (g.gl != null)
        {
        }
        if (g.gmm != null)
        {
            g.gmm._mainCamera.enabled = true;
            g.gmm._buildingCamera.enabled = true;
        }
        Input.multiTouchEnabled = true;
        g.moneyVC.updateNewMark();
        UnityEngine.Object.Destroy(base.gameObject);
    }
    public void OnTouchClose()
    {
        if (g.gl != null)
        {
            g.gl.PlaySound_menu_close_cancel();
        }
        this.CloseVC();
    }
    /// <summary>
    /// Routes a confirmed box to its action by the id the opening handler used: 52 clears all, 51
    /// removes one, 53 reports.
    /// </summary>
    protected override void closeMessageYes()
    {
        base.closeMessageYes();
        if (g.gl.MessageIndex == 52)
        {
            this.removeAll();
        }
        else if (g.gl.MessageIndex == 51)
        {
            this.removeMessage();
        }
        else if (g.gl.MessageIndex == 53)
        {
            this.reportMessage();
        }
    }
    /// <summary>
    /// Kinds of request this screen sends; the last one sent decides how ResponseFromServer reads
    /// the next reply.
    /// </summary>
    private enum REQUEST
    {
        GET_MESSAGE,
        REMOVE_MESSAGE,
        REMOVE_MESSAGE_ALL,
        REPORT_MESSAGE
    }
}
