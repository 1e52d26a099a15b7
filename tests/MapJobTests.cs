/*
 * Checks the jobs of the map scene as xUnit facts. Each fact opens a session with a helper such as
 * EnterMapAsHost, StartMenu or StartLocalMap. It then feeds timed steps written as strings, such
 * as key, mouse, scroll, wait, spawn, slider and type, and asserts on the factories' lists,
 * transforms, rigidbodies, animator values and UI widgets. Positions, velocities and gains that
 * come out of the step are checked against ranges or thresholds rather than exact values. The last
 * fact round-trips an enum and a list through the packers and looks up a registered type by its
 * hash.
 */
using System.Collections.Generic;
using System.Linq;
using PurrNet;
using PurrNet.Packing;
using PurrNet.Steam;
using Steamworks;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of the map scene: start as host or client, moving, carrying, tools, damage, UI.</summary>
public class MapJobTests : Play
{
    static BuildingItem Building(string name) => Get<BuildingItem>(name);

    [Fact]
    public void J9_HostStartSpawnsMapAndOwnPlayerOnce()
    {
        EnterMapAsHost();

        Assert.NotNull(Boot.map);
        Assert.Same(Boot.map, Boot.buildingsFactory.map);
        // Both lists are sorted by name before comparing, so the map and the factory may hold the
        // same buildings in any order.
        Assert.Equal(Boot.map.buildings.OrderBy(b => b.name), Boot.buildingsFactory.buildings.OrderBy(b => b.name));
        Assert.Contains(Building("PlankA"), Boot.buildingsFactory.buildings);
        // This is the same tool count that J10 expects on a client after the map is spawned there.
        Assert.Equal(2, Boot.toolsFactory.tools.Count);
        Assert.Single(Boot.playersFactory.players);
        Assert.Same(Me.movement.cameraHolderTransform, Boot.mainCameraTransform.parent);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(SteamFriends.GetPersonaName(), Me.netIdentity.playerName.value);
        Assert.False(Engine.Find("LoadingScreen").activeSelf);
    }

    [Fact]
    public void J10_ClientTakesOwnersAddressSpawnsLaterAndRegistersArrivals()
    {
        StartMenu();
        // The lobby is scripted: a peer Bo hosts and invites, Ready is clicked here and then by
        // Bo, and the 5.2 second wait must be enough for the switch to MainScene that is asserted
        // next.
        Do("peer host Bo 77", "peer invite Bo", "wait 1", "click Ready", "peer ready Bo", "wait 5.2");

        Assert.Equal("MainScene", Engine.activeScene);
        Assert.False(Boot.netManager.isHost);
        // A client's transport address is the host friend's Steam ID written as a decimal string.
        Assert.Equal(SteamPeers.Friend("Bo").m_SteamID.ToString(), Get<SteamTransport>("NetworkManager").address);
        // These two checks bracket the arrival. Me is still null 7.7 seconds after Ready (5.2 +
        // 2.5) and is set after 0.6 more, 8.3 seconds in all.
        Do("wait 2.5");
        Assert.Null(Me);
        Do("wait 0.6");
        Assert.NotNull(Me);

        // Once the map is spawned, the client's factories must list four buildings and two tools.
        Do("spawn map", "wait 0.1");
        Assert.Equal(4, Boot.buildingsFactory.buildings.Count);
        Assert.Equal(2, Boot.toolsFactory.tools.Count);
    }

    [Fact]
    public void J11_MapAloneRedirectsAndLocalTestSpawnsOnce()
    {
        // Starting straight in MainScene must land in BootStrap within 0.1 seconds.
        Game.Start("--scene", "MainScene");
        Do("wait 0.1");
        Assert.Equal("BootStrap", Engine.activeScene);

        StartLocalMap();
        Assert.NotNull(Boot.map);
        // The Spawn object starts hidden here. Invoking the spawn button's onClick directly must
        // then give exactly one player.
        Assert.False(Engine.Find("Spawn").activeSelf);
        Boot.ui.spawnButton.onClick.Invoke();
        Do("wait 0.1");
        Assert.Single(Boot.playersFactory.players);
    }

