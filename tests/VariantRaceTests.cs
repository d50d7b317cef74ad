using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each variant's race, from the menu to the results, by a typed session that wins it (tests/Sessions),
/// stopped at the go to check what the variant adds to the car race.
/// </summary>
public class VariantRaceTests : GameTest
{
	string[] m_session;

	/// <summary>Starts the variant and runs its session up to the input choice.</summary>
	void StartSession(string game)
	{
		m_session = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Sessions", game + ".txt"));
		Start(game);
		Run(m_session.TakeWhile(l => l != "click buttonsButton").ToArray());
	}

	/// <summary>The rest of the session: the race and its results.</summary>
	string FinishSession()
	{
		string results = Run(m_session.SkipWhile(l => l != "click buttonsButton").ToArray());
		Assert.Contains("YOU ARE [#77E036]1/4", results);
		Assert.False(CEGameManager.IsLevelLocked(2));
		Assert.True(CEGameManager.GetMoney() > 2000f);
		return results;
	}

	static CEVehicle[] Vehicles()
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(CEVehicle)).Cast<CEVehicle>().ToArray();
	}

	[Fact]
	public void FormulaCarsCarryTheirPilotsAndTheWorldsDecals()
	{
		StartSession("formula");
		Assert.All(Vehicles(), v => Assert.NotNull(v.GetComponentInChildren<CEPilot>()));
		Assert.Equal("World1", Player().transform.FindChild("Renderers").FindChild("Decals").GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name);
		Assert.Contains("shopButton: SHOP", FinishSession());
	}

	[Fact]
	public void MotosHoverWithNoWheelsAndTheirRidersLeanInTheCorners()
	{
		StartSession("motos");
		Assert.All(Vehicles(), v => Assert.Empty(v.GetComponentsInChildren<WheelCollider>()));
		CEVehicleAnimator rider = Player().GetComponentInChildren<CEPilot>().m_animator;
		Run(m_session.SkipWhile(l => l != "click buttonsButton").Take(4).ToArray());
		Assert.InRange(Player().transform.position.y, 0.01f, 1f);
		Assert.Equal(0, rider.m_lastAnimationPlayed);
		Run("hold rightButton3 0.6");
		Assert.Contains(rider.m_lastAnimationPlayed, new[] { 3, 4 });
		StartSession("motos");
		FinishSession();
	}

	/// <summary>A moto 8 m behind another, the same way at speed, is aspired and gains on one with the other beside it; out of it, the effect stops.</summary>
	[Fact]
	public void MotosGainInTheSlipstreamOfAnother()
	{
		float[] gains = new float[2];
		for (int behind = 0; behind < 2; behind++)
		{
			StartRace("motos");
			Run("click buttonsButton", "wait 7");
			Transform player = Player().transform;
			CEVehicle other = Vehicles().First(v => v.GetComponent<CEAIVehicleController>() != null);
			other.transform.rotation = player.rotation;
			other.transform.position = player.position + (behind == 1 ? player.forward * 8f : player.right * 10f);
			other.GetComponent<Rigidbody>().velocity = player.GetComponent<Rigidbody>().velocity;
			float speed = Player().GetLastLocalVelocity();
			Run("wait 1");
			gains[behind] = Player().GetLastLocalVelocity() - speed;
			Assert.Equal(behind == 1, player.GetComponentInChildren<CEAspirationFX>().m_isPlaying);
		}
		Assert.True(gains[1] > gains[0] + 0.5f);
		Vehicles().First(v => v.GetComponent<CEAIVehicleController>() != null).transform.position += Player().transform.right * 10f;
		Run("wait 1");
		Assert.False(Player().GetComponentInChildren<CEAspirationFX>().m_isPlaying);
	}

	[Fact]
	public void BoatsFloatOnTheCourseAndSlowOnTheBanks()
	{
		StartSession("boats");
		Assert.All(Vehicles(), v => Assert.IsType<CEBoatBehaviour>(v.GetBehaviour()));
		Assert.Contains("shopButton: SHOP", FinishSession());
		StartSession("boats");
		Run("click buttonsButton", "wait 9");
		float onCourse = Player().GetLastLocalVelocity();
		Run("hold leftButton3 1", "wait 5");
		Assert.True(Player().GetLastLocalVelocity() < onCourse * 0.8f);
	}

	/// <summary>A moto that loses its slipstream rival, regains it and loses it again keeps the slipstream for the stop delay after the second loss too.</summary>
	[Fact]
	public void MotosKeepTheSlipstreamForTheStopDelayAfterEachLoss()
	{
		StartRace("motos");
		Run("click buttonsButton", "wait 7");
		Transform player = Player().transform;
		CEVehicle other = Vehicles().First(v => v.GetComponent<CEAIVehicleController>() != null);
		CEAspirationFX fx = player.GetComponentInChildren<CEAspirationFX>();
		for (int loss = 0; loss < 2; loss++)
		{
			other.transform.rotation = player.rotation;
			other.transform.position = player.position + player.forward * 8f;
			other.GetComponent<Rigidbody>().velocity = player.GetComponent<Rigidbody>().velocity;
			Run(loss == 0 ? "wait 1" : "wait 0.4");
			Assert.True(fx.m_isPlaying);
			other.transform.position += player.right * 10f;
			Run("wait 0.2");
			Assert.True(fx.m_isPlaying);
		}
	}

	/// <summary>Steering again just after a release restarts the turn at 40% and ramps it from there, without jumping to the full turn rate.</summary>
	[Theory]
	[InlineData("motos", "wait 7")]
	[InlineData("boats", "wait 5")]
	public void ReSteeringJustAfterAReleaseRampsTheTurnFromFortyPercent(string game, string wait)
	{
		StartRace(game);
		Run("click buttonsButton", wait, "hold rightButton3 0.1", "wait 0.1", "hold rightButton3 0.1");
		Transform player = Player().transform;
		float yaw = player.InverseTransformDirection(player.GetComponent<Rigidbody>().angularVelocity).y;
		Run("hold rightButton3 0.06");
		Assert.InRange(player.InverseTransformDirection(player.GetComponent<Rigidbody>().angularVelocity).y, yaw, yaw * 1.5f);
	}

	/// <summary>Driving straight at speed after a steer, the thrust stays along the hull: no sideways slide builds up.</summary>
	[Theory]
	[InlineData("motos", "wait 6")]
	[InlineData("boats", "wait 4")]
	public void StraightAfterASteerTheThrustStaysAlongTheHull(string game, string wait)
	{
		StartRace(game);
		Run("click buttonsButton", wait, "hold leftButton3 0.1", "wait 1.5");
		Transform player = Player().transform;
		Assert.True(Player().GetLastLocalVelocity() > 10f);
		Assert.InRange(Vector3.Dot(player.GetComponent<Rigidbody>().velocity, player.right), -0.1f, 0.1f);
	}
}
