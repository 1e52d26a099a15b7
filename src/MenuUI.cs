/*
 * Lobby menu that mirrors lobby members onto 3D player models, toggles the local ready state and
 * runs a start countdown. Init picks the runtime LobbyManager and subscribes to its join, update,
 * all-ready and cancel events. When all members are ready, a coroutine counts down, plays the drop
 * construction animation and then asks the SceneLoader to change scene. A cancel stops that
 * coroutine and clears the counter.
 */
using System.Collections;
using System.Collections.Generic;
using PurrLobby;
using PurrLobby.Providers;
using Steamworks;
using TinyGiantStudio.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuUI : MonoBehaviour
{
    Root _root;
    /// <summary>
    /// KickButton exposes its own OnClick event, separate from the UI Button's onClick.
    /// </summary>
    public KickButton readyButton, inviteButton, quitButton;
    public Button backButton;

    /// <summary>
    /// Local copy of the ready state, flipped on each accepted click to choose the button's
    /// material. It is never read back from the lobby.
    /// </summary>
    bool isReadyLocal;

    [SerializeField] private List<GameObject> playerModels;

    [SerializeField] private LobbyManager _runtimeManager;
    [SerializeField] private LobbyManager _editorManager;
    [SerializeField] private SteamLobbyProvider _steamLobbyProvider;
    [SerializeField] private SteamLobbyProvider _editorSteamProvider;
    [SerializeField] private Test_DropConstruction _dropConstruction;

    public SteamLobbyProvider EditorLobbyProvider => _editorSteamProvider;

    LobbyManager _lobbyManager;

    [SerializeField] private TextMeshProUGUI counter;
    private Coroutine _coroutine;
    [SerializeField] private Material readyMaterial;
    [SerializeField] private Material invincibleMaterial;
    [SerializeField] private SceneLoader sceneLoader;

    public LobbyManager CurrentLobbyManager => _lobbyManager;


    [SerializeField] private GameObject editorLobby;
    [SerializeField] private bool isOneCanPlay;

    public void Init(Root root)
    {
        // The runtime manager becomes the one every handler below uses.
        _lobbyManager = _runtimeManager;
        _root = root;

        _lobbyManager.OnRoomJoined.AddListener(OnJoinedRoom);
        readyButton.OnClick.AddListener(ReadyButtonClick);
        inviteButton.OnClick.AddListener(InviteButtonClick);
        quitButton.OnClick.AddListener(OnQuit);
        _lobbyManager.OnAllReady.AddListener(OnAllReadyStarted);
        _lobbyManager.OnAllReadyCanceled.AddListener(OnCanceled);
        _lobbyManager.OnRoomUpdated.AddListener(OnRoomChanged);

        // Starts with the not-ready material, matching isReadyLocal being false.
        readyButton.GetComponentInChildren<Modular3DText>().Material = invincibleMaterial;
    }

    void OnRoomChanged(Lobby lobby)
    {
        // Each member index matches a player model index; models past the last member are hidden.
        for (int i = 0; i < playerModels.Count; i++)
        {
            playerModels[i].gameObject.SetActive(i < lobby.Members.Count);
            if (i >= lobby.Members.Count)
                continue;
            playerModels[i].gameObject.GetComponentInChildren<Modular3DText>().Text = lobby.Members[i].DisplayName;
            playerModels[i].gameObject.GetComponentInChildren<Modular3DText>().Material =
                lobby.Members[i].IsReady ? readyMaterial : invincibleMaterial;
        }
    }

    private void OnCanceled()
    {
        // Stops the countdown started by OnAllReadyStarted and clears the counter, so no stale
        // digit remains.
        StopCoroutine(_coroutine);
        counter.text = "";
        Debug.Log("Canceled");
    }

    private void OnAllReadyStarted()
    {
        _coroutine = StartCoroutine(WaitForAll());
        Debug.Log("Started");
    }

    /// <summary>
    /// Shows 3, 2 and 1 one second apart, then triggers the drop animation and waits one more
    /// second before the scene change, about four seconds in all.
    /// </summary>
    private IEnumerator WaitForAll()
    {
        counter.text = "3";
        for (int i = 3; i > 0; i--)
        {
            counter.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }

        counter.text = "";
        _dropConstruction.StartAnimation();
        yield return new WaitForSeconds(1f);
        sceneLoader.StartSceneChange();
    }

    private void OnJoinedRoom(Lobby lobby)
    {
        // Fills in names for the current members only, and doesn't hide extra models the way
        // OnRoomChanged does. playerModels needs at least as many entries as there are members.
        for (int i = 0; i < lobby.Members.Count; i++)
        {
            playerModels[i].gameObject.SetActive(true);
            playerModels[i].gameObject.GetComponentInChildren<Modular3DText>().Text = lobby.Members[i].DisplayName;
        }
    }

    public void InitHostName()
    {
        // Requires a current lobby with at least one member; shows the first member's name on the
        // first model.
        playerModels[0].gameObject.SetActive(true);
        playerModels[0].gameObject.GetComponentInChildren<Modular3DText>().Text =
            _lobbyManager.CurrentLobby.Members[0].DisplayName;
    }

    public void OnRoomJoined(List<LobbyUser> users)
    {
        Debug.Log("OnRoomJoined");
    }

    void OnQuit()
    {
        Application.Quit();
    }


    void InviteButtonClick()
    {
        // Opens Steam's overlay invite dialog for the lobby tracked by the runtime Steam provider.
        SteamFriends.ActivateGameOverlayInviteDialog(_steamLobbyProvider.CurrentLobbyID);
    }

    void ReadyButtonClick()


    {
        // A lone member can't toggle ready unless isOneCanPlay is set.
        if (_lobbyManager.CurrentLobby.Members.Count == 1 && !isOneCanPlay)
            return;
        _lobbyManager.ToggleLocalReady();
        isReadyLocal = !isReadyLocal;
        // The button shows readyMaterial when ready and invincibleMaterial otherwise, the same
        // pairing the member models use in OnRoomChanged.
        readyButton.GetComponentInChildren<Modular3DText>().Material = isReadyLocal ? readyMaterial : invincibleMaterial;
    }

    private void OnDestroy()
    {
        readyButton.OnClick.RemoveAllListeners();
        inviteButton.OnClick.RemoveAllListeners();
        backButton.onClick.RemoveAllListeners();
    }
}