    [Fact]
    public void J12_WalkRunJumpAndLook()
    {
        StartLocalMap();
        // One second of w must cover 3 to 4.5 units along z, which bounds the walk speed to 3..4.5
        // units per second.
        Do("key w down", "wait 1");
        var walked = Me.transform.position.z;
        Assert.InRange(walked, 3f, 4.5f);
        Assert.True(Me.animator.animator.GetFloat("speed") > 0.3f);

        // Half a second with shift adds more than 3.5 units, so the run is faster than 7 units per
        // second and beats walking's top bound of 4.5.
        Do("key shift down", "wait 0.5", "key shift up", "key w up");
        Assert.True(Me.transform.position.z - walked > 3.5f);

        // 0.1 s after space the height must exceed 1. After 1.5 s more it must be back in
        // 0.85..0.95 with inAir cleared.
        Do("press space", "wait 0.1");
        Assert.True(Me.transform.position.y > 1f);
        Assert.True(Me.animator.animator.GetBool("inAir"));
        Do("wait 1.5");
        Assert.InRange(Me.transform.position.y, 0.85f, 0.95f);
        Assert.False(Me.animator.animator.GetBool("inAir"));

        // The forward's dot with world right is the sine of the turn from +z, so 0.3..0.4 means
        // about 17.5 to 23.6 degrees of yaw for a mouse move of 100.
        Do("move 100 0", "wait 0.1");
        Assert.InRange(Vector3.Dot(Me.transform.forward, Vector3.right), 0.3f, 0.4f);
    }

    [Fact]
    public void J13_GrabCarryRotateScrollAndThrowABuilding()
    {
        StartLocalMap();
        var plank = Building("PlankA");
        Do("wait 0.1");
        // The marker is checked before "press e", so it must already show with no input.
        Assert.True(Me.playerGrab.grabMarker.activeSelf);
        Do("press e", "wait 0.1");

        Assert.Same(plank, Me.spring.hookedBuilding);
        Assert.True(Me.netIdentity.isGrabbingBuilding.value);
        Assert.True(Engine.Find("HintWood").activeSelf);
        // The force arc draws 50 points while a building is held and none after the throw.
        Assert.Equal(50, Me.forceArc.lineRenderer.positionCount);

        // Scrolling by -5 brings the plank to z 0.8..1.2 within a second, and a speed under 0.5
        // shows it has come to rest there.
        Do("scroll -5", "wait 1");
        Assert.InRange(plank.transform.position.z, 0.8f, 1.2f);
        Assert.True(plank.buildingRigidbody.linearVelocity.magnitude < 0.5f);
        // A dot under 0.9 means the plank's up axis has turned more than about 26 degrees from
        // world up, yet it must spin slower than 0.5 rad/s a second after r is released.
        Do("key r down", "wait 0.2", "key r up", "wait 1");
        Assert.True(Vector3.Dot(plank.transform.up, Vector3.up) < 0.9f);
        Assert.True(plank.buildingRigidbody.angularVelocity.magnitude < 0.5f);

        // Holding q for 0.5 s must fill the drop circle to 0.4..0.6. Releasing it then throws the
        // plank along z faster than 3 and clears the arc.
        Do("key q down", "wait 0.5");
        Assert.InRange(Get<Image>("dropCircle").fillAmount, 0.4f, 0.6f);
        Do("key q up", "wait 0.1");
        Assert.Null(Me.spring.hookedBuilding);
        Assert.True(plank.buildingRigidbody.linearVelocity.z > 3f);
        Assert.Equal(0, Me.forceArc.lineRenderer.positionCount);
    }

    [Fact]
    public void J14_GrabAToolShowsItsShadowAndThrowsIt()
    {
        StartLocalMap();
        GrabHammer();
        var hammer = Get<NailHammer>("Hammer");

        Assert.Same(hammer, Me.inventory.equiptedTool);
        Assert.True(Engine.Find("HammerShadow").activeSelf);
        // While the hammer is equipped, its shadow shows and its own view is hidden; the throw
        // swaps them back.
        Assert.False(hammer.view.activeSelf);

        Do("key q down", "wait 0.6", "key q up", "wait 0.1");
        Assert.Null(Me.inventory.equiptedTool);
        Assert.False(Engine.Find("HammerShadow").activeSelf);
        Assert.True(hammer.view.activeSelf);
        Assert.True(hammer.toolRigidbody.linearVelocity.magnitude > 2f);
    }

