using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

// a unit's label on the world canvas: name, level and the Info button, shown while the unit is selected
public class UnitLabelManager : MonoBehaviour
{
	public CanvasGroup canvas;
	public Text _textName;
	public Text _textLevel;
	public Button btnInfo;
	public Unit unit;

	void Update()
	{
		transform.position = unit.unit_center;
	}

	public void OpenLabel()
	{
		_textName.text = g.gl.UnitName[unit.model];
		_textLevel.text = unit.level.ToString();
		transform.position = unit.unit_center;
		canvas.alpha = 0.0f;
		gameObject.SetActive(true);
		canvas.DOFade(1.0f, g.gmm.canvas_tween_time);
	}

	public void CloseLabel()
	{
		gameObject.SetActive(false);
	}

	public void unitMovingFadeOut()
	{
		canvas.DOFade(0.0f, g.gmm.canvas_tween_time);
	}

	public void unitMovingFadeIn()
	{
		canvas.DOFade(1.0f, g.gmm.canvas_tween_time);
	}

	public void OnClickUnitInfo()
	{
		g.gmui.OnClickUnitInfo(unit);
	}
}
