using NUnit.Framework;
using BravoNo;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace KR2.Tests.Gameplay
{
	// These must be run in editor play mode via the TestRunner because the unit tests run without initializing the app scene first
	public class LevelEntityFactoryTests
	{
		[Test]
		public void PrePoolObjectCountByName_CorrectCounts()
		{
			var levelEntityFactoryGameObject = MonoBehaviour.Instantiate(Resources.Load<GameObject>("Prefabs/LevelEntityFactory"));
			var entityFactory = levelEntityFactoryGameObject.GetComponent<LevelEntityFactory>();
			var prePoolCounts = new Dictionary<string, int>
			{
				["bomb"] = 1,
				["turret_metal_ice"] = 2,
				["turret_metal_poison"] = 1,
				["potion_land"] = 1,
				["saw_rotating_wood"] = 1,
				["saw_rotating_metal"] = 2,
				["piston"] = 2
			};

			// Pre-pooling the listed names also pools the entities they produce.
			entityFactory.PrePoolObjectCountByName(prePoolCounts);

			// Build up an expected list of pre-pool sizes for other level entities in code so the tests will error if these values change without updating the test file
			Dictionary<string, int> MakeExpectedCounts()
			{
				// The listed names are expected at their own counts as well.
				var extraExpectedCounts = prePoolCounts.Clone();

				// For example, one bomb pre-pools 5 explosions and two ice turrets pre-pool 20
				// projectile_ice.
				extraExpectedCounts["explosion"] = extraExpectedCounts["bomb"] * 5;
				extraExpectedCounts["projectile_ice"] = extraExpectedCounts["turret_metal_ice"] * 10;
				extraExpectedCounts["projectile_poison"] = extraExpectedCounts["turret_metal_poison"] * 10;
				extraExpectedCounts["ground_potion"] = extraExpectedCounts["potion_land"];

				// With these inputs fire is 1 + 1 * 2 + 30 = 33.
				extraExpectedCounts["fire"] = extraExpectedCounts["bomb"] + extraExpectedCounts["saw_rotating_wood"] * 2 + 30;
				extraExpectedCounts["ice"] = extraExpectedCounts["bomb"] + 30;
				extraExpectedCounts["poison"] = extraExpectedCounts["bomb"] + 30;
				// With these inputs this is 1 + 2 + 1 = 4.
				extraExpectedCounts[entityFactory.OffGroundEntityName()] = extraExpectedCounts["bomb"] + extraExpectedCounts["turret_metal_ice"] + extraExpectedCounts["turret_metal_poison"];

				// Copies
				extraExpectedCounts["saw_wood"] = extraExpectedCounts["saw_rotating_wood"];
				extraExpectedCounts["saw_metal"] = extraExpectedCounts["saw_rotating_metal"];
				extraExpectedCounts["paddle"] = extraExpectedCounts["piston"];

				return extraExpectedCounts;
			}

			// Every expected name is checked, so a changed multiplier fails here.
			foreach (var expectedCount in MakeExpectedCounts())
			{
				Assert.AreEqual(expectedCount.Value, entityFactory.PooledEntityCount(expectedCount.Key));
			}
		}
	}
}
