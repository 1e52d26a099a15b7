/*
 * Tests of the bootstrap menu, driven as a player would drive it. Each test starts the menu with
 * StartMenu, feeds commands such as peer join, click and wait through Do, and then checks scene
 * objects, lobby members and Steam state. Captured collects console output so that log lines can
 * be asserted. RunExample instead launches the program assembly as its own dotnet process, with
 * launch arguments and commands on stdin. A short wait follows every peer or click command,
 * because the effects are only checked after game time has advanced.
 */
using System.Diagnostics;
using System.Linq;
using PurrLobby;
using PurrNet.Steam;
using Steamworks;
using TinyGiantStudio.Text;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The jobs of the bootstrap scene: lobby, ready, countdown, invites, settings, Steam adapter.</summary>
public class MenuJobTests : Play
{
    /// <summary>
    /// Model numbers start at 1, so ModelName(1) reads the text of the first lobby slot.
    /// </summary>
    static string ModelName(int i) => Engine.Find("PlayerModel" + i).GetComponentInChildren<Modular3DText>().Text;
    /// <summary>
    /// Found again through Get on every access, so it follows whichever LobbyManager the scene
    /// holds at that moment.
    /// </summary>
    static LobbyManager Lobby => Get<LobbyManager>("LobbyManager");

    [Fact]
    public void J1_StartMakesTheRoomAndShowsTheOwnName()
    {
        StartMenu();

        var root = Get<Root>("Root");
        // The Root found by name must be the very instance that the scene channel keeps.
        Assert.Same(root, Game.scenes.bootChannel.root);
        Assert.True(Engine.Find("PlayerModel1").activeSelf);
        Assert.Equal(SteamFriends.GetPersonaName(), ModelName(1));
        // The lobby id string must match the adapter's numeric Steam id written as text.
        Assert.Equal(Lobby.CurrentLobby.LobbyId, root.steamAdapter.lobbyId.m_SteamID.ToString());
    }

    [Fact]
    public void J2_FriendJoiningShowsOnTheNextModel()
    {
        StartMenu();
        Do("peer join Ann", "wait 0.1");

        Assert.True(Engine.Find("PlayerModel2").activeSelf);
        Assert.Equal("Ann", ModelName(2));
        // Only one friend joined, so the third model stays hidden.
        Assert.False(Engine.Find("PlayerModel3").activeSelf);
    }

    [Fact]
    public void J3_ReadyButtonIsPushedAndTogglesReadiness()
    {
        StartMenu();
        Do("peer join Ann", "wait 0.1", "click Ready", "wait 0.2");

        // Members[0] is the local player, who made the lobby.
        Assert.True(Lobby.CurrentLobby.Members[0].IsReady);
        Assert.Equal("Ready", Engine.Find("ReadyText").GetComponent<Modular3DText>().Material.name);
        // A pushed Ready button sits below z = -0.1.
        Assert.True(Engine.Find("Ready").transform.position.z < -0.1f);

        Do("click Ready", "wait 0.1");
        Assert.False(Lobby.CurrentLobby.Members[0].IsReady);
        // Readiness shows as the material name, "Ready" when on and "Invisible" when off.
        Assert.Equal("Invisible", Engine.Find("ReadyText").GetComponent<Modular3DText>().Material.name);
    }

    [Fact]
    public void J4_AllReadyCountsDownDropsAndLoadsTheMap()
    {
        StartMenu();
        // The countdown starts only once both members are ready.
        Do("peer join Ann", "wait 0.1", "click Ready", "peer ready Ann", "wait 0.1");

        Assert.True(Engine.Find("LoadingScreen").activeSelf);
        // The counter starts at 3 and drops one per second, so it reads 2 after one more second.
        Assert.Equal("3", Get<TextMeshProUGUI>("Counter").text);
        Do("wait 1");
        Assert.Equal("2", Get<TextMeshProUGUI>("Counter").text);
        var beams = Engine.Find("Construction").GetComponentsInChildren<Animator>();
        // Three more seconds, four after all ready, fire the drop trigger on every beam animator
        // and log the transition. One more second then loads MainScene.
        var output = Captured("wait 3");
        Assert.All(beams, a => Assert.True(a.GetTrigger("drop")));
        Assert.Contains("[Transition]", output);
        Do("wait 1");
        Assert.Equal("MainScene", Engine.activeScene);
    }

    [Fact]
    public void J5_UnreadyDuringTheCountdownStopsIt()
    {
        StartMenu();
        // Ann readies, the countdown runs for 1.2 s, and a second "peer ready Ann" toggles her
        // back to unready.
        Do("peer join Ann", "wait 0.1", "click Ready", "peer ready Ann", "wait 1.2", "peer ready Ann", "wait 0.1");

        // The counter is cleared, and five more seconds still leave BootStrap, so no load stays
        // pending.
        Assert.Equal("", Get<TextMeshProUGUI>("Counter").text);
        Do("wait 5");
        Assert.Equal("BootStrap", Engine.activeScene);
    }