    [Fact]
    public void J15_HammerNailsPullsOutAndPreviews()
    {
        StartLocalMap();
        GrabHammer();
        var shadow = Get<NailHammer>("Hammer").nailSadow;
        Assert.True(shadow.gameObject.activeSelf);

        // A 0.6 s left press must place exactly one nail, put a HingeJoint on PlankA connected to
        // PlankB's rigidbody, and list the planks in the order PlankA, PlankB.
        Do("mouse left down", "wait 0.6", "mouse left up", "wait 0.1");
        var nail = Assert.Single(Boot.toolsFactory.nails);
        var joint = Building("PlankA").GetComponent<HingeJoint>();
        Assert.Same(Building("PlankB").buildingRigidbody, joint.connectedBody);
        Assert.Equal(new[] { Building("PlankA"), Building("PlankB") }, nail.connectedBuildings);
        Assert.Same(nail.highlightedMaterial, nail.nailRenderer.material);

        // After a 1 s pause, holding right for 0.6 s pulls the nail. It leaves the factory, tests
        // false as a destroyed Unity object, and PlankA's joint is removed.
        Do("wait 1", "mouse right down", "wait 0.6");
        Assert.Empty(Boot.toolsFactory.nails);
        Assert.False(nail);
        Assert.Null(Building("PlankA").GetComponent<HingeJoint>());

        // Once the pull is used, the held right button no longer blocks the left one.
        Do("wait 1", "mouse left down", "wait 0.6", "mouse left up", "mouse right up", "wait 0.1");
        Assert.Single(Boot.toolsFactory.nails);
    }

    [Fact]
    public void J16_SawCutsABuildingInTwoWhileShaking()
    {
        StartLocalMap();
        GrabSaw();
        var noise = Boot.cinemachineShakeCamera;
        var plank = Building("PlankA");

        Do("mouse left down", "wait 0.3");
        // While sawing, the shake amplitude rises above 0.25 and the progress circle starts to
        // fill.
        Assert.True(noise.AmplitudeGain > 0.25f);
        Assert.True(Get<Image>("progressCircle").fillAmount > 0f);
        // 0.6 s of cutting in total must finish the cut: the plank is destroyed and two clones
        // named Plank(Clone) replace it.
        Do("wait 0.3", "mouse left up", "wait 0.5");

        Assert.False(plank);
        var pieces = Boot.buildingsFactory.buildings.Where(b => b.name.StartsWith("Plank(Clone)")).ToList();
        Assert.Equal(2, pieces.Count);
        // The pieces' box widths must add to 1 and their masses to 6, each to three decimals, so
        // the cut splits size and mass with nothing lost.
        Assert.Equal(1f, pieces.Sum(p => p.boxCollider.size.x), 3);
        Assert.Equal(6f, pieces.Sum(p => p.buildingRigidbody.mass), 3);
        // Once the cut ends, the amplitude falls back to about 0.1.
        Assert.InRange(noise.AmplitudeGain, 0.09f, 0.11f);
    }

