/*
 * Tests the plane, the boat and a plain vehicle moving along paths. It covers availability,
 * sending and summoning, skipping path nodes, and the plane's effects in flight. It also covers
 * how the orders window, the port window and tutorial steps drive boat and board quests. Make
 * starts a player at a level with a vehicle created during scene setup. Port is where the boat
 * rests, Sea is where it waits once sent away, and Open lists the names of the open windows.
 */
using System;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class VehicleTests : GameTest
{
	static readonly Vector3 Port = Scene.PortAt, Sea = new Vector3(40, 0, -20);

	T Make<T>(Func<T> make, int lvl)
	{
		// The closure assigns v during Start's setup, so the vehicle is known when Start returns.
		T v = default;
		Start("{\"lvl\":" + lvl + "}", () => v = make());
		return v;
	}

	static string Open() => string.Join(",", WindowBase.Opened.Select(w => w.GetType().Name));

	[Fact]
	public void Plane()
	{
		var p = Make(Scene.Plane, 2);
		Assert.True(p.available && p.GetComponent<Collider>().enabled);
		Assert.Equal(Scene.PlaneAt, p.transform.position);
		Tap(Scene.PlaneAt);
		Assert.Equal("UIOrdersInterface", Open());
		WindowBase.Opened.Single().Close(true);
		GameObject.Find("PlanePath").GetComponent<BezierPath>().nodes[0].position = new Vector3(-40, 1, 36);
		// Cleared so only this flight's sounds are checked: engine, then arrival.
		AudioController.Played.Clear();
		int back = 0, dust = 0;
		bool tilt = false, trail = false;
		var prop = p.transform.Find("Propeller");
		var turn = prop.localRotation;
		p.onReturn += () => back++;
		p.TryCall();
		Tap(Scene.PlaneAt);
		// While the plane is flying, tapping its spot opens no window.
		Assert.Equal("", Open());
		// Time.time under 99 bounds the loop. Dust must play exactly while the plane is low (y
		// under 2.5) with z between 28 and 37.
		while (!p.available && Time.time < 99)
		{
			Host.Frame();
			var x = p.transform.position;
			bool need = x.z > 28 && x.z < 37 && x.y < 2.5f;
			Assert.Equal(need, p.particle.isPlaying);
			dust += need ? 1 : 0;
			tilt |= p.transform.Find("Tilt").localRotation != Quaternion.identity;
			trail |= p.transform.Find("Trail").gameObject.activeSelf;
		}
		Assert.True(dust > 0 && tilt && trail && back == 1 && p.GetComponent<Collider>().enabled);
		Assert.NotEqual(turn, prop.localRotation);
		Assert.Equal(new[] { "engine", "arrival" }, AudioController.Played);
		// Two frames after landing the propeller has stopped turning, and the trail and audio
		// objects are gone.
		Frames(2);
		turn = prop.localRotation;
		Frames(1);
		Assert.Equal(turn, prop.localRotation);
		Assert.False(p.transform.Find("Trail").gameObject.activeSelf || p.GetComponentsInChildren<AudioObject>().Any());
		// With another player active, a tap on the plane opens nothing.
		Player.Active = new GameObject("Other").AddComponent<Player>();
		Tap(Scene.PlaneAt);
		Assert.Equal("", Open());
		Player.Active = Player.Current;
		p.TryCall();
		// The plane was called and then destroyed, so loading the save doesn't make it available
		// again.
		UnityEngine.Object.Destroy(p.gameObject);
		Host.Frame();
		Scene.Load(SavePath);
		Assert.False(p.available);
		Assert.Empty(Errors);
	}

	static Button[] Buttons(GUIList list) => list.GetComponentsInChildren<UIDialogButton>().Select(b => b.Button).ToArray();

	[Fact]
	public void OrdersWindowLoadsAndSendsTheBoatWhoseRewardThePortPaysOnItsReturn()
	{
		Boat b = null;
		Start("{\"lvl\":3,\"items\":{\"c\":{}}}", () => { Scene.Desk(Scene.DeskAt); b = Scene.Boat(); });
		var p = Player.Current;
		var q = p.BoatQuests.ActiveQuests.Single();
		Tap(Scene.DeskAt);
		var w = GUIManager.Instance.GetWindow<UIOrdersInterface>();
		// A cargo button pressed without the items loads nothing, so loaded stays 0.
		Buttons(w.Cargo)[0].onClick.Invoke();
		Assert.Equal(0, q.loaded);
		for (int i = 0; i < q.Needs.Count; i++)
		{
			Give(p, q.Needs[i].id, q.Needs[i].Count);
			Buttons(w.Cargo)[i].onClick.Invoke();
			// Each loaded need shows one more box on the desk ship; the last one departs the boat
			// for 600.
			Assert.Equal(i + 1, DeskShipController.Instance.boxes.Count(x => x.activeSelf));
		}
		Assert.DoesNotContain(q, p.BoatQuests.ActiveQuests);
		Assert.Equal(600, p.BoatQuests.ReturnTime);
		Assert.DoesNotContain(Buttons(w.Cargo), x => x.interactable);
		w.Close();
		// After the window closes the boat sails to Sea. Once the return time has run it is back
		// with a reward box, and collecting pays only the coin rewards.
		Frames(20);
		Assert.Equal(Sea, b.transform.position);
		Host.Run(600, 0.5f);
		Frames(20);
		Assert.True(b.available && b.RewardBox.activeSelf);
		int coins = p.Items.ItemCount(1);
		Tap(Port);
		GUIManager.Instance.GetWindow<UISpeedUpPortInterface>().CollectButton.onClick.Invoke();
		Assert.Equal(coins + q.Rewards.Where(r => r.id == 1).Sum(r => r.Count), p.Items.ItemCount(1));
		Assert.False(b.RewardBox.activeSelf || GUIManager.Instance.GetWindow<UISpeedUpPortInterface>().CollectButton.gameObject.activeSelf);
		Assert.Empty(Errors);
	}

	[Fact]
	public void AnOrderFulfilledInTheOrdersWindowIsPaidWhenThePlaneArrives()
	{
		var plane = Make(Scene.Plane, 2);
		var p = Player.Current;
		var o = p.BoardQuests.ActiveQuests[0];
		// Empties every need of the order, so the first press of its button can't complete it.
		foreach (var n in o.Needs) Give(p, n.id, -p.Items.ItemCount(n.id));
		Tap(Scene.PlaneAt);
		var w = GUIManager.Instance.GetWindow<UIOrdersInterface>();
		Buttons(w.Board)[0].onClick.Invoke();
		Assert.False(o.done || !plane.available);
		var had = o.Needs.Select(n => p.Items.ItemCount(n.id)).ToList();
		foreach (var n in o.Needs) Give(p, n.id, n.Count);
		int coins = p.Items.ItemCount(1);
		// With the needs held, the button completes the order, takes the needs and sends the
		// plane; the coins are paid on arrival.
		Buttons(w.Board)[0].onClick.Invoke();
		Assert.True(o.done && !plane.available);
		Assert.Equal(had, o.Needs.Select(n => p.Items.ItemCount(n.id)));
		Frames(30);
		Assert.True(plane.available);
		Assert.Equal(coins + o.Rewards.Sum(r => r.Count), p.Items.ItemCount(1));
		Assert.DoesNotContain(o, p.BoardQuests.ActiveQuests);
		Assert.Empty(Errors);
	}

	[Fact]
	public void AnOrderDoneBeforeAQuitIsPaidWhenThePlaneParksAtLoad()
	{
		Start("{\"lvl\":2,\"items\":{\"c\":{\"1\":100}},\"board\":{\"q\":[{\"id\":1,\"l\":1,\"n\":[5,3],\"r\":[1,29]}],\"id\":1}}", () => Scene.Plane());
		var p = Player.Current;
		// Coins saved at 100 end at 129 at load, so the done order's 29 coins are paid as the
		// plane is placed, and the order is removed.
		Assert.Equal(129, p.Items.ItemCount(1));
		Assert.DoesNotContain(p.BoardQuests.ActiveQuests, q => q.id == 1);
	}

	[Fact]
	public void PlaneWaitsBelowItsLevel()
	{
		var p = Make(Scene.Plane, 1);
		p.TryCall();
		// Below level 2 a call leaves the plane unavailable at its waiting point (-40, 12, 36).
		Frames(20);
		Assert.False(p.available);
		Assert.Equal(new Vector3(-40, 12, 36), p.transform.position);
	}

	[Fact]
	public void SendSummon()
	{
		var b = Make(Scene.Boat, 3);
		var q = Player.Current.BoatQuests;
		Assert.True(b.available);
		Assert.Equal(Port, b.transform.position);
		Vehicle sent = null;
		int back = 0;
		Vehicle.OnVehicleSent = v => sent = v;
		// Summon at the port changes nothing; Send raises OnVehicleSent once, and a second Send
		// while away raises nothing.
		b.Summon();
		Frames(1);
		Assert.True(b.available);
		b.Send();
		Assert.Same(b, sent);
		sent = null;
		b.Send();
		Frames(20);
		Assert.Null(sent);
		Assert.Equal(Sea, b.transform.position);
		Assert.False(b.available || b.RewardBox.activeSelf);
		q.BonusList.Add(new Item(2, 5));
		// Summon skipping 5 nodes starts at (24, 0, -16); the callback runs once on arrival, and
		// the pending bonus shows the reward box.
		b.Summon(() => back++, 5);
		Assert.Equal(new Vector3(24, 0, -16), b.transform.position);
		Frames(20);
		Assert.True(b.available && b.RewardBox.activeSelf);
		Assert.Equal(1, back);
		q.CollectBonus();
		Assert.False(b.RewardBox.activeSelf);
		b.Send();
		Frames(20);
		b.Summon();
		Frames(20);
		// A later summon without a callback leaves back at 1.
		Assert.Equal(1, back);
		// The training path puts the boat at (20, 0, -14) and brings it to the port.
		b.SetTraningPath();
		Assert.Equal(new Vector3(20, 0, -14), b.transform.position);
		Assert.False(b.available);
		Frames(20);
		Assert.True(b.available);
		Assert.Equal(Port, b.transform.position);
		GameCamera.instance.Show(Port, null);
		Frames(1);
		Tap(Port);
		Assert.Equal("UISpeedUpPortInterface", Open());
		Fill(Player.Current, q.ActiveQuests.Single());
		Assert.True(q.Depart());
		b.Send();
		Frames(20);
		// Speeding up in the port window ends the return time and brings the boat back with its
		// reward box.
		GUIManager.Instance.GetWindow<UISpeedUpPortInterface>().SpeedUpButton.onClick.Invoke();
		Frames(20);
		Assert.True(q.ReturnTime == 0 && b.available && b.RewardBox.activeSelf);
		// A destroyed boat is no longer placed by a later load.
		b.Send();
		UnityEngine.Object.Destroy(b.gameObject);
		Host.Frame();
		Scene.Load(SavePath);
		Assert.False(b.available);
		Assert.Empty(Errors);
	}

	[Fact]
	public void LockedBoat()
	{
		var b = Make(Scene.Boat, 0);
		// At level 0 the handler would throw if raised; the locked boat stays unavailable at Sea
		// with no error.
		Vehicle.OnVehicleSent = v => throw new Exception();
		b.Send();
		b.Summon();
		Frames(5);
		Assert.False(b.available);
		Assert.Equal(Sea, b.transform.position);
		Assert.Empty(Errors);
	}

	[Theory]
	[InlineData(0, 1, 12, -13)]
	[InlineData(9, 1, 24, -16)]
	public void Skip(float away, int skip, float x, float z)
	{
		var b = Make(Scene.Boat, 3);
		b.Send();
		Frames(away);
		Assert.False(b.available);
		// Skipping one node right after sending gives (12, 0, -13), while skipping one after 9
		// away gives (24, 0, -16).
		b.Summon(null, skip);
		Assert.Equal(new Vector3(x, 0, z), b.transform.position);
		// The two nodes left take their length over the speed: no jump to the port.
		Frames(1);
		Assert.False(b.available);
		Frames(20);
		Assert.True(b.available);
	}

	[Fact]
	public void CarRunsPathAgain()
	{
		Host.Start();
		Scene.Player();
		// A two-point road from Sea to Port; each Send runs it again and the car ends available at
		// Port, with only the first Send's callback counted.
		var car = Scene.Vehicle<Vehicle>("Car", Scene.Path("Road", Sea, Port));
		car.gameObject.SetActive(true);
		Frames(20);
		Assert.True(car.available);
		int back = 0;
		car.Send(() => back++);
		Frames(20);
		car.Send();
		Frames(20);
		Assert.True(car.available);
		Assert.Equal(Port, car.transform.position);
		Assert.Equal(1, back);
	}

	[Fact]
	public void Steps()
	{
		Make(() => { Scene.Desk(Scene.DeskAt); return Scene.Boat(); }, 3);
		var p = Player.Current;
		// Filling the quest completes the send, box, reset and path steps at once, so Current is
		// 4. The return makes it 5, and collecting the bonus runs the last two steps and ends the
		// tutorial.
		var t = Scene.Tutorial(typeof(TutorialActionBoatSend), typeof(TutorialActionBoatBoxInit), typeof(TutorialActionResetBoatRewards), typeof(TutorialActionBoatPath),
			typeof(TutorialActionBoatReturn), typeof(TutorialActionBoatGotReward), typeof(TutorialActionBoardMakeComplete));
		t.GetComponent<TutorialActionResetBoatRewards>().Bonuses.Add(new Item(2, 7));
		t.Play();
		var st = t.currentStage;
		Assert.Equal(0, st.Current);
		var q = p.BoatQuests.ActiveQuests[0];
		Fill(p, q);
		Assert.Equal(4, st.Current);
		Assert.Equal(q.Needs.Count, DeskShipController.Instance.boxes.Count(x => x.activeSelf));
		Assert.Equal(new Vector3(20, 0, -14), Boat.instance.transform.position);
		Frames(20);
		Assert.Equal(5, st.Current);
		int gems = p.Items.ItemCount(2), coins = p.Items.ItemCount(1);
		var order = p.BoardQuests.ActiveQuests[0];
		p.BoatQuests.CollectBonus();
		Assert.Null(t.currentStage);
		Assert.Equal(gems + 7, p.Items.ItemCount(2));
		// The reset step put 7 gems into the bonus, and the board step pays the first order's
		// coins.
		Assert.Equal(coins + order.Rewards.Sum(r => r.Count), p.Items.ItemCount(1));
		Assert.DoesNotContain(order, p.BoardQuests.ActiveQuests);
		Assert.Empty(Errors);
	}

	[Fact]
	public void StepsDoneAtOnce()
	{
		Make(Scene.Boat, 3);
		// Nothing waits, so every step completes inside Play; the second reset step has no bonuses
		// and leaves BonusList empty.
		var t = Scene.Tutorial(typeof(TutorialActionResetBoatRewards), typeof(TutorialActionBoatSend), typeof(TutorialActionBoatReturn),
			typeof(TutorialActionResetBoatRewards), typeof(TutorialActionBoatGotReward));
		t.GetComponent<TutorialActionResetBoatRewards>().Bonuses.Add(new Item(2, 7));
		t.Play();
		Assert.Null(t.currentStage);
		Assert.Empty(Player.Current.BoatQuests.BonusList);
	}
}
