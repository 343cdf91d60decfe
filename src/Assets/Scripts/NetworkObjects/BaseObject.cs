/*
 * Base of screens: it opens message boxes by group and index, routes their buttons to overridable
 * handlers, and checks resource shortfalls that can be paid with medals.
 */
using System.Collections;
using UnityEngine;

public class BaseObject : MonoBehaviour
{
	public void showMessageBox(int type, int idx)
	{
		g.gl.MessageGroup = type;
		g.gl.MessageIndex = idx;

		MessageMgr box = Instantiate(Resources.Load<GameObject>("Prefabs/Misc/MessageMgr")).GetComponent<MessageMgr>();
		// The box's group and index are written back before the handler runs, since other boxes
		// may change these globals meanwhile; subclasses read them to tell boxes apart.
		box.setFunction(() => {
			box.closeMessage();
			g.gl.MessageGroup = type;
			g.gl.MessageIndex = idx;
			closeMessageYes();
		});
		box.setCloseFunction(() => {
			box.closeMessage();
			g.gl.MessageGroup = type;
			g.gl.MessageIndex = idx;
			ChangeViewByMessageClose();
		});
		// Cancel only closes the box and calls no handler.
		box.setCancelFunction(box.closeMessage);
	}

	public void showDelayMessageBox(int type, int idx, float delay = 0.5f)
	{
		StartCoroutine(DelayMessageBox(type, idx, delay));
	}

	IEnumerator DelayMessageBox(int type, int idx, float delay)
	{
		yield return new WaitForSeconds(delay);
		showMessageBox(type, idx);
	}

	protected virtual void closeMessageYes()
	{
	}

	protected virtual void ChangeViewByMessageClose()
	{
	}

	public bool IfLackOfResources(int gold, int iron, int doctor)
	{
		g.LackGold = 0;
		g.LackIron = 0;
		g.RequiredMedal = 0;

		// A doctor shortfall cannot be bought with medals, so the check ends here.
		if (doctor > 0) {
			showMessageBox(2, 44);
			return true;
		}

		g.LackGold = Mathf.Max(gold, 0);
		g.LackIron = Mathf.Max(iron, 0);
		// Gold and iron shortfalls are priced together. Zero means nothing is lacking, so
		// returning false lets the caller go on.
		g.RequiredMedal = g.GoldToMedal(g.LackGold) + g.IronToMedal(g.LackIron);
		if (g.RequiredMedal == 0)
			return false;

		g.gl.MessageAdd = g.sub_lang.getString(g.LackGold > 0 ? "gold" : "iron");
		showMessageBox(4, 43);
		return true;
	}

	public void LoadInAppVC()
	{
		Instantiate(Resources.Load<GameObject>("Prefabs/SubView/InApp/InAppVC")).GetComponent<InAppVC>().OpenVC();
	}
}