    [Fact]
    public void J17_HammerHitDamagesAnotherPlayerUntilRagdollThenResurrects()
    {
        StartLocalMap();
        GrabHammer();
        Do("spawn player Bob 0 0.9 1", "wait 0.1");
        var bob = Boot.playersFactory.players.Single(p => p != Me);
        var impulses = Me.GetComponent<CinemachineImpulseSource>().generatedImpulses;

        // The values fit 30 health and 10 damage per hit. One hit gives 30 − 10 = 20, and the next
        // two hits reach 0 and trigger the ragdoll.
        Do("mouse left down", "wait 0.3", "mouse left up", "wait 0.1");
        Assert.Equal(20f, bob.health.health);
        // The first hit must add exactly one impulse to the CinemachineImpulseSource taken above.
        Assert.Single(impulses);

        Do("mouse left down", "wait 0.3", "mouse left up", "wait 0.1", "mouse left down", "wait 0.3", "mouse left up", "wait 0.1");
        Assert.False(bob.ragdoll.mainCollider.enabled);
        Assert.False(bob.ragdoll.animator.enabled);
        // Ragdoll is recognised by the disabled main collider and animator and by at least one
        // push acceptor moving faster than 0.1.
        Assert.Contains(bob.ragdoll.ragdolPushAcceptors, rb => rb.linearVelocity.magnitude > 0.1f);

        Do("wait 3");
        Assert.True(bob.ragdoll.mainCollider.enabled);
        Assert.Equal(30f, bob.health.health);
    }

    [Fact]
    public void J17_HitsOnTheOwnPlayerTakeHearts()
    {
        StartLocalMap();
        // 10 damage turns Heart3 off but keeps Heart2, so the hearts are switched off from the
        // last one down.
        Me.health.Damage(10, Me.transform.position, Vector3.zero);

        Assert.True(Get<Image>("Heart2").enabled);
        Assert.False(Get<Image>("Heart3").enabled);
    }

    [Fact]
    public void J18_ThrownBuildingHurtsThePlayerItHits()
    {
        StartLocalMap();
        // The sequence runs a 3 s settle, the grab, a 1 s charge and 1 s of flight. Bob's health
        // must then lie in 1..29: hurt, but not down to zero.
        Do("spawn player Bob 0 0.9 4", "wait 3", "press e", "key q down", "wait 1", "key q up", "wait 1");

        var bob = Boot.playersFactory.players.Single(p => p != Me);
        Assert.InRange(bob.health.health, 1f, 29f);
    }

    [Fact]
    public void J19_NameTagsShowOthersNamesFacingTheCamera()
    {
        EnterMapAsHost();
        Do("spawn player Bob 0 0.9 4", "wait 0.1");
        var bob = Boot.playersFactory.players.Single(p => p != Me);

        // The own name tag stays empty, while other players show their names.
        Assert.Equal("", Me.playerNameTag.nameText.text);
        Assert.Equal("Bob", bob.playerNameTag.nameText.text);
        var tag = bob.playerNameTag.transform;
        // The tag's forward must point away from the camera (a negative dot with the direction to
        // the camera), which is how a world-space label reads unmirrored.
        Assert.True(Vector3.Dot(tag.forward, Boot.mainCameraTransform.position - tag.position) < 0);
    }

