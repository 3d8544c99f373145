/*
 * Tests the enemy kinds other than the basic melee enemy. A gunner uses a trigger zone and a pool
 * of projectiles. A patrol vehicle drives between points, rams the player with a cooldown and
 * handles its own wreck. A drone operator keeps a capped swarm of drones firing at the player. A
 * shared BuildPlayer records the player's collider and health for the hit and damage assertions.
 * Enemy health is kept on death so each enemy's own death behaviour can be observed.
 */
using System.Linq;
using GallaTix.FuryCash.Gameplay;
using MoreMountains.TopDownEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The enemy kinds other than the basic melee enemy (gunner, patrol vehicle, drone boss).</summary>
    public class EnemyVariantsTests : GameTest
    {
        /// <summary>
        /// BuildPlayer sets both fields; the tests use them to send contacts and to read damage.
        /// </summary>
        private Collider2D _playerCollider;
        private Health _playerHealth;

        private void BuildPlayer(Vector3 position)
        {
            var player = new GameObject("Player") { tag = "Player" };
            player.transform.position = position;
            _playerCollider = player.AddComponent<BoxCollider2D>();
            var character = player.AddComponent<Character>();
            character.CharacterType = Character.CharacterTypes.Player;
            _playerHealth = player.AddComponent<Health>();
            _playerHealth.InitialHealth = _playerHealth.MaximumHealth = 100f;
            player.AddComponent<TopDownController>();
        }

        /// <summary>
        /// EnemyHealth sets starting and maximum health to the same value and keeps the object on
        /// death.
        /// </summary>
        private static Health EnemyHealth(GameObject enemy, float hp)
        {
            var health = enemy.AddComponent<Health>();
            health.InitialHealth = health.MaximumHealth = hp;
            health.DestroyOnDeath = false;
            return health;
        }

        [Fact]
        public void GunnerFiresAtTheDetectedPlayerAndStopsWhenThePlayerLeavesOrItDies()
        {
            // This bullet prefab becomes the gunner's projectile. prewarmCount 2 is set on the
            // gunner for its pool.
            var shot = Engine.CreatePrefab("Bullet");
            shot.AddComponent<BoxCollider2D>();
            shot.AddComponent<Rigidbody2D>();
            shot.AddComponent<GunnerProjectile2D>();
            GameObject zone = null;
            Health gunnerHealth = null;
            Engine.Build(() =>
            {
                // The player at x = -6 is left of the gunner at the origin, so shots should travel
                // toward negative x.
                BuildPlayer(new Vector3(-6f, 0f, 0f));
                var gunner = new GameObject("Gunner");
                gunner.AddComponent<BoxCollider2D>();
                gunnerHealth = EnemyHealth(gunner, 3f);
                var ai = gunner.AddComponent<GunnerEnemy>();
                Engine.SetField(ai, "projectilePrefab", shot.GetComponent<GunnerProjectile2D>());
                Engine.SetField(ai, "prewarmCount", 2);
                zone = new GameObject("DetectionZone");
                zone.transform.SetParent(gunner.transform);
                zone.AddComponent<BoxCollider2D>().isTrigger = true;
                zone.AddComponent<GunnerDetectionZone2D>();
            });
            Engine.Step();
            // Pooled bullets stay in the scene while inactive, so only the active ones count as
            // flying.
            GunnerProjectile2D[] Flying() => Object.FindObjectsOfType<GunnerProjectile2D>().Where(p => p.gameObject.activeSelf).ToArray();
            Engine.RunSeconds(1f);
            // Without detection, a whole second passes with no shot.
            Assert.Empty(Flying());

            // The player walks into the zone: a burst of shots flies left, towards the player.
            Engine.Send(zone, "OnTriggerEnter2D", _playerCollider);
            Engine.RunSeconds(0.3f);
            var bullets = Flying();
            // The range 3 to 4 allows for timing within the 0.3 s burst window.
            Assert.InRange(bullets.Length, 3, 4);
            Assert.All(bullets, b => Assert.True(b.transform.position.x <= 0f && b.GetComponent<Rigidbody2D>().velocity.x < 0f));

            // A bullet passes through its own gunner and hurts the player it reaches, then goes back to the pool.
            var bullet = bullets[0];
            // Touching its own gunner does not stop the bullet.
            Engine.Send(bullet.gameObject, "OnTriggerEnter2D", gunnerHealth.GetComponent<Collider2D>());
            Assert.True(bullet.gameObject.activeSelf);
            Engine.Send(bullet.gameObject, "OnTriggerEnter2D", _playerCollider);
            // Reaching the player costs 1 health (100 becomes 99) and deactivates the bullet,
            // returning it to the pool.
            Assert.Equal(99f, _playerHealth.CurrentHealth);
            Assert.False(bullet.gameObject.activeSelf);

            // Leaving the zone stops the pattern; the shots in flight expire after their lifetime.
            Engine.Send(zone, "OnTriggerExit2D", _playerCollider);
            // 4.5 s is enough for every bullet in flight to use up its lifetime.
            Engine.RunSeconds(4.5f);
            Assert.Empty(Flying());
            Assert.True(Object.FindObjectsOfType<GunnerProjectile2D>().Length <= 6, "the pool reuses its bullets");

            // A dead gunner ignores the player.
            gunnerHealth.Damage(3f, _playerCollider.gameObject, 0f, 0f, Vector3.left);
            Engine.Send(zone, "OnTriggerEnter2D", _playerCollider);
            Engine.RunSeconds(1f);
            Assert.Empty(Flying());
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PatrolVehicleDrivesItsRouteRamsThePlayerOncePerCooldownAndStopsWhenWrecked()
        {
            GameObject vehicle = null;
            Transform a = null, b = null;
            Engine.Build(() =>
            {
                // The player starts far away at (10, 10) so the patrol never touches it.
                BuildPlayer(new Vector3(10f, 10f, 0f));
                vehicle = new GameObject("Truck");
                vehicle.AddComponent<Rigidbody2D>();
                vehicle.AddComponent<BoxCollider2D>();
                vehicle.AddComponent<SpriteRenderer>();
                // Health is added with its defaults. The 250 asserted after the first step is set
                // up by the vehicle itself.
                vehicle.AddComponent<Health>();
                var patrol = vehicle.AddComponent<VehiclePatrolEnemy>();
                a = new GameObject("A").transform;
                b = new GameObject("B").transform;
                b.position = new Vector3(1f, 0f, 0f);
                // PatrolPoint is a private nested type, so the array is built by reflection. Each
                // instance gets its public Point field set to A or B.
                var pointType = typeof(VehiclePatrolEnemy).GetNestedType("PatrolPoint", System.Reflection.BindingFlags.NonPublic);
                var points = System.Array.CreateInstance(pointType, 2);
                for (int i = 0; i < 2; i++)
                {
                    object point = System.Activator.CreateInstance(pointType);
                    pointType.GetField("Point").SetValue(point, i == 0 ? a : b);
                    points.SetValue(point, i);
                }
                Engine.SetField(patrol, "patrolPoints", points);
            });
            Engine.Step();
            var health = vehicle.GetComponent<Health>();
            Assert.Equal(250f, health.CurrentHealth);

            // It drives from A to B and loops back to A.
            Assert.True(Engine.RunUntil(() => vehicle.transform.position.x >= 0.9f, 300));
            Assert.True(Engine.RunUntil(() => vehicle.transform.position.x <= 0.1f, 300));

            // Ramming: 15 damage, then nothing more until the cooldown has passed.
            Engine.Send(vehicle, "OnTriggerStay2D", _playerCollider);
            Engine.Send(vehicle, "OnTriggerStay2D", _playerCollider);
            // One ram costs 15 (100 becomes 85). The second stay falls inside the cooldown and is
            // ignored.
            Assert.Equal(85f, _playerHealth.CurrentHealth);
            Engine.RunSeconds(0.8f);
            Engine.Send(vehicle, "OnTriggerStay2D", _playerCollider);
            // 0.8 s is past the cooldown, so another ram lands (85 becomes 70).
            Assert.Equal(70f, _playerHealth.CurrentHealth);

            // Wrecked: it stops where it is, stops hurting, and its sprite goes after the short delay.
            health.Damage(250f, _playerCollider.gameObject, 0f, 0f, Vector3.up);
            var wreck = vehicle.transform.position;
            Engine.RunSeconds(1f);
            Assert.Equal(wreck, vehicle.transform.position);
            Assert.False(vehicle.GetComponent<BoxCollider2D>().enabled);
            Assert.False(vehicle.GetComponent<SpriteRenderer>().enabled);
            Assert.True(vehicle.activeSelf, "the vehicle handles its own death");
            Engine.Send(vehicle, "OnTriggerStay2D", _playerCollider);
            Assert.Equal(70f, _playerHealth.CurrentHealth);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void DroneOperatorKeepsAFullSwarmFiringAtThePlayerUntilItIsKilled()
        {
            // The bolt prefab is what each drone fires. The drone prefab is what the operator
            // spawns, capped at three live drones.
            var bolt = Engine.CreatePrefab("Bolt");
            bolt.AddComponent<DamageOnTouch>();
            bolt.AddComponent<Projectile>();
            var drone = Engine.CreatePrefab("Drone");
            Engine.SetField(drone.AddComponent<DroneSwarmUnit>(), "projectilePrefab", bolt.GetComponent<Projectile>());
            GameObject boss = null;
            Engine.Build(() =>
            {
                // The player is placed below the operator at (0, -5), so shots should point toward
                // negative y.
                BuildPlayer(new Vector3(0f, -5f, 0f));
                boss = new GameObject("Operator");
                boss.AddComponent<BoxCollider2D>();
                boss.AddComponent<SpriteRenderer>();
                EnemyHealth(boss, 20f);
                var op = boss.AddComponent<DroneSwarmOperator>();
                Engine.SetField(op, "dronePrefab", drone.GetComponent<DroneSwarmUnit>());
                Engine.SetField(op, "maxActiveDrones", 3);
                Engine.SetField(op, "activateOnStart", true);
                Engine.SetField(op, "hideVisualsOnDeath", true);
            });
            Engine.Step();
            // Keeping only objects in a valid scene leaves out the prefab templates, which do not
            // belong to a scene.
            DroneSwarmUnit[] Swarm() => Object.FindObjectsOfType<DroneSwarmUnit>().Where(d => d.gameObject.scene.IsValid()).ToArray();

            // One drone a second up to three; they circle the operator and shoot at the player.
            Engine.RunSeconds(5f);
            Assert.Equal(3, Swarm().Length);
            // The operator sits at the origin, so this checks that each drone circles it at a
            // distance of 1.5 to 2.5.
            Assert.All(Swarm(), d => Assert.InRange(d.transform.position.magnitude, 1.5f, 2.5f));
            var bolts = Object.FindObjectsOfType<Projectile>().Where(p => p.gameObject.scene.IsValid()).ToArray();
            Assert.NotEmpty(bolts);
            Assert.All(bolts, p => Assert.True(p.Direction.y < 0f, "fired towards the player below"));

            // A lost drone is replaced.
            Object.Destroy(Swarm()[0].gameObject);
            // 1.5 s is enough for the operator to spawn a replacement and return to three drones.
            Engine.RunSeconds(1.5f);
            Assert.Equal(3, Swarm().Length);

            // Killing the operator shuts the swarm down and hides it.
            boss.GetComponent<Health>().Damage(20f, _playerCollider.gameObject, 0f, 0f, Vector3.up);
            Engine.RunSeconds(3f);
            Assert.Empty(Swarm());
            Assert.True(boss.GetComponent<DroneSwarmOperator>().IsDefeated);
            Assert.False(boss.GetComponent<SpriteRenderer>().enabled);
            Assert.False(boss.GetComponent<BoxCollider2D>().enabled);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
