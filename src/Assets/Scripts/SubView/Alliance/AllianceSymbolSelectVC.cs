/*
 * Shows a scrolling grid of alliance symbols, 8 per row, and passes the picked index back to the
 * AllianceStartVC that opened it. A fixed pool of 6 rows of buttons is created once. Each data row
 * is drawn into pool slot row % 6, and scrollViewDidScroll moves rows between slots as the list
 * scrolls. Each button's name holds its 1-based symbol number. drawScrollList positions buttons by
 * that name, and OnSelectLogo reads it back from the clicked button. Start must run
 * initScrollList, updateScrollList and drawScrollList in that order, because each step relies on
 * the arrays and names set by the one before.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AllianceSymbolSelectVC : MonoBehaviour {
	/// <summary>
	/// Number of pooled rows; each row holds 8 buttons.
	/// </summary>
	private const int unit_num = 6;
	public RectTransform rectTrScrollLayer;
	public GameObject prefabScrollUnit;

    private Button[] buttonLogo;
    private Image[] imageLogo;
    private RectTransform[] rectTrLogo;

	private AllianceStartVC alliance_start_vc;

    private int total_item_num;
    private int unit_height;

    public AllianceStartVC allianceStartVC{
        get{return this.alliance_start_vc;}
        set{this.alliance_start_vc = value;}
    }

    private int start_main_idx;
    
    // Use this for initialization
    void Start () {
        // 8 columns times unit_num rows, so 48 buttons.
        this.buttonLogo = new Button[8 * unit_num];
        this.imageLogo = new Image[8 * unit_num];
        this.rectTrLogo = new RectTransform[8 * unit_num];

        // There are as many data rows as pooled rows, so symbols 0 to 47 can be shown.
        this.total_item_num = unit_num;
        this.scroll_view_height = rectTrScrollLayer.sizeDelta.y;

        this.initScrollList();
        this.updateScrollList();
		this.drawScrollList();
    }

    public void OnSelectLogo(){
        if(this.alliance_start_vc == null){
            return;
        }
        
        if(g.gl != null){
            g.gl.PlaySound_item_select();
        }

        GameObject button = EventSystem.current.currentSelectedGameObject;
        // Names are 1-based, so name "10" selects symbol index 9.
        int idx = int.Parse(button.name) - 1;
        alliance_start_vc.ChangeLogo(idx);

        this.CloseVC();
    }

    private void initScrollList(){
        this.start_main_idx = 0;
        // The extra 8 pixels are spacing; each cell is then sized as a square of this height.
        this.unit_height = (int)(prefabScrollUnit.GetComponent<RectTransform>().rect.height) + 8;
        
        for(int j = 0; j < unit_num; j++){
            for(int i = 0; i < 8; i++){
                GameObject new_unit = GameObject.Instantiate(prefabScrollUnit);
                buttonLogo[j * 8 + i] = new_unit.GetComponent<Button>();
                // Every button shares one handler, which finds the clicked button through the
                // EventSystem's selected object.
                buttonLogo[j * 8 + i].onClick.AddListener(() => OnSelectLogo());

                imageLogo[j * 8 + i] = buttonLogo[j * 8 + i].transform.FindChild("Logo").GetComponent<Image>();
                rectTrLogo[j * 8 + i] = new_unit.GetComponent<RectTransform>();
                
                new_unit.transform.SetParent(rectTrScrollLayer.transform);
                rectTrLogo[j * 8 + i].sizeDelta = new Vector2(this.unit_height, this.unit_height);
                buttonLogo[j * 8 + i].transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// idx is the pool slot (0 to 5) and main_idx is the data row drawn into it.
    /// </summary>
    private void updateScrollListUnit(int idx/*0~5*/, int main_idx){
        if(main_idx < total_item_num){
            for(int i = 0; i < 8; i++){
                this.buttonLogo[idx * 8 + i].gameObject.SetActive(true);
                // Symbol index is main_idx*8+i, e.g. row 2, column 3 loads cf_sym_19.
                this.imageLogo[idx * 8 + i].sprite = Resources.Load<Sprite>(string.Format("Sprite/Symbol/cf_sym_{0}", (main_idx * 8 + i)));
                buttonLogo[idx * 8 + i].gameObject.name = (main_idx * 8 + i + 1) + ""; //desc용 index이므로 +1해준다.

                // Resources.Load returns null when no sprite exists at that path, so buttons
                // without a symbol are hidden.
                if(imageLogo[idx * 8 + i].sprite == null){ //할당받지 않은 이미지는 보이지 않도록 해준다.
                    buttonLogo[idx * 8 + i].gameObject.SetActive(false);
                }
            }
        }else{
            for(int i = 0; i < 8; i++){
                this.buttonLogo[idx * 8 + i].gameObject.SetActive(false);
            }
        }
    }

    private void updateScrollList(){
        for(int i = 0; i < unit_num; i++){
            int main_index = i + this.start_main_idx;
            // Row r always uses slot r % 6, e.g. row 7 reuses slot 1.
            int unit_index = main_index % unit_num;
            this.updateScrollListUnit(unit_index, main_index);
        }

        // Content height leaves one extra row, e.g. 6 rows give 7*unit_height.
        rectTrScrollLayer.sizeDelta = new Vector2(rectTrScrollLayer.sizeDelta.x, (this.total_item_num + 1) * this.unit_height);
    }

    private void drawScrollList(){
        foreach(RectTransform rectTransform in this.rectTrLogo){
            int idx = int.Parse(rectTransform.gameObject.name);
            // Position comes from the 1-based name: name 10 gives column 1, x = unit_height-309,
            // and row 1, y = -(unit_height+48).
            rectTransform.localPosition = new Vector3((idx - 1) % 8 * this.unit_height - 309, -((idx - 1) / 8 * this.unit_height + 48 ), 0);
        }
    }

    float scroll_view_height;
    public void scrollViewDidScroll(){
        // Converts the layer's offset into a measure that is divided by unit_height below to find
        // which rows are visible.
        float localPositionY = rectTrScrollLayer.localPosition.y - this.scroll_view_height / 2;

        // Scrolls forward only when rows exist beyond the pool; with total_item_num equal to
        // unit_num this condition is false.
        if (this.start_main_idx + unit_num < this.total_item_num && ((localPositionY + this.scroll_view_height) / this.unit_height) >  this.start_main_idx + unit_num - 0.5f){ //0.5는 arbitery value
            int change_unit_num = (int)((((localPositionY + this.scroll_view_height) / this.unit_height) - ((float)this.start_main_idx + unit_num - 0.5f))) + 1;

            for(int i = 0; i < change_unit_num; i++){
                // Reuses the slot of the row leaving the top to draw the row just below the
                // current bottom.
                this.updateScrollListUnit(this.start_main_idx % unit_num, this.start_main_idx + unit_num);
                this.start_main_idx++;

                if(this.start_main_idx == this.total_item_num - 1){
                    break;
                }
            }
            
            this.drawScrollList();
        } else if(this.start_main_idx > 0 && (localPositionY / this.unit_height) < this.start_main_idx + 0.5f){ //0.5는 arbitery value
            // The backward case mirrors the forward one: it steps start_main_idx down and redraws
            // that row into its own slot, stopping at row 0.
            int change_unit_num = (int)((((float)this.start_main_idx + 0.5f) - (localPositionY / this.unit_height))) + 1;

            for(int i = 0; i < change_unit_num; i++){
                this.start_main_idx--;
                this.updateScrollListUnit(this.start_main_idx % unit_num, this.start_main_idx);

                if(this.start_main_idx == 0){
                    break;
                }
            }
			
            this.drawScrollList();
        }
    }

	public void OnTouchBack(){
		if(g.gl != null){
			g.gl.PlaySound_menu_close_cancel();
		}
		this.CloseVC();
	}

    void CloseVC()
    {
        Destroy(gameObject);
    }
}