    [Fact]
    public void J20_DebugPanelTogglesAndKeepsSliderAndFieldInStep()
    {
        StartLocalMap();
        Do("press escape");
        Assert.True(Get<Canvas>("DebugGameplayUI").enabled);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // Setting the slider to 1.5 must update the sensitivity and write "1.5" into the field.
        Do("slider LookSlider 1.5");
        Assert.Equal(1.5f, Me.input.lookSensitivity);
        Assert.Equal("1.5", Get<TMP_InputField>("LookInput").text);
        // Typing 5 is clamped to 2, which shows the slider's maximum is 2. The clamped slider
        // value, not the typed text, drives the sensitivity.
        Do("type LookInput 5");
        Assert.Equal(2f, Get<Slider>("LookSlider").value);
        Assert.Equal(2f, Me.input.lookSensitivity);
        // Text that does not parse is rejected, and the field is rewritten from the current value,
        // "2".
        Do("type LookInput abc");
        Assert.Equal("2", Get<TMP_InputField>("LookInput").text);

        Do("press escape");
        Assert.False(Get<Canvas>("DebugGameplayUI").enabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void J22_ConsolePutsEachMessageOnTop()
    {
        StartLocalMap();
        Boot.ui.consoleUI.AddToConsole("first");
        Boot.ui.consoleUI.AddToConsole("second");

        // Each message is put on top with a trailing newline: "first\n" first, then "second\n" +
        // "first\n".
        Assert.Equal("second\nfirst\n", Get<TextMeshProUGUI>("ConsoleText").text);
    }

    [Fact]
    public void J23_CameraShakeBlendsTheNoiseGainsOverTime()
    {
        StartLocalMap();
        var noise = Boot.cinemachineShakeCamera;
        // Shake(0.5) sets the amplitude to 1 at once. The test then resets it to 0.1, the base
        // from which the sustained shake blends.
        Boot.cameraShaker.Shake(0.5f);
        Assert.Equal(1f, noise.AmplitudeGain);
        noise.AmplitudeGain = 0.1f;

        Me.cameraShakeManager.StartSustainedShake();
        // 0.06 s into the blend the gain lies between 0.15 and 0.3. By 0.16 s it has reached the
        // full 0.35 amplitude and 2.9 frequency.
        Do("wait 0.06");
        Assert.InRange(noise.AmplitudeGain, 0.15f, 0.3f);
        Do("wait 0.1");
        Assert.Equal(0.35f, noise.AmplitudeGain, 3);
        Assert.Equal(2.9f, noise.FrequencyGain, 3);
        Assert.True(Me.cameraShakeManager.IsSustainedActive());

        // With weight 0.5 the gain settles halfway between the base and the full value: 0.1 + 0.5
        // × (0.35 − 0.1) = 0.225.
        Me.cameraShakeManager.SetSustainedShakeWeight(0.5f);
        Do("wait 0.2");
        Assert.Equal(0.225f, noise.AmplitudeGain, 3);

        // Stopping must blend back to the base 0.1 within 0.3 s and end the sustained state.
        Me.cameraShakeManager.StopSustainedShake();
        Do("wait 0.3");
        Assert.Equal(0.1f, noise.AmplitudeGain, 3);
        Assert.False(Me.cameraShakeManager.IsSustainedActive());
    }

    [Fact]
    public void J24_GeneratedSerializersRoundTripMaterials()
    {
        StartLocalMap();
        var stream = new BitPacker();
        Packer<BuildingItem.BuildingMaterial>.Write(stream, BuildingItem.BuildingMaterial.unSawableWood);
        // A delta write whose new value equals the old one costs exactly one bit.
        var start = stream.positionInBits;
        DeltaPacker<BuildingItem.BuildingMaterial>.Write(stream, BuildingItem.BuildingMaterial.wood, BuildingItem.BuildingMaterial.wood);
        Assert.Equal(start + 1, stream.positionInBits);
        DeltaPacker<BuildingItem.BuildingMaterial>.Write(stream, BuildingItem.BuildingMaterial.wood, BuildingItem.BuildingMaterial.iron);
        var list = new List<BuildingItem.BuildingMaterial> { BuildingItem.BuildingMaterial.iron, BuildingItem.BuildingMaterial.wood };
        Packer<List<BuildingItem.BuildingMaterial>>.Write(stream, list);

        // Reads follow the write order: the plain value, the unchanged delta, the changed delta,
        // then the list.
        stream.ResetPosition();
        var read = BuildingItem.BuildingMaterial.wood;
        Packer<BuildingItem.BuildingMaterial>.Read(stream, ref read);
        Assert.Equal(BuildingItem.BuildingMaterial.unSawableWood, read);
        DeltaPacker<BuildingItem.BuildingMaterial>.Read(stream, BuildingItem.BuildingMaterial.wood, ref read);
        Assert.Equal(BuildingItem.BuildingMaterial.wood, read);
        DeltaPacker<BuildingItem.BuildingMaterial>.Read(stream, BuildingItem.BuildingMaterial.wood, ref read);
        Assert.Equal(BuildingItem.BuildingMaterial.iron, read);
        List<BuildingItem.BuildingMaterial> readList = null;
        Packer<List<BuildingItem.BuildingMaterial>>.Read(stream, ref readList);
        Assert.Equal(list, readList);

        // IHealthy must be registered under the hash of its type handle, and looking up that hash
        // must give the same type back.
        Assert.True(NetworkRegister.TryGetType(NetworkRegister.Hash(typeof(IHealthy).TypeHandle), out var type));
        Assert.Equal(typeof(IHealthy), type);
    }
}
