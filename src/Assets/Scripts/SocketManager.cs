/*
 * Runs a Socket.IO chat client and draws its messages in a recycled scroll list. Start binds the
 * server events and, after a one-second wait, joins the room with the player's details. GetChat
 * then replaces the history and starts a once-per-second clock from the server time, while
 * NewMessage and local sends append through AddChatMessage. Messages are kept oldest first and row
 * 0 shows the newest; fourteen row objects are reused, with row main_idx drawn by object main_idx
 * % 14. An unread count, measured against a read time saved in PlayerPrefs, is pushed to
 * g.moneyVC.
 */
using UnityEngine;
using SocketIO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SocketManager : MonoBehaviour {
	/// <summary>
	/// One chat entry; date is in seconds, matching the second-based thresholds in
	/// getUnixTimeInterval.
	/// </summary>
	class ChatUnit
	{
		public string username;
		public string message;
		public long date;
	}
	/// <summary>
	/// Number of reusable row objects; longer histories are shown by rebinding them while
	/// scrolling.
	/// </summary>
	private const int unit_num = 14;
	public InputField inputMessage;
	public RectTransform ChatUI;
	public RectTransform ChatUIBackground;
	public RectTransform rectTrScrollLayer;
	public GameObject prefabScrollUnit;
	public Image image_alliance_logo;
	public Text text_alliance_name;
	private List<ChatUIUnit> list_chat_ui;
	/// <summary>
	/// Row pitch in pixels: prefab height plus a 2-pixel gap.
	/// </summary>
	private int unit_height;
	/// <summary>
	/// First row bound to a row object; rows start_main_idx to start_main_idx + 13 are live.
	/// </summary>
	private int start_main_idx;
	/// <summary>
	/// Mirrors list_chat_msg.Count; row r reads message total_item_num - r - 1, so row 0 is the
	/// newest.
	/// </summary>
	private int total_item_num;
	private float scroll_view_height;
	/// <summary>
	/// Server time in seconds, set by GetChat and advanced by UnixTimer; also stamped on locally
	/// sent messages.
	/// </summary>
	private long current_time;

	void initUIManager()
	{
		list_chat_ui = new List<ChatUIUnit>();
		scroll_view_height = rectTrScrollLayer.sizeDelta.y;
		UpdateAllianceInfo();
		initScrollList();
	}

	void UpdateAllianceInfo()
	{
		// Returns before touching the UI when g.gl is missing, leaving logo and name unchanged.
		if(g.gl==null)
		{
			return;
		}

		if(g.gl.MyAllianceLogo>-1)
		{
			image_alliance_logo.sprite = Resources.Load<Sprite>(string.Format("Sprite/Symbol/cf_sym_{0}", g.gl.MyAllianceLogo));
			// Shows the member count against a fixed cap of 30, e.g. "Name (12/30)".
			text_alliance_name.text = string.Format("{0} ({1}/{2})", g.gl.MyAllianceName, g.gl.AllianceMemberNum, 30);
		}
		else
		{
			image_alliance_logo.sprite = null;
			text_alliance_name.text = "No Alliance!!";
		}
	}

	public void OnInputMessage()
	{
		// With no connection the typed text is discarded and the chat window closes.
		if(!socket.IsConnected)
		{
			inputMessage.text = string.Empty;
			ShowChatUI(false);
			return;
		}

		string message = inputMessage.text;
		inputMessage.text = string.Empty;

		// Empty input sends nothing; other text is shown locally at once, stamped with
		// current_time, then emitted.
		if(message.Length>0)
		{
			ChatUnit unit = new ChatUnit();
			unit.username = user_name;
			unit.message = message;
			unit.date = current_time;

			AddChatMessage(unit);
			EmitMessage(message);
		}
	}

	public void OnClose()
	{
		ShowChatUI(false);
	}

	public void ShowChatUI(bool show)
	{
		ChatUI.gameObject.SetActive(show);
		ChatUIBackground.gameObject.SetActive(show);
		if(show)
		{
			updateScrollList();
			drawScrollList();
		}
		// Runs whether the window opens or closes: while connected the unread badge drops to zero
		// and the read time advances to now.
		if(g.gl.IsChatConnected)
		{
			updateNewMessageText(0);
			UpdateReadTime();
		}
	}

	public void Reconnect()
	{
		if(!socket.IsConnected)
		{
			socket.Connect();
		}
	}

	void initScrollList()
	{
		start_main_idx = 0;
		// For example, a 60-pixel prefab gives a 62-pixel pitch.
		unit_height = (int)prefabScrollUnit.GetComponent<RectTransform>().rect.height + 2;
		for(int i=0; i<unit_num; i++)
		{
			GameObject scrollUnit = Instantiate(prefabScrollUnit);
			ChatUIUnit unit = scrollUnit.GetComponent<ChatUIUnit>();
			scrollUnit.transform.SetParent(rectTrScrollLayer.transform);
			scrollUnit.transform.localScale = Vector3.one;
			scrollUnit.transform.localPosition = new Vector3(0, -(i/3)*unit_height, 0);
			// Name "0" marks an object holding no row yet; drawScrollList skips it.
			scrollUnit.name = "0";
			list_chat_ui.Add(unit);
		}
	}

	/// <summary>
	/// Binds row main_idx to object idx, or hides the object when the row is past the last message.
	/// </summary>
	void updateScrollListUnit(int idx, int main_idx)
	{
		if(main_idx < total_item_num)
		{						
			list_chat_ui[idx].gameObject.SetActive(true);
			// Stores row + 1 in the name so drawScrollList can recover the row; 0 stays reserved
			// for unbound objects.
			list_chat_ui[idx].gameObject.name = (main_idx+1).ToString();
			
			list_chat_ui[idx].textUserName.text = list_chat_msg[total_item_num-main_idx-1].username;
			list_chat_ui[idx].textMessage.text = list_chat_msg[total_item_num-main_idx-1].message;
			list_chat_ui[idx].textDate.text = getUnixTimeInterval(list_chat_msg[total_item_num-main_idx-1].date, current_time);
			// The player's own messages get a yellow background, others grey.
			if(user_name.Equals(list_chat_msg[total_item_num-main_idx-1].username))
				list_chat_ui[idx].imageBackground.color = new Color(0.8f, 0.8f, 0.2f, 1.0f);
			else
				list_chat_ui[idx].imageBackground.color = new Color(0.8f, 0.8f, 0.8f, 1.0f);
		}
		else
		{
			list_chat_ui[idx].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Rebinds all 14 live rows from start_main_idx and sizes the content for every message, e.g.
	/// 21 messages at 62 pixels give 1302.
	/// </summary>
	void updateScrollList()
	{
		for(int i=0; i<unit_num; i++)
		{
			int main_idx = i + start_main_idx;
			// The slot follows the row modulo 14, so an object keeps its row while scrolling and
			// only rows leaving view need rebinding.
			int idx = main_idx  % unit_num;
			updateScrollListUnit(idx, main_idx);
		}

		rectTrScrollLayer.sizeDelta = new Vector2(rectTrScrollLayer.sizeDelta.x, total_item_num*unit_height);
	}

	void drawScrollList()
	{
		for(int i=0; i<unit_num; i++)
		{
			// Row r is placed at y = -r * unit_height.
			int main_idx = int.Parse(list_chat_ui[i].gameObject.name);
			if(main_idx > 0)
			{
				list_chat_ui[i].SetAnchoredPosition(0f, -(main_idx-1)*unit_height);
			}
		}
	}



	public void scrollViewDidScroll()
	{
		// Top edge of the view in content pixels, offset by half the view height.
		float scroll_pos = rectTrScrollLayer.localPosition.y - scroll_view_height / 2.0f;
		// Scrolling down: triggers when the view's bottom passes the middle of the last live row
		// and more messages remain.
		if(start_main_idx + unit_num < total_item_num && 
		   (scroll_pos + scroll_view_height) / unit_height > start_main_idx + unit_num - 0.5f)
		{
			// Example: start 0, pitch 62, bottom at 900 gives 900/62 = 14.5, minus 13.5 is 1.0, so
			// 2 rows are recycled.
			int front_count = (int)((scroll_pos + scroll_view_height) / unit_height - (start_main_idx + unit_num - 0.5f)) + 1;

			for(int i=0; i<front_count; i++)
			{
				// The object holding the row leaving the top is reused for the row entering at
				// start_main_idx + 14; rows past the end are hidden.
				updateScrollListUnit(start_main_idx % unit_num, start_main_idx + unit_num);
				start_main_idx++;
				if(start_main_idx == total_item_num-1)
					break;
			}

			drawScrollList();
		}
		else if(start_main_idx > 0 &&  
		        scroll_pos / unit_height < start_main_idx + 0.5f)
		{
			// Scrolling up uses the same half-row margin against the first live row.
			int back_count = (int)(start_main_idx + 0.5f - scroll_pos / unit_height) + 1;
			for(int i=0; i<back_count; i++)
			{
				start_main_idx--;
				// Decrementing first binds the re-entering top row into the slot its bottom row
				// vacates.
				updateScrollListUnit(start_main_idx % unit_num, start_main_idx);
				if(start_main_idx == 0)
					break;
			}
			
			drawScrollList();
		}
	}

	void updateChatTime(long _current_time)
	{
		for (int i = 0; i < unit_num; i++)
		{
			int main_idx = i + start_main_idx;
			int idx = main_idx % unit_num;
			if(main_idx < total_item_num)
			{
				list_chat_ui[idx].textDate.text = getUnixTimeInterval(list_chat_msg[total_item_num-main_idx-1].date, _current_time);
			}
		}
	}
	
	string getUnixTimeInterval(long time1, long time2)
	{
		// Intervals under 60 seconds, negative ones included, read "now"; 3700 gives "1h 1m ago"
		// and 90000 gives "1d 1h ago".
		long interval = time2 - time1;
		string ago;

		if(interval < 60)
		{
			ago = "now";
		}
		else if(interval < 3600)
		{
			ago = string.Format("{0}m ago", (interval/60));
		}
		else if(interval < 86400)
		{
			ago = string.Format("{0}h {1}m ago", (interval/3600), 
			                    ((interval%3600)/60));
		}
		else
		{
			ago = string.Format("{0}d {1}h ago", (interval/86400), 
			                    ((interval%86400)/3600));
		}

		return ago;
	}

	public SocketIOComponent socket;
	// Name of the user, will be sent to the server
	string user_name;
	// Last time we read a message from a user
	long read_chat_time = 0;
	// How many new messages remain unread
	int new_message = 0;
	private List<ChatUnit> list_chat_msg;

	void Start(){
		// Publishes this instance through g.socket_mgr; OnDestroy clears it.
		g.socket_mgr = this;
		// The list must exist before initUIManager and before any socket event adds to it.
		list_chat_msg = new List<ChatUnit>();
		initUIManager();
		
		// Bind message functions to ON events
		socket.On("new_message", NewMessage);
		socket.On("connected", OnConnected);
		socket.On("get_chat", GetChat);
		socket.On("disconnect", Disconnect);
		
		try
		{
			// A missing key yields 0; an unparsable saved value also falls back to 0, making every
			// message unread.
			read_chat_time = long.Parse(PlayerPrefs.GetString("READ_CHAT_TIME", "0"));
		}catch(Exception e)
		{
			read_chat_time = 0;
		}
		StartCoroutine(JoinChatRoom());
	}



	void OnDestroy(){
		g.socket_mgr = null;
	}

	/// <summary>
	/// On pause the read time advances only if the chat window is open, then the socket closes;
	/// resuming reconnects.
	/// </summary>
	void OnApplicationPause(bool pause){
		if(pause)
		{
			// When we leave the app, save the time we left the app
			if(ChatUI != null && ChatUI.gameObject.activeSelf)
				UpdateReadTime();
			socket.Close();
		}
		else Reconnect();
	}

	IEnumerator JoinChatRoom()
	{
		yield return new WaitForSeconds(1f);
		// Create data with user name in JSON format
		Dictionary<string, string> data = new Dictionary<string, string>();
		user_name = g.gl.User[0].nick_name;
		data["username"] = user_name;
		data["alliance_id"] = g.gl.User[0].alliance_id.ToString();
		data["user_idx"] = g.gl.UserIdx[0].ToString();
		data["db_channel"] = g.gl.ChannelNum.ToString();

		// Send JSON message create user event, server should add user to room
		socket.Emit("add_user", new JSONObject(data));
	}

	// Add a message, clearing out old messages if enough have been sent
	void AddChatMessage(ChatUnit unit)
	{
		// Clear out messages if too many
		if(list_chat_msg.Count > 20)
		{
			// Drops the oldest once more than 20 are held, so the list peaks at 21 entries.
			list_chat_msg.RemoveAt(0);
		}
		
		// Add new message to list
		list_chat_msg.Add(unit);
		total_item_num = list_chat_msg.Count;

		// While hidden only the data changes; ShowChatUI redraws when the window opens.
		if(ChatUI.gameObject.activeSelf)
		{
			updateScrollList();
			drawScrollList();
		}
	}
	
	void AddChatMessage(string username,string message, string date) {
		// Create new message and unit
		ChatUnit unit = new ChatUnit();
		unit.username = username;
		unit.message = message;
		unit.date = long.Parse(date);
		AddChatMessage(unit);
	}



    // Sends chat message to all players
    public void EmitMessage(string message){
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["message"] = message;
        socket.Emit("new_message", new JSONObject(data));
    }
    public void UpdateReadTime() {
		// Persisted so unread counts survive restarts.
		read_chat_time = current_time;
		PlayerPrefs.SetString("READ_CHAT_TIME", read_chat_time.ToString());
	}

	// When connected, print the event to our own local console
	public void OnConnected(SocketIOEvent e) {
		Debug.Log("[SocketIO] OnConnected received: " + e.name + " " + e.data);
		g.gl.IsChatConnected = true;
		// Every connection rejoins the room, besides the join started in Start.
		StartCoroutine(JoinChatRoom());
	}

	// When a new message is received post it to the chat window
	public void NewMessage(SocketIOEvent e){
        Debug.Log("[SocketIO] NewMessage received: " + e.name + " " + e.data);
        // Payload-less events are ignored; time arrives as a string and must parse as a number.
        if (e.data == null) { return; }
        ChatUnit unit = new ChatUnit();
		unit.username = e.data.GetField("username").str;
		unit.message = e.data.GetField("message").str;
		unit.date = long.Parse(e.data.GetField("time").str);
        Debug.Log(unit.username + " " + unit.message);
		AddChatMessage(unit);

		// Increment counter if the chat window is not currently open
		if(ChatUI != null && !ChatUI.gameObject.activeSelf) {
			updateNewMessageText(new_message+1);
		}
	}
	
	public void GetChat(SocketIOEvent e){
		Debug.Log("[SocketIO] GetChat received: " + e.name + " " + e.data);
		if (e.data == null) { return; }
		current_time = long.Parse(e.data.GetField("time").str);
		
		List<JSONObject> list_chat = e.data.GetField("res").list;	
		list_chat_msg.Clear();
		total_item_num = 0;
		// Walks backwards, so server element 0 is appended last and shows as the newest row; the
		// 21-entry cap drops the tail of the server list.
		for(int i=list_chat.Count-1; i>=0; i--)
		{
			AddChatMessage(list_chat[i].GetField("username").str,
			               list_chat[i].GetField("content").str, 
			               list_chat[i].GetField("date").str);
		}
		
		updateNewMessageText(getNewMessageNum());
		// Stopping by name before starting keeps a single UnixTimer after repeated history loads.
		StopCoroutine("UnixTimer");
		StartCoroutine("UnixTimer");
	}

	public void Disconnect(SocketIOEvent e) {
		g.gl.IsChatConnected = false;
		if(ChatUI != null && ChatUI.gameObject.activeSelf) {
			ShowChatUI(false);
		}
	}
	
	IEnumerator UnixTimer()
	{
		while(true)
		{
			yield return new WaitForSeconds(1f);
			current_time++;
			if(ChatUI.gameObject.activeSelf)
			{
				updateChatTime(current_time);
			}
		}
	}

	void updateNewMessageText(int _new_message)
	{
		new_message = _new_message;
		if(g.moneyVC!=null)
		{
			g.moneyVC.updateChatButton(new_message);
		}
	}
	int getNewMessageNum()
	{
		int num = 0;
		// Counts from the newest backwards and stops at the first message not newer than the read
		// time; dates 100, 200, 300 with read time 150 give 2.
		for(int i=list_chat_msg.Count-1; i>=0; i--)
		{
			if(list_chat_msg[i].date > read_chat_time)
			{
				num++;
			}
			else
			{
				break;
			}
		}
		if(num>99) num = 99;
		return num;
	}
}
