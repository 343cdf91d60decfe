using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Base: select, move, build, upgrade, finish now, collect, info, command-center repair, units; and their refusals.
public class BaseTests : GameTest
{
	static Vector2 OnScreen(float x, float y) { Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0, y)); return new Vector2(p.x, p.y); }

	// a finger on the map at cell (x, y): a tap, or a long press dragged to cell (tx, ty)
	static void Tap(float x, float y) { EngineHost.Tap(OnScreen(x, y)); EngineHost.RunFrames(10); }
	static void Hold(float x, float y, float tx, float ty) { EngineHost.Hold(OnScreen(x, y), OnScreen(tx, ty), 1, 0.5f); EngineHost.RunSeconds(2); }

	[Fact]
	public void AUnitIsSelectedMovedAndShowsItsInfo()
	{
		NewPlayer();
		Me.units.Add(new Player.Unit { idx = 1, model = 0, cell_x = 6, cell_y = 6, health = 200 });
		Restart();
		LogIn();
		Unit unit = Find<Unit>();
		Assert.Equal(new Vector3(6, 0, 6), unit.transform.localPosition);
		Assert.Equal(2, g.gl.AvailableCell[16, 16]);

		Hold(6, 6, 8, 5);
		Until(() => Me.units[0].cell_x == 8);
		Assert.Equal(5, Me.units[0].cell_y);
		Assert.Equal(new[] { 0, 2 }, new[] { g.gl.AvailableCell[16, 16], g.gl.AvailableCell[15, 18] });
		Assert.Same(unit.gameObject, g.gmm.select_object);
		UnitLabelManager label = g.unm.unit_canvas_obj_list[0].GetComponent<UnitLabelManager>();
		Assert.Equal("Tank", label._textName.text);

		Press(label.btnInfo);
		UnitInfoVC vc = Find<UnitInfoVC>();
		Assert.Equal(new[] { "1", "200", "16", "3" }, new[] { vc.textLevel.text, vc.textHp.text, vc.textAttack.text, vc.textAttackRange.text });
		vc.OnTouchClose();
		Tap(0, 8);
		Assert.Null(g.gmm.select_object);
		Assert.False(label.gameObject.activeSelf);
		NoErrors();
	}
}
