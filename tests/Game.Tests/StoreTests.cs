/*
 * Tests the store and builder screens. OpenStore waits until the InAppVC object exists and shows a
 * price, Buy presses an item and expects a given message box, and PlayerWith sets medals, and
 * optionally an academy, on the server record before reloading. Medal packs go through the Phone
 * object and the server's paid_orders, while resources and builders are paid in medals. Each test
 * checks the client's globals against the server record.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The store (LoadInAppVC): packs and prices, resources for medals, medals through the billing stand-in; builders.
public class StoreTests : GameTest
{
	// the HUD's store button; the store once the phone answered its price query
	static InAppVC OpenStore()
	{
		g.gmui.onClickStore();
		InAppVC vc = null;
		// The assignment inside the condition keeps the found view; waiting for textCost means the
		// price query has come back.
		Until(() => (vc = GameObject.Find("InAppVC")?.GetComponent<InAppVC>()) != null && vc.textCost != null);
		return vc;
	}

	static MessageMgr Buy(InAppVC vc, int item, int idx)
	{
		Press(vc.inapp_items[item].btnBuy);
		return Box(idx);
	}

	// a player whose server record has these medals (and an academy: doctors)
	static void PlayerWith(int medal, bool academy = false)
	{
		NewPlayer();
		Me.medal = medal;
		// The model 6 building at idx 5 makes the doctor item, index 9, visible.
		if (academy)
			Me.buildings.Add(new Player.Bldg { idx = 5, model = 6, level = 1, cell_x = 5, cell_y = 5, health = 600 });
		Restart();
		LogIn();
	}

	[Fact]
	public void StoreShowsThePacksWithTheStorePrices()
	{
		NewPlayer();
		InAppVC vc = OpenStore();
		Assert.Equal(new[] { "$0.99", "$4.99", "$9.99", "$19.99", "$49.99" }, vc.inapp_items.Take(5).Select(i => i.textCost.text));
		Assert.Equal("Medals +6,500", vc.inapp_items[4].textResources.text);
		Assert.Equal(new[] { "Gold +1,500", "Gold +1,000", "Iron +1,500", "Iron +1,000" }, vc.inapp_items.Skip(5).Take(4).Select(i => i.textResources.text));
		Assert.Equal(new[] { "15", "10", "15", "10" }, vc.inapp_items.Skip(5).Take(4).Select(i => i.textCost.text));
		Assert.False(vc.inapp_items[9].gameObject.activeSelf);	// no academy, no doctors
		NoErrors();
	}

	[Fact]
	public void StoreWithoutPricesSaysSoAndSellsNoMedals()
	{
		NewPlayer();
		Phone.ProductPrices = new string[0];
		g.gmui.onClickStore();
		Close(15);
		Assert.False(Find<InAppVC>().inapp_items[0].btnBuy.interactable);
		NoErrors();
	}

	[Fact]
	public void ResourcesAreBoughtWithMedals()
	{
		PlayerWith(1000, academy: true);
		InAppVC vc = OpenStore();
		MessageMgr box = Buy(vc, 5, 60);
		Assert.Equal("15", box.textButtonMedal.text);
		Press(box.buttonMedal);
		Until(() => g.gl.User[0].gold == 3000);
		Press(Buy(vc, 8, 60).buttonMedal);
		Until(() => g.gl.User[0].iron == 3000);
		Press(Buy(vc, 9, 60).buttonMedal);
		Until(() => g.gl.User[0].doctor == 1);
		// Worked: 1,000 less 15 for gold, 10 for iron and 700 for one doctor leaves 275; gold
		// stops at 3,000 although 2,000 + 1,500 would pass it.
		Assert.Equal(1000 - 15 - 10 - 700, g.gl.User[0].medal);
		Assert.Equal(new[] { 3000, 3000, 1, 275 }, new[] { Me.gold, Me.iron, Me.doctor, Me.medal });
		Assert.False(vc.inapp_items[5].btnBuy.interactable);	// the storage is full
		NoErrors();
	}

	[Fact]
	public void ResourcesNeedEnoughMedals()
	{
		// 12 medals are short of the 15 the gold pack costs, so the box is only acknowledged,
		// nothing changes and the store stays open.
		PlayerWith(12);
		InAppVC vc = OpenStore();
		Press(vc.inapp_items[5].btnBuy);
		Ok(58);
		EngineHost.RunSeconds(1);
		Assert.Equal(new[] { 2000, 12 }, new[] { Me.gold, Me.medal });
		Assert.Same(vc, Find<InAppVC>());
		NoErrors();
	}

	[Fact]
	public void UnpaidMedalsAreNotAdded()
	{
		NewPlayer();
		InAppVC vc = OpenStore();
		MessageMgr box = Buy(vc, 0, 59);
		Assert.Equal("$0.99", box.textButtonMedal.text);
		Assert.True(EngineHost.Press(box.buttonMedal));
		// IsInAppPurchase is set while the purchase is pending and cleared within a second when
		// nothing is paid.
		Assert.True(g.gl.IsInAppPurchase);
		EngineHost.RunSeconds(1);
		Assert.False(g.gl.IsInAppPurchase);
		Assert.Equal(100, g.gl.User[0].medal);
		Assert.Equal(100, Me.medal);

		// A receipt sent straight to the handler for an order the server has not recorded is
		// refused with box 15 and the unpaid_receipt text.
		vc.SendMessage("unityInAppPurchase", "{\"orderId\":\"GPA.made-up\",\"productId\":\"4\"}");	// a receipt the store never paid
		Close(15);
		Assert.Equal("unpaid_receipt", g.gl.MessageAdd);
		Assert.Equal(new[] { 100, 100 }, new[] { g.gl.User[0].medal, Me.medal });
		NoErrors();
	}

	[Fact]
	public void PaidMedalsAreAddedOncePerReceipt()
	{
		NewPlayer();
		InAppVC vc = OpenStore();
		const string receipt = "{\"orderId\":\"GPA.3301-0001\",\"productId\":\"2\"}";
		// The order is listed as paid on the server and the phone answers the next purchase with
		// this receipt; pack 2 then adds 1,200 to the starting 100.
		server.paid_orders.Add("GPA.3301-0001");
		Phone.ArmPaidPurchase(receipt);
		Press(Buy(vc, 2, 59).buttonMedal);
		Assert.Equal("You received 1,200 Medals.", Box(14).textMessage.text);
		Close(14);
		Assert.Equal(1300, g.gl.User[0].medal);
		Assert.Equal(1300, Me.medal);

		// The same receipt a second time is refused, and the medals stay at 1,300.
		Phone.ArmPaidPurchase(receipt);
		Press(Buy(vc, 2, 59).buttonMedal);
		Close(15);
		Assert.Equal(1300, Me.medal);
		NoErrors();
	}

	[Fact]
	public void BuildersAreHiredFor300Then500Medals()
	{
		NewPlayer();
		Me.max_builder = 1;
		Me.medal = 1000;
		Restart();
		LogIn();
		g.gmui.onClickBuilderPlus();
		InAppBuilderVC vc = Find<InAppBuilderVC>();
		Assert.Equal("300", vc.inapp_items[0].textCost.text);
		Press(vc.inapp_items[0].btnBuy);
		Press(Box(61).buttonMedal);
		Until(() => g.gl.User[0].max_builder == 2);
		Assert.Equal("500", vc.inapp_items[0].textCost.text);
		Press(vc.inapp_items[0].btnBuy);
		Press(Box(61).buttonMedal);
		Until(() => g.gl.User[0].max_builder == 3);
		Assert.False(vc.inapp_items[0].btnBuy.interactable);
		// Worked: 1,000 less 300 and then 500 leaves 200; with three builders the buy button is
		// disabled and the HUD plus button gives box 62 instead.
		Assert.Equal(new[] { 3, 200 }, new[] { Me.max_builder, Me.medal });
		vc.OnTouchClose();
		g.gmui.onClickBuilderPlus();
		Close(62);
		NoErrors();
	}

	[Fact]
	public void BuilderRefusalsAndNoCheats()
	{
		NewPlayer();
		g.gmui.onClickBuilderPlus();
		InAppBuilderVC vc = Find<InAppBuilderVC>();
		Assert.False(vc.btnMedalCheat.gameObject.activeSelf);
		Assert.False(vc.btnDoctorCheat.gameObject.activeSelf);
		vc.OnTouchMedalPlus();
		Close(15);
		Assert.Equal(100, Me.medal);
		Press(vc.inapp_items[0].btnBuy);
		// With 100 medals a 300-medal builder cannot be paid; confirming the box closes the
		// builder screen and opens the store.
		Ok(58);
		Until(() => GameObject.Find("InAppVC") != null);
		Assert.Null(Find<InAppBuilderVC>());
		Assert.Equal(2, Me.max_builder);
		NoErrors();
	}
}
