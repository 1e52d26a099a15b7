/*
 * Tests of the rules and edge cases under the menu and map jobs: the readiness gate, transition
 * timing, invite bridge guards, spring grabbing, tool drop, hammer nailing and cooldown, and saw
 * cuts. Map tests start with StartLocalMap, where "press e" grabs what the player faces and "move"
 * turns the view. Private fields are reached through reflection to set up cases the UI cannot
 * reach. Every timing assertion rests on game time advanced by wait.
 */
using System.Linq;
using System.Reflection;
using EasyTransition;
using PurrLobby;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : Play
{
    /// <summary>
    /// Looked up fresh each call, so after a cut it finds whatever object then carries the name.
    /// </summary>
    static BuildingItem Building(string name) => Get<BuildingItem>(name);

    [Fact]
    public void ReadyAloneDoesNothingUnlessOneCanPlay()
    {
        // Unlike StartMenu, no wait follows, so the first click comes right after start.
        Game.Start();
        // The first frame and every due Start run before the first click reaches the button.
        Assert.DoesNotContain("Error", Captured("click Ready", "wait 0.1"));
        var lobby = Get<LobbyManager>("LobbyManager");
        Assert.False(lobby.CurrentLobby.Members[0].IsReady);

        // Sets the private isOneCanPlay flag through reflection so that a lone player may ready.
        typeof(MenuUI).GetField("isOneCanPlay", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Get<MenuUI>("Menu"), true);
        Do("click Ready", "wait 0.1");
        Assert.True(lobby.CurrentLobby.Members[0].IsReady);
    }

    [Fact]
    public void TransitionSpeedShortensTheWaitBeforeTheMap()
    {
        StartMenu();
        var loader = Get<SceneLoader>("SceneLoader");
        // The private transition settings are fetched through reflection and edited in place
        // before the change starts.
        var transition = (TransitionSettings)typeof(SceneLoader).GetField("transition", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(loader);
        transition.autoAdjustTransitionTime = true;
        transition.transitionSpeed = 2;

        loader.StartSceneChange();
        // With auto adjust on and speed 2, the map loads between 0.4 s and 0.6 s after
        // StartSceneChange.
        Do("wait 0.4");
        Assert.Equal("BootStrap", Engine.activeScene);
        Do("wait 0.2");
        Assert.Equal("MainScene", Engine.activeScene);
    }

    [Fact]
    public void InviteBridgeIgnoresEmptyAndRepeatedLobbiesAndLeavesBeforeSwitching()
    {
        StartMenu();
        // Lobby id 0 is rejected with a log line and queues nothing.
        Assert.Contains("Ignored empty lobby id", Captured(() => SteamInviteBridge.Instance.QueueExternalLobbyJoin(0)));
        Do("peer host Bo 77", "peer invite Bo", "wait 1.5");

        // A second invite to lobby 77, where the player already is, is ignored.
        Assert.Contains("Already in target lobby 77", Captured("peer invite Bo", "wait 0.2"));
        // An invite to Cy's lobby first leaves lobby 77, then makes Cy Members[0].
        var output = Captured("peer invite Cy", "wait 1.5");
        Assert.Contains("Leaving current lobby 77", output);
        Assert.Equal("Cy", Get<LobbyManager>("LobbyManager").CurrentLobby.Members[0].DisplayName);
    }

    [Fact]
    public void SpringForceIsCappedAndGrabDistanceClamped()
    {
        StartLocalMap();
        var plank = Building("PlankA");
        // The grab plus an upward look lifts PlankA above 1.3.
        Do("press e", "move 0 100", "wait 1.5");
        Assert.True(plank.transform.position.y > 1.3f);

        // With forceMax cut to 10, the spring can no longer hold the plank up, and it sinks below
        // 1.1.
        Me.spring.forceMax = 10;
        Do("wait 1.5");
        Assert.True(plank.transform.position.y < 1.1f);

        // Scrolling past either end clamps the hook's z to minGrabDist or maxGrabDist, compared to
        // 3 decimals.
        Do("scroll -50", "wait 0.1");
        Assert.Equal(Me.spring.minGrabDist, Me.spring.hook.transform.localPosition.z, 3);
        Do("scroll 50", "wait 0.1");
        Assert.Equal(Me.spring.maxGrabDist, Me.spring.hook.transform.localPosition.z, 3);
    }

    [Fact]
    public void HeldBuildingTurnsTheShortWayToTheHook()
    {
        StartLocalMap();
        var plank = Building("PlankA");
        Do("press e", "wait 0.5", "key r down", "wait 0.26", "key r up", "wait 0.6");

        // The hook turned 260 degrees forward, so the plank turns 100 degrees back to meet it, its
        // front rising without ever facing backwards.
        Assert.True(plank.transform.forward.y > 0.5f && plank.transform.forward.z > 0.3f);
    }

    [Fact]
    public void IntegralGainPullsTheHeldBuildingOntoTheHook()
    {
        StartLocalMap();
        // A large integral gain removes the steady offset, leaving the anchor within 0.1 of the
        // hook.
        Me.spring.integralRigidity = 400;
        Do("press e", "move 0 100", "wait 2");

        Assert.True(Vector3.Distance(Me.spring.anchor.position, Me.spring.hook.transform.position) < 0.1f);
    }

    [Fact]
    public void OwnersDropRequestReleasesTheToolOnTheServer()
    {
        StartLocalMap();
        GrabHammer();
        var hammer = Get<NailHammer>("Hammer");
        // Drop is called directly on the owner's ToolNet. The tool must show again, collide again,
        // lose its shadow and have no owner.
        hammer.toolNet.Drop();

        Assert.True(hammer.view.activeSelf);
        Assert.True(hammer.toolCollider.enabled);
        Assert.False(Engine.Find("HammerShadow").activeSelf);
        Assert.Null(hammer.toolNet.toolOwner.value);
    }

    [Fact]
    public void ThrowSpeedIsCappedAfterTheLongestHold()
    {
        StartLocalMap();
        var plank = Building("PlankA");
        // Holding q for 2 s passes the longest charge, so the release speed equals
        // dropVelocityMax, compared at 0 decimals.
        Do("press e", "wait 0.1", "key q down", "wait 2", "key q up", "wait 0.04");

        Assert.Equal(Me.spring.dropVelocityMax, plank.buildingRigidbody.linearVelocity.magnitude, 0);
    }

    [Fact]
    public void OwnHeldBuildingCannotHurtItsHolder()
    {
        StartLocalMap();
        // Scroll -50 pulls the plank against its holder. Its damage window is open, yet health
        // stays at 30.
        Do("press e", "scroll -50", "wait 1");

        Assert.True(Building("PlankA").throwabeDamager.IsInDamageTime());
        Assert.Equal(30f, Me.health.health);
    }

    [Fact]
    public void HudHintFollowsWhatIsHeld()
    {
        StartLocalMap();
        GrabHammer();
        Assert.True(Engine.Find("HintHammer").activeSelf);

        // While the hammer is held, the player turns to a plank and grabs it. Each q then drops
        // one item, plank first and hammer second, and the hint steps back each time.
        Do("move 20 0", "wait 0.1", "press e", "wait 0.1");
        Assert.True(Engine.Find("HintHammerWood").activeSelf);
        Do("press q", "wait 0.1");
        Assert.True(Engine.Find("HintHammer").activeSelf);
        Do("press q", "wait 0.1");
        Assert.True(Engine.Find("HintDefault").activeSelf);
        Assert.False(Engine.Find("HintHammer").activeSelf);
    }

    [Fact]
    public void HammerNailsOnlyValidMaterialsAndNotAStaticPair()
    {
        StartLocalMap();
        GrabHammer();
        // An iron plank gets no nail and no nail shadow.
        Building("PlankB").buildingMaterial = BuildingItem.BuildingMaterial.iron;
        Do("mouse left down", "wait 0.6", "mouse left up", "wait 1");
        Assert.Empty(Boot.toolsFactory.nails);
        Assert.False(Get<NailHammer>("Hammer").nailSadow.gameObject.activeSelf);

        Building("PlankB").buildingMaterial = BuildingItem.BuildingMaterial.wood;
        // When both planks are static, no nail is made.
        Building("PlankA").isStatic = Building("PlankB").isStatic = true;
        Do("mouse left down", "wait 0.6", "mouse left up", "wait 1");
        Assert.Empty(Boot.toolsFactory.nails);

        Building("PlankB").isStatic = false;
        Do("mouse left down", "wait 0.6", "mouse left up", "wait 0.1");
        // One wood plank free to move is enough for a nail.
        Assert.Single(Boot.toolsFactory.nails);
    }

    [Fact]
    public void HammerWaitsForItsCooldown()
    {
        StartLocalMap();
        GrabHammer();
        // A second swing right after the first, aimed elsewhere, falls inside the cooldown and
        // adds nothing.
        Do("mouse left down", "wait 0.6", "mouse left up", "move 20 0", "wait 0.1");
        Do("mouse left down", "wait 0.6", "mouse left up", "wait 0.1");
        Assert.Single(Boot.toolsFactory.nails);

        Do("wait 0.5", "mouse left down", "wait 0.6", "mouse left up", "wait 0.1");
        Assert.Equal(2, Boot.toolsFactory.nails.Count);
    }

    [Fact]
    public void SawPiecesSplitSizeMassAndPositionAtTheCut()
    {
        StartLocalMap();
        var plank = Building("PlankA");
        // Cutting at x = 0.25 splits a plank of width 1 centred at 0 into 0.75 and 0.25. The mass
        // of 6 divides 4.5 to 1.5, and the centres land midway at -0.125 and 0.375.
        Get<Saw>("Saw").Cut(plank, new Vector3(0.25f, 1.6f, 1.485f));
        Do("wait 0.02");

        // Unity's bool conversion makes a destroyed object false.
        Assert.False(plank);
        // Sorting the pieces by x puts the left piece at index 0.
        var pieces = Boot.buildingsFactory.buildings.Where(b => b.name.StartsWith("Plank(Clone)")).OrderBy(b => b.transform.position.x).ToArray();
        Assert.Equal(new[] { 0.75f, 0.25f }, pieces.Select(p => p.tartgetScale.value));
        Assert.Equal(new[] { 0.75f, 0.25f }, pieces.Select(p => (float)System.Math.Round(p.boxCollider.size.x, 3)));
        Assert.Equal(new[] { 0.75f, 0.25f }, pieces.Select(p => (float)System.Math.Round(p.viewTransform.localScale.x, 3)));
        Assert.Equal(new[] { 4.5f, 1.5f }, pieces.Select(p => (float)System.Math.Round(p.buildingRigidbody.mass, 3)));
        Assert.Equal(-0.125f, pieces[0].transform.position.x, 3);
        Assert.Equal(0.375f, pieces[1].transform.position.x, 3);
    }

    [Fact]
    public void RescaleOfAScaledBuildingKeepsTheColliderWithTheView()
    {
        StartLocalMap();
        var plank = Building("PlankA");
        plank.transform.localScale = new Vector3(2f, 2f, 2f);
        // Scaling a plank whose transform is already scaled 2 must keep the collider size equal to
        // the view scale.
        plank.tartgetScale.value = 0.5f;

        Assert.Equal(plank.viewTransform.localScale, plank.boxCollider.size);
    }

    [Fact]
    public void CutMovesEachNailToThePieceOnItsSide()
    {
        StartLocalMap();
        GrabHammer();
        Do("mouse left down", "wait 0.6", "mouse left up", "wait 0.1");
        var oldNail = Boot.toolsFactory.nails.Single();

        // The cut at x = -0.25 leaves the nail's point on the right piece. The old nail is
        // destroyed, and one new nail joins the right piece to PlankB through a hinge.
        Get<Saw>("Saw").Cut(Building("PlankA"), new Vector3(-0.25f, 1.6f, 1.485f));
        Do("wait 0.02");

        Assert.False(oldNail);
        var nail = Boot.toolsFactory.nails.Single();
        var right = Boot.buildingsFactory.buildings.Where(b => b.name.StartsWith("Plank(Clone)")).OrderBy(b => b.transform.position.x).Last();
        Assert.Equal(new[] { right, Building("PlankB") }, nail.connectedBuildings);
        Assert.Same(Building("PlankB").buildingRigidbody, right.GetComponent<HingeJoint>().connectedBody);
    }

    [Fact]
    public void CuttingTheHeldBuildingDropsIt()
    {
        StartLocalMap();
        GrabSaw();
        // With the saw held, e also grabs PlankA on the spring.
        Do("press e", "wait 0.1");
        Assert.NotNull(Me.spring.hookedBuilding);

        // Sawing the held plank frees the spring, clears the networked grab flag and removes
        // PlankA.
        Do("mouse left down", "wait 0.6", "mouse left up", "wait 0.1");
        Assert.Null(Me.spring.hookedBuilding);
        Assert.False(Me.netIdentity.isGrabbingBuilding.value);
        Assert.DoesNotContain(Boot.buildingsFactory.buildings, b => b.name == "PlankA");
    }
}
