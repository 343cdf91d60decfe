/*
 * Holds one achievement row's widgets and forwards its accept button to the AchievementVC four
 * parents up, passing the row's GameObject name as the achievement index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TG;
using TGDate;
using TGExtensions;

public class AchievementContent : MonoBehaviour
{
	public Image background;
	public Image image_quest;
	public Image[] image_star;
	public Text text_progress;
	public Text text_reward;
	public Text[] text_language;
	public Button button_accept;
	
	//-------------------------------------------------------
	public void OnTouchAccept()
	{
		if(g.gl != null)
			g.gl.PlaySound_reward_collect();
		
		// The row's name must be its integer index; int.Parse throws if it is not.
		int achievement_idx = int.Parse(this.name);
		
		transform.parent.parent.parent.parent.GetComponent<AchievementVC>().RequestAccept(achievement_idx);
	}
}
