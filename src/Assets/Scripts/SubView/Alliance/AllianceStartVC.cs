/*
 * Builds the screen for founding an alliance: the player enters a name, picks a symbol and pays a
 * gold amount, then sends a create request to the server. Name and symbol changes go through
 * UpdateView or InputFieldEditingDidEnd, which enable the start button only when the name is valid
 * and a symbol is chosen. The symbol picker is a separate prefab that reports back through
 * ChangeLogo. Confirming message 103 sends the request; ResponseFromServer stores the new alliance
 * in g.gl. When the success message 126 closes, ChangeViewByMessageClose refreshes the alliance
 * list and destroys this screen.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AllianceStartVC : NetworkObject {
    public Image image_symbol;
    public InputField alliance_name;
    public MinusPlusManager gold_minus_plus_manager;
    public Button button_start;

    public Text text_minimum_gold_wing;
    public Text text_minimum_silver_wing;

    public Text[] text_language;

    /// <summary>
    /// Must be set by whoever opens this screen: OnTouchStart does nothing while it is null, and a
    /// successful creation calls its UpdateView.
    /// </summary>
    private AllianceVC alliance_list_vc;

    public AllianceVC allianceListVC{
        get{return this.alliance_list_vc;}
        set{this.alliance_list_vc = value;}
    }

    //REQUEST
    private enum REQUEST{
        CREATE_ALLIANCE
    }
    /// <summary>
    /// Records the pending request so ResponseFromServer knows how to read the reply.
    /// </summary>
    private REQUEST request_idx;

    /// <summary>
    /// -1 means no symbol picked yet, which keeps the start button disabled until ChangeLogo
    /// receives an index of 0 or more.
    /// </summary>
    private int logo_idx = -1;
	
	// Use this for initialization
	void Start () {
        if(g.gl != null){
            // Wings are counted here in units of 100, so 1250 wings allows at most 12 on the
            // counter.
            gold_minus_plus_manager.MaximumValue = g.gl.User[0].wings / 100;
            gold_minus_plus_manager.setChangeValue(g.gl.User[0].wings / 100);
        }

	  UpdateView();

		//Font
		InitLanguage();
	}

	/// <summary>
	/// font 적용
	/// </summary>
	private void InitLanguage(){
		// text_language needs at least six entries or this throws.
		text_language [0].text = g.sub_lang.getString ("alliance_start_message_0");
		text_language [1].text = g.sub_lang.getString ("alliance_start_message_1");
		text_language [2].text = g.sub_lang.getString ("alliance_start_message_2");
		text_language [3].text = g.sub_lang.getString ("alliance_start_message_3");
		text_language [4].text = g.sub_lang.getString ("alliance_start_message_4");
		text_language [5].text = g.sub_lang.getString ("alliance_start_message_5");
	}

	/// <summary>
	/// 버튼 관련 뷰 업데이트
	/// </summary>
    private void UpdateView()
    {
        // The button is enabled only when all three hold: no backtick in the name, at least 2
        // characters, and a symbol chosen.
        if(this.CheckValidString(alliance_name.text) && alliance_name.text.Length >= 2 && logo_idx >= 0){
            SetGui.SetButton(button_start, true);
        }else{
            SetGui.SetButton(button_start, false);
        }
    }

    /// <summary>
    /// Runs when editing ends; unlike UpdateView it also shows a message, and it clears a name that
    /// contains a forbidden character.
    /// </summary>
    public void InputFieldEditingDidEnd()
    {
        if(this.CheckValidString(alliance_name.text)){
            if(alliance_name.text.Length < 2){
                SetGui.SetButton(button_start, false);
                showMessageBox(2, 98); //2자 이상으로 입력해주세요.
            }else if(logo_idx >= 0){
                SetGui.SetButton(button_start, true);
            }else{
                SetGui.SetButton(button_start, false);
            }
        }else{
            SetGui.SetButton(button_start, false);
            alliance_name.text = string.Empty;
            showMessageBox(2, 99); //해당 문자는 입력하실 수 없어요.
        }
    }

    bool CheckValidString(string str){
        // The backtick is the field separator in the request body and in the server reply, so a
        // name containing one would shift every later field.
        string check_string = "`";
        for(int i = 0; i < str.Length; i++){
            for(int j = 0; j < check_string.Length; j++){
                if(str[i] == check_string[j]){
                    return false;
                }
            }
        }
        return true;
    }

	public void OnTouchSelectSymbol()
	{
        if(g.gl != null){
            g.gl.PlaySound_menu_select_ok();
        }
        // The picker gets a reference back to this screen so that its selection can call
        // ChangeLogo.
        GameObject prefab = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/SubView/Alliance/AllianceSymbolSelectVC"));
		prefab.GetComponent<AllianceSymbolSelectVC> ().allianceStartVC = this;
	}

	public void OnTouchStart()
    {
        if(g.gl == null){
            return;
        }

        if(alliance_list_vc == null){
            return;
        }

        if (alliance_name.text.Length < 2) {
			showMessageBox(2, 98); //2자 이상으로 입력해주세요.
			return;
		}

		// Nothing is sent yet; the create request goes out only when the player confirms this
		// message in closeMessageYes.
		showMessageBox(MessageBoxType.OK_CANCEL, 103); //가입하실때 지불한 골드는 반환되지 않습니다.\n[C4A232]골드[-]를 지불하고 경연을 시작하실래요?
	}

	public void OnTouchBack(){
        if(g.gl != null){
            g.gl.PlaySound_menu_close_cancel();
        }
        this.CloseVC();
	}

    void CloseVC(){
        Destroy(gameObject);
    }

    protected override void closeMessageYes()
    {
        base.closeMessageYes();

        if(g.gl.MessageIndex == 103){ //경연을 시작하시겠어요?
            // Converts the two displayed parts into one amount, e.g. gold "3" and silver "25" give
            // 3*100+25 = 325.
            int gold_num = int.Parse(text_minimum_gold_wing.text) * 100 + int.Parse(text_minimum_silver_wing.text);
            // Field order is name, symbol index, amount, user id, password, each separated by "`
            // ".
            string post_content = string.Format("{0}` {1}` {2}` {3}` {4}", alliance_name.text, logo_idx, gold_num, g.gl.UserID, g.gl.Passwd);
            request_idx = REQUEST.CREATE_ALLIANCE;
            RequestToServer("alliance/create_alliance.php", post_content);
        }
    }

    protected override void ChangeViewByMessageClose()
    {
        base.ChangeViewByMessageClose();

        // Waits until the success message closes before refreshing the list and removing this
        // screen.
        if(g.gl.MessageIndex == 126){ //모임을 만들었어요.
            alliance_list_vc.UpdateView();
            this.CloseVC();
        }
    }

    public void ChangeLogo(int idx){
        logo_idx = idx;

        if(logo_idx >= 0){
            // Uses the same sprite path pattern as the symbol picker, so index n shows cf_sym_n.
            image_symbol.sprite = Resources.Load<Sprite>(string.Format("Sprite/Symbol/cf_sym_{0}", logo_idx));
        }

        this.UpdateView();
    }

    protected override void ResponseFromServer(string content)
    {
        if(request_idx == REQUEST.CREATE_ALLIANCE){            
            // The last field holds the status; on success the first field is the new alliance id,
            // e.g. "57` create_alliance_ok" gives id 57.
            string[] res = Regex.Split(content, "` ");
            
            if(res[res.Length-1].Equals("create_alliance_ok")){
                showDelayMessageBox(MessageBoxType.OK, 126, 1); //모임을 만들었어요.
                g.gl.User[0].alliance_id = int.Parse(res[0]);
                g.gl.MyAllianceLogo = logo_idx;
                g.gl.MyAllianceName = alliance_name.text;
                g.gl.MyAllianceMasterIdx = g.gl.UserIdx[0];
                g.gl.AllianceMemberNum = 1;
                
                // Resets the stored chat read time, since this player is now in a new alliance.
                PlayerPrefs.SetString("READ_CHAT_TIME", "0");
                
                if(g.gl.IsChatConnected){
                    g.gmui.loadChatVC();
                }
                
                g.moneyVC.updateChatButton();
            }else if(res[res.Length-1].Equals("used_alliance_name")){
                showDelayMessageBox(2, 173); //이미 사용중인 이름이에요.
            }else{
                ShowNetworkErrorMsg(content);
            }
        }
    }
}
