/*
 * Each test swaps in fresh player data, installs a level loader hook that builds a minimal arena,
 * and then drives play by setting the mouse position and button and stepping frames. Assertions
 * read both sides: Server<T> finds components under the _ServerObject root, while NetworkManager's
 * lists give the server units and their client copies. Dispose clears the hook, restores the saved
 * player data and loads the empty level, so no scene objects carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetworkLib;
using NetworkLib.Interface;
using UnityEngine;
using VALRAVIO;
using VALRAVIO.NetworkGame;
using Xunit;

namespace AG06.Tests
{
	// The offline stage as the game joins it: the booted game's network and factories, a "BG1" scene
	// (camera, input, NetworkManager and a GameManager on a scene view) loaded through that network,
	// the player spawned by the manager's spawnPlayer, the touches going through NetworkController to
	// the server's Player, and the server's units talking to their client copies.
	public class UnitTests : IDisposable
	{
		MyNetwork network;
		/// <summary>
		/// The manager is set inside the loader hook, so it is only valid after Load has run.
		/// </summary>
		GameManager manager;
		VALRAVIO.Data.PlayerData save;

		/// <summary>
		/// This is the first server player unit; First throws if none has spawned.
		/// </summary>
		Player player { get { return NetworkManager.GetPlayerUnits().First(); } }
		/// <summary>
		/// It stays null until the manager spawns this player's client copy, which Load polls for.
		/// </summary>
		Cplayer me { get { return (Cplayer)NetworkManager.GetMySelf(); } }

		// the booted game, with a new player's data
		public UnitTests()
		{
			Given.Boot();
			network = NetworkManager.useNetwork;
			// The data is saved before it is replaced so that Dispose can put it back.
			save = SceneManager.MyplayerData;
			SceneManager.MyplayerData = new VALRAVIO.Data.PlayerData();
		}

		public void Dispose()
		{
			Engine.LevelLoader = null;
			SceneManager.MyplayerData = save;
			Application.LoadLevel("empty");
			Engine.Step();
		}

		// the arena with this manager (the scene table's "BG1" without its walls and HUD), loaded
		// over the network as a stage is, until the manager has spawned the player
		void Load<T>() where T : GameManager
		{
			// The hook runs when the network loads a level. It builds only the camera and one
			// object carrying the view, NetworkManager, input and the manager. The view gets a
			// freshly allocated id so that network messages can target it.
			Engine.LevelLoader = level =>
			{
				GameObject camera = new GameObject("Main Camera");
				camera.tag = "MainCamera";
				camera.transform.position = new Vector3(0, 0, -100);
				camera.AddComponent<Camera>().orthographic = true;
				cam c = camera.AddComponent<cam>();
				c.moveObj = new List<GameObject>();
				c.moveSpeed = new List<float>();
				GameObject go = new GameObject("game");
				go.AddComponent<MyNetworkView>().viewID = network.viewManager.AllocateViewID();
				go.AddComponent<NetworkManager>();
				go.AddComponent<InputLapper>();
				manager = go.AddComponent<T>();
			};
			network.LevelLoad("BG1", true);
			// There are at most ten steps; if the player has not spawned by then, tests fail on a
			// null me instead of hanging.
			for (int i = 0; i < 10 && me == null; i++)
			{
				Engine.Step();
			}
		}

		// the mouse over a point of the stage
		static void Point(Vector3 world)
		{
			Input.mousePosition = Camera.main.WorldToScreenPoint(world);
		}

		// the touch goes down or up; its message reaches the server after the controller's delay
		static void Touch(bool held)
		{
			Input.SetKey(KeyCode.Mouse0, held);
			// Five frames cover the controller's delay, so after Touch returns the server has seen
			// the change.
			Given.Frames(5);
		}

		// touches a point of the stage, and lets go
		static void Fire(Vector3 at)
		{
			Point(at);
			Touch(true);
			Touch(false);
		}

		// an enemy of the stage's manager, there (its powlv 0, hplv 1, stalv 0)
		enemy02 Spawn(string enemy, Vector3 position)
		{
			enemy02 e = manager.instantiateNPC(AG06Lib.EnemyDB[enemy], "enm", 0, 1, 0, position, 0).GetComponent<enemy02>();
			// Five frames let the server spawn reach its client copy, so GetEnemys finds it.
			Given.Frames(5);
			return e;
		}

		static void Near(Vector3 expected, Vector3 actual)
		{
			// The tolerance is 0.01 in distance, and the failure message shows both vectors.
			Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);
		}

		static T[] Server<T>() where T : Component
		{
			// FindObjectsOfTypeAll also returns inactive and pooled objects; filtering by root
			// name keeps only those under the server root, leaving client copies out.
			return ((T[])Resources.FindObjectsOfTypeAll(typeof(T))).Where(c => c.transform.root.name == "_ServerObject").ToArray();
		}

		[Fact]
		public void ThePlayerTurnsToATouchAndFiresItsWeaponOnRelease()
		{
			Load<GameManager>();
			Given.Frames(30);
			// The (3, 4) offset forms a 3-4-5 triangle, giving an angle of atan2(4, 3) = 53.13
			// degrees and a unit direction of (0.6, 0.8).
			Vector3 at = me.transform.position + new Vector3(3, 4, 0);

			Point(at);
			Touch(true);
			Assert.Equal(53.13f, player.transform.eulerAngles.z, 1);

			Touch(false);
			projectile shot = Server<projectile>().Single();
			Assert.Equal("pl1", shot.tag);
			Near(new Vector3(0.6f, 0.8f, 0), shot.transform.rotation * Vector3.up);
			// The shot pushes the player the opposite way, so both velocity components turn
			// negative.
			Assert.True(player.rigidbody.velocity.x < 0 && player.rigidbody.velocity.y < 0);
			Assert.True(me.firePer < 0.5f);
		}

		[Fact]
		public void APlayersBulletThatReachesAnEnemyTakesTheWeaponsDamageFromItsHp()
		{
			Load<GameManager>();
			enemy02 enemy = Spawn("enem101", new Vector3(5, 0, 0));
			CEnemy client = NetworkManager.GetEnemys().Single();
			List<string> seen = new List<string>();
			client.OnDamage += (d, t) => seen.Add(d + " " + t);

			Fire(client.transform.position);
			Given.Frames(10);

			// The 300 HP enemy takes one 100-damage shot, leaving 200, or 2/3. The event reports
			// damage 100 with a second value of 1.
			Assert.Equal(200f / 300f, enemy.hpPer, 3);
			Assert.Equal(200, client.health);
			Assert.Equal(new[] { "100 1" }, seen);
			Assert.Empty(Server<projectile>());
		}

		[Fact]
		public void AnEnemyWhoseHpRunsOutIsReportedToItsManager()
		{
			Load<GameManagerEndless>();
			enemy02 enemy = Spawn("enem101", new Vector3(5, 0, 0));
			CEnemy client = NetworkManager.GetEnemys().Single();
			bool dead = false;
			client.OnDead += () => dead = true;

			// Three shots of 100 damage empty the enemy's 300 HP.
			for (int i = 0; i < 3; i++)
			{
				Fire(client.transform.position);
				Given.Frames(10);
			}

			Given.Frames(20);
			Assert.True(dead);
			// The single kill leaves the endless manager's point at 300.
			Assert.Equal(300, ((GameManagerEndless)manager).point);
			Assert.Empty(NetworkManager.GetEnemyUnits());
			// The client copy disappears some frames after the server unit.
			Given.Frames(10);
			Assert.Empty(NetworkManager.GetEnemys());
		}

		[Fact]
		public void TheLastEnemyOfAWaveBringsTheNextWave()
		{
			Load<GameManager>();
			// The 110 frames let the first wave spawn.
			Given.Frames(110);
			enemy02 first = NetworkManager.GetEnemyUnits().Single();
			Assert.Equal(500, first.HP);
			// The loop is capped at 60 shots; first turns null through Unity's == once the unit is
			// destroyed.
			for (int i = 0; i < 60 && first != null; i++)
			{
				Fire(NetworkManager.GetEnemys()[0].transform.position);
				Given.Frames(5);
			}
			Assert.True(first == null);
			Given.Frames(30);
			// The next wave's enemy has 600 HP, against the first one's 500.
			Assert.Equal(600, NetworkManager.GetEnemyUnits().Single().HP);
		}

		[Fact]
		public void AHeldTouchChargesAndFiresTheChargeWeapon()
		{
			Load<GameManager>();
			List<string> events = new List<string>();
			me.OnChargeStart += () => events.Add("start");
			me.OnCharged += () => events.Add("charged");
			me.OnChargeEnd += () => events.Add("end");

			Point(me.transform.position + new Vector3(0, 5, 0));
			Touch(true);
			// Charging starts with the touch: after Touch's five frames the gauge is between 0.1
			// and 0.3, and 25 more frames fill it to 1.
			Assert.InRange(me.firePer_c, 0.1f, 0.3f);
			Given.Frames(25);
			Assert.Equal(1f, me.firePer_c);
			Touch(false);

			Assert.Equal(new[] { "start", "charged", "end" }, events);
			// The charged release spawns a trans on the server and no projectile.
			Assert.Single(Server<trans>());
			Assert.Empty(Server<projectile>());
		}

		[Fact]
		public void AfterAWeaponChangeTheMultiwayWeaponFiresItsWaysFannedOut()
		{
			Load<GameManager>();
			me.GetComponent<NetworkController>().OnChangeWeapon();
			Given.Frames(5);
			Assert.Equal(2, me.WeaponID);
			Assert.True(player.isWeaponChange);

			Fire(me.transform.position + new Vector3(0, 5, 0));

			// Each bullet's heading is measured in degrees from up, counterclockwise positive:
			// atan2(-x, y) of its forward vector, rounded and sorted.
			int[] ways = Server<projectile>().Select(b => b.transform.rotation * Vector3.up).Select(v => (int)Math.Round(Math.Atan2(-v.x, v.y) * 180 / Math.PI)).OrderBy(a => a).ToArray();
			Assert.Equal(new[] { -15, 0, 15 }, ways);
			// After firing, no multiway component is left on the server.
			Assert.Empty(Server<multiway>());
		}

		[Fact]
		public void AHitPlayerLosesControlForTheBulletsPowerLessItsStability()
		{
			SceneManager.MyplayerData.SetStatus(3, 5);
			Load<GameManager>();
			List<string> hits = new List<string>();
			me.OnDamage += (d, t) => hits.Add(d + " " + t.ToString("0.000"));
			Spawn("enem101", me.transform.position + new Vector3(0, 5, 0));
			// The loop advances one frame at a time until the first hit, so the disturbance is
			// checked right after it.
			for (int i = 0; i < 100 && hits.Count == 0; i++)
			{
				Given.Frames(1);
			}

			Assert.Equal(new[] { "80 0.667" }, hits);
			Assert.Equal(me.maxhealth - 80, me.health);
			Assert.True(me.distrubedPer < 0.1f);
			float z = player.transform.eulerAngles.z;
			Point(me.transform.position + new Vector3(5, 0, 0));
			Touch(true);
			// While disturbed, a touch does not turn the player.
			Assert.Equal(z, player.transform.eulerAngles.z);
			Touch(false);
		}

		[Fact]
		public void ABulletIsLostPastItsRangeAndItsModelGoesBackToThePool()
		{
			Load<GameManager>();
			Fire(me.transform.position + new Vector3(0, 5, 0));
			projectile shot = Server<projectile>().Single();
			float far = 0;
			// The loop tracks the last y before the bullet is destroyed; shot becomes null through
			// Unity's destroyed-object equality.
			while (shot != null)
			{
				far = shot.transform.localPosition.y;
				Given.Frames(1);
			}
			Given.Frames(10);

			// The shot went straight up from the player, so its last local y measures its range,
			// between 21 and 22.
			Assert.InRange(far, 21f, 22f);
			Assert.Empty(Resources.FindObjectsOfTypeAll(typeof(prjlost)));
			Assert.NotNull(GameObject.Find("prjLost(Clone)"));
			// Model 9001's pool holds a single model again once the bullet is lost.
			Assert.Single(InstatiateMasterBullet.bulletModels[9001]);
		}

		[Fact]
		public void ARippleIsLostPastItsRange()
		{
			// Weapon1 is set before Load, so the spawned player carries weapon 5, which fires a
			// ripple.
			SceneManager.MyplayerData.Weapon1 = 5;
			Load<GameManager>();
			Fire(me.transform.position + new Vector3(0, 5, 0));
			Assert.Single(Server<ripple>());
			Given.Frames(100);

			Assert.Empty(Server<ripple>());
		}

		[Fact]
		public void ABossWithARandomWeaponFiresAtTheReachOfItsBullets()
		{
			Load<GameManager>();
			// The boss is placed 12 above the player.
			enemy02 boss = Spawn("enem106", me.transform.position + new Vector3(0, 12, 0));
			for (int i = 0; i < 100 && me.health == me.maxhealth; i++)
			{
				Given.Frames(1);
			}

			Assert.True(me.health < me.maxhealth);
			// its reveal freezes the game only while it runs
			cam.currentCam.prepairBoss();
			Given.Frames(30);
			// The time scale is back to 1 within 30 frames of the reveal.
			Assert.Equal(1, Time.timeScale);
			// its death takes its boss display with its model
			boss.damage(1000000, Vector3.zero, "pl1");
			Given.Frames(10);
			Assert.Null(GameObject.Find("boss_show(Clone)"));
		}

		[Fact]
		public void AModelLetGoOfItsCharacterTakesNoMoreOfItsEventsAndIsDestroyedCleanly()
		{
			Load<GameManager>();
			cchr model = me.jModel.GetComponent<cchr>();
			string log = Given.Log(() =>
			{
				// RemoveOrigin unhooks the model first, so neither the damage after it nor
				// destroying the model may write to the log.
				model.RemoveOrigin();
				player.damage(100, Vector3.zero, "enm");
				Given.Frames(5);
				UnityEngine.Object.Destroy(model.gameObject);
				Engine.Step();
			});

			Assert.Equal("", log);
			// The damage still reaches the player itself.
			Assert.True(me.health < me.maxhealth);
		}

		[Fact]
		public void AWallsDistanceFromBeyondItsEndIsToItsNearestCorner()
		{
			// A 2 by 50 wall at the origin spans x from -1 to 1 and y from -25 to 25. From the
			// point (0.5, 28), the nearest corner (1, 25) is 0.5 across and 3 up.
			Transform wall = new GameObject("wall").transform;
			wall.localScale = new Vector3(2, 50, 1);
			Transform point = new GameObject("point").transform;
			point.position = new Vector3(0.5f, 28, 0);

			Assert.Equal(Mathf.Sqrt(0.5f * 0.5f + 3 * 3), cam.getWallDistance(point, wall), 3);
		}

		[Fact]
		public void AMissileTurnsToTheNearestEnemyAndItsBlastHitsToo()
		{
			SceneManager.MyplayerData.Weapon1 = 3;
			Load<GameManager>();
			Spawn("enem101", new Vector3(6, 0, 0));
			List<int> hits = new List<int>();
			NetworkManager.GetEnemys().Single().OnDamage += (d, t) => hits.Add(d);

			Fire(me.transform.position + new Vector3(0, 5, 0));
			Given.Frames(60);

			// Two hits of 150 each reach the enemy, the missile's and its blast's.
			Assert.Equal(new[] { 150, 150 }, hits);
		}

		[Fact]
		public void KillsInARowCountUpTheComboScore()
		{
			Load<GameManagerNew>();
			GameManagerNew mode = (GameManagerNew)manager;
			foreach (Vector3 at in new[] { new Vector3(5, 0, 0), new Vector3(-5, 0, 0) })
			{
				Spawn("enem101", at);
				CEnemy enemy = NetworkManager.GetEnemys().Single();
				// Up to six shots are fired per enemy, stopping once its client health reaches 0.
				for (int i = 0; i < 6 && enemy.health > 0; i++)
				{
					Fire(enemy.transform.position);
					Given.Frames(5);
				}
				Given.Frames(10);
			}

			Assert.Equal(2, mode.ComboNum);
			// Each kill adds the current combo count, 1 and then 2, for a total of 3.
			Assert.Equal(1 + 2, mode.point);
		}

		[Fact]
		public void AnEnemyThatDoesNotSyncItsRotationSendsItToItsClient()
		{
			Load<GameManager>();
			enemy02 enemy = Spawn("enem102", me.transform.position + new Vector3(0, 5, 0));
			Assert.True(enemy.isUnitSendRotation);
			Given.Frames(30);

			// After 30 frames the server unit and its client copy both face 270 degrees.
			Assert.Equal(270f, enemy.transform.eulerAngles.z, 1);
			Assert.Equal(270f, NetworkManager.GetEnemys().Single().transform.eulerAngles.z, 1);
		}

		[Fact]
		public void InTeamPlayABulletsMarkerFollowsItAndGoesBackToThePool()
		{
			Load<GameManager>();
			Fire(me.transform.position + new Vector3(0, 5, 0));
			MyNetworkView bullet = ((prjlost)Resources.FindObjectsOfTypeAll(typeof(prjlost)).Single()).GetComponent<MyNetworkView>();

			// SetTeam with tag "enm" gives this bullet a red follow marker.
			new InstatiateMasterBullet().SetTeam(bullet.transform, bullet, "enm");
			follow marker = (follow)Resources.FindObjectsOfTypeAll(typeof(follow)).Single();
			Given.Frames(5);
			Assert.True(marker.isRed);
			Assert.Equal(bullet.transform.position.y, marker.transform.position.y);
			Given.Frames(60);

			// Once the bullet is gone its red object is gone too, and a later SetTeam reuses the
			// same follow instance.
			Assert.Null(GameObject.Find("red(Clone)"));
			new InstatiateMasterBullet().SetTeam(me.transform, me.networkView, "enm");
			Assert.Same(marker, Resources.FindObjectsOfTypeAll(typeof(follow)).Single());
		}
	}
}