    [Fact]
    public void J6_InviteOpensTheOverlayForTheCurrentLobby()
    {
        StartMenu();
        var output = Captured("click Invite");

        Assert.Contains($"Invite overlay opened for lobby {Lobby.CurrentLobby.LobbyId}", output);
    }

    [Fact]
    public void J7_QuitButtonQuits()
    {
        StartMenu();
        Do("click Quit");

        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void J8_FriendsInviteJoinsTheirLobbyThroughTheBridge()
    {
        StartMenu();
        // The two seconds give the invite bridge time to leave the own lobby and join Bo's.
        var output = Captured("peer invite Bo", "wait 2");

        Assert.Contains("External join flow finished", output);
        // Bo owns the joined lobby, so he is Members[0], the local player is not owner, and the
        // models list Bo first.
        Assert.Equal(SteamPeers.Friend("Bo").m_SteamID.ToString(), Lobby.CurrentLobby.Members[0].Id);
        Assert.False(Lobby.CurrentLobby.IsOwner);
        Assert.Equal("Bo", ModelName(1));
        Assert.Equal(SteamFriends.GetPersonaName(), ModelName(2));
    }

    /// <summary>
    /// Closing stdin after writing marks the end of input. Reading stdout to the end before
    /// WaitForExit keeps a full output pipe from stalling the child process.
    /// </summary>
    static string RunExample(string args, string input)
    {
        var info = new ProcessStartInfo("dotnet", $"\"{typeof(Game).Assembly.Location}\" {args}")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var process = Process.Start(info);
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    [Fact]
    public void J8_ConnectLobbyOnTheCommandLineJoinsThatLobby()
    {
        // "peer host Bo 77" makes lobby 77 with Bo as host. "dump PlayerModel1" prints that model,
        // whose text must hold 'Bo'.
        var output = RunExample("+connect_lobby 77", "peer host Bo 77\nwait 2\ndump PlayerModel1\n");

        Assert.Contains("Found +connect_lobby in launch args: 77", output);
        Assert.Contains("External join flow finished for lobby 77", output);
        Assert.Contains("'Bo'", output);
    }

    [Fact]
    public void J8_NonNumericConnectLobbyIsIgnored()
    {
        // A non-numeric value counts as absent, so no join flow starts.
        var output = RunExample("+connect_lobby abc", "wait 1\n");

        Assert.Contains("No +connect_lobby found in launch args.", output);
        Assert.DoesNotContain("Starting external join flow", output);
    }

    [Fact]
    public void J21_SettingsCloseHidesAndToMenuReloadsTheMenu()
    {
        EnterMapAsHost();
        Do("button Close");
        Assert.False(Engine.Find("Settings").activeSelf);

        // After ToMenu, exactly one Root exists in the reloaded menu, and the channel points at it
        // rather than at a leftover.
        Do("button ToMenu", "wait 0.5");
        Assert.Equal("BootStrap", Engine.activeScene);
        Assert.Single(Engine.SceneObjects(), o => o.GetComponent<Root>() != null);
        Assert.Same(Get<Root>("Root"), Game.scenes.bootChannel.root);
    }

    [Fact]
    public void J25_SteamAdapterPublishesAddressChecksReadyAndFollowsTheServer()
    {
        StartMenu();
        var adapter = Get<Root>("Root").steamAdapter;
        adapter.StartLobby();
        Do("wait 0.1");
        // StartLobby publishes the own Steam id under the lobby data key "address".
        Assert.Equal(adapter.GetSteamID().ToString(), SteamMatchmaking.GetLobbyData(adapter.lobbyId, "address"));

        Do("peer join Ann", "wait 0.1");
        Assert.Equal(1, adapter.GetFriendsCount());
        Assert.Equal("Ann", adapter.GetFriendName(adapter.GetFriendIdByIndex(0)));
        Assert.True(adapter.IsFriendPlayingSameGame(adapter.GetFriendIdByIndex(0)));

        Do("click Ready", "wait 0.1");
        // Only the local player is ready, so the loading screen stays hidden until Ann readies
        // too.
        Assert.False(Engine.Find("LoadingScreen").activeSelf);
        Do("peer ready Ann", "wait 0.1");
        Assert.True(Engine.Find("LoadingScreen").activeSelf);

        // A join request joins; a member of a lobby whose server runs takes the host's address.
        Do("peer host Bo 77", "peer invite Bo", "wait 1");
        Assert.Equal(77ul, adapter.lobbyId.m_SteamID);
        SteamPeers.RunServer("Bo");
        Do("wait 0.1");
        // Once Bo's server runs, hostAdress switches to Bo's Steam id.
        Assert.Equal(SteamPeers.Friend("Bo").m_SteamID.ToString(), adapter.hostAdress);
    }
}
