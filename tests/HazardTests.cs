using System;
using System.Linq;
using UnityEngine;
using TatUtility;
using Xunit;
using static Setup;

// Turrets, bullets, drips and explosions added to the shared level, wired as a scene wires them.
public class HazardTests
{
	// A critter (an enemy unless told) with 3 health standing on the ground at x = 6, and a turret above it wired
	// to the game's bullet and explosion pools, aimed at its kind; the turret sees through everything but the
	// World layer, its bullets hit critters and the Default layer.
	static WalkyDude EnemyUnderTurret(bool isEnemy = true)
	{
		WalkyDude enemy = null;
		EngineHost.Build(() => {
			enemy = NewCritter(new Vector3(6f, -4.55f));
			enemy.isEnemy = isEnemy;
			enemy.gameObject.AddComponent<BulletTarget>().health = 3;
			var game = GameController.instance;
			game.bulletPool = Layouts.Make<ObjectPool>("BulletPool");
			game.bulletPool.prefab = EngineHost.CreatePrefab("Bullet", go => go.AddComponent<Bullet>().raycastLayerMask.value = 1 << Layers.CRITTER_INT | 1);
			game.explosionPool = Layouts.Make<ObjectPool>("ExplosionPool");
			game.explosionPool.prefab = EngineHost.CreatePrefab("Explosion", go => go.AddComponent<Explosion>().explosionSprite = go.AddComponent<tk2dSprite>());
			var turret = Layouts.Make<Turret>("Turret");
			turret.transform.position = new Vector3(4f, -2f);
			turret.aimer = Layouts.Empty("Aimer", turret.transform, turret.transform.position);
			turret.targetRange = 6f;
			turret.aimerRotateSpeed = 720f;
			turret.randomSpread = 0f;
			turret.targetCritters = !isEnemy;
			turret.targetEnemies = isEnemy;
			turret.raycastLayerMask.value = 1 << Layers.WORLD_INT;
		});
		return enemy;
	}

	static Explosion[] Explosions => GameController.instance.explosionPool.GetComponentsInChildren<Explosion>(true);

	// The turret turns to the critter and fires twice a second: each bullet that hits takes a point of health with a
	// red burst, and at none the critter dies as a critter does; a friendly one's death loses the level. The bursts
	// go back to their pool.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void TurretShootsACritterUntilItDies(bool isEnemy)
	{
		Load();
		WalkyDude enemy = EnemyUnderTurret(isEnemy);
		EngineHost.Run(1.3f);
		Assert.Equal(2f, enemy.GetComponent<BulletTarget>().health);
		Assert.Contains(Explosions, e => e.gameObject.activeSelf && e.explosionSprite.color.SetAlpha(1f) == Color.red);
		Assert.False(enemy.isDead);
		EngineHost.Run(1.5f);

		Assert.True(enemy.isDead);
		Assert.Equal(!isEnemy, GameController.instance.losing);
		Assert.Equal(isEnemy ? 0 : 1, GameController.instance.numCrittersDead);
		EngineHost.Run(1.2f);
		Assert.DoesNotContain(Explosions, e => e.gameObject.activeSelf);
		Assert.Empty(EngineHost.Errors);
	}

	// Where two enemies stand together, a bullet stops at the first it hits: the first shot takes one point in all.
	[Fact]
	public void BulletHitsOnlyOneOfTwoEnemiesStandingTogether()
	{
		Load();
		WalkyDude enemy = EnemyUnderTurret(), other = null;
		EngineHost.Build(() => {
			other = NewCritter(new Vector3(6f, -4.55f));
			other.isEnemy = true;
			other.gameObject.AddComponent<BulletTarget>().health = 3;
		});
		EngineHost.Run(1.3f);
		Assert.Equal(5f, enemy.GetComponent<BulletTarget>().health + other.GetComponent<BulletTarget>().health);
		Assert.Empty(EngineHost.Errors);
	}

	// A wall between turret and enemy blocks the turret's sight only on a layer the turret looks for; on the
	// Default layer the turret fires and the wall takes the bullets.
	[Theory]
	[InlineData(Layers.WORLD_INT, false)]
	[InlineData(0, true)]
	public void WallOnTheTurretsMaskBlocksItsSight(int layer, bool fires)
	{
		Load();
		WalkyDude enemy = EnemyUnderTurret();
		EngineHost.Build(() => Layouts.Block("Wall", new Rect(4.8f, -5f, 0.4f, 3f)).gameObject.layer = layer);
		EngineHost.Run(2f);

		Assert.Equal(3f, enemy.GetComponent<BulletTarget>().health);
		Assert.Equal(fires, Array.Exists(Explosions, e => e.explosionSprite.color.SetAlpha(1f) == Color.white));
		Assert.Equal(fires, GameController.instance.bulletPool.GetComponentsInChildren<Bullet>(true).Length > 0);
	}

	// Drips fall every 0.4 s onto the critters' ledge at x = -7: each splashes where it meets the ledge's top and is
	// gone, until the leading critter walks under one and dies of it, which loses the level.
	[Fact]
	public void DripKillsTheCritterWalkingUnderIt()
	{
		Load();
		EngineHost.Build(() => {
			var dripper = Layouts.Make<Dripper>("Dripper");
			dripper.transform.position = new Vector3(-7f, 1f);
			dripper.initialDelay = 0.5f;
			dripper.spawnRate = new RandomSettings(0.4f, 0.4f);
			dripper.dripPrefab = EngineHost.CreatePrefab("Drip", go => {
				go.AddComponent<Rigidbody2D>();
				go.AddComponent<CircleCollider2D>().radius = 0.1f;
				go.AddComponent<Drip>().splashPrefab = EngineHost.CreatePrefab("Splash", null);
			});
		});
		WalkyDude leader = ObjectRegistry.friendlyCritters[2];
		EngineHost.Run(3f);
		Transform[] splashes = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Splash(Clone)");
		Assert.InRange(splashes.Length, 4, 6);
		Assert.All(splashes, t => Assert.Equal(new Vector2(-7f, -3f), (Vector2)t.position));
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Drip>().Where(d => d.transform.position.y < -2.8f));
		EngineHost.Run(4.5f);

		Assert.True(leader.isDead);
		Assert.False(ObjectRegistry.friendlyCritters[1].isDead);
		Assert.True(GameController.instance.losing);
		Assert.Empty(EngineHost.Errors);
	}
}
