/*
 * Scene entry point that wires the gameplay systems together and drives their frame updates. On
 * Awake it loads the "BootStrap" scene instead, unless a Root is set on the boot channel or local
 * test mode is on. Otherwise it hands itself to the UI, factories, camera shaker and debug UI,
 * then waits for the network client to connect. Once connected, the host instantiates the map and
 * registers its buildings and tools. A client without a local player waits three seconds. Outside
 * local test mode, both then press the loading UI's start button. Update and FixedUpdate pass
 * frame times to the factories and the camera shaker, which depend on Boot for ticking.
 */
using System.Collections;
using PurrNet;
using PurrNet.Transports;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Boot : MonoBehaviour
{
    private Root _root;
    public Root root => _root;
    public SceneBootChannel bootChannel;

    public NetworkManager netManager;
    public UI ui;
    public Transform mainCameraTransform;
    public Unity.Cinemachine.CinemachineBasicMultiChannelPerlin cinemachineShakeCamera;
    public CameraShaker cameraShaker;
    public Library library;
    public PlayersFactory playersFactory;
    public BuildingsFactory buildingsFactory;
    public ToolsFactory toolsFactory;
    public DebugGameplayUI debugGameplayUI;

    public Map map;
    public Map mapPrefab;

    public bool localTestMode = false;

    private void Awake()
    {
        // Without test mode, the scene needs a Root registered on the shared channel. Otherwise it
        // reloads into BootStrap and skips all the wiring below.
        if (!localTestMode && !bootChannel.root)
        {
            Debug.Log("Run not from bootstrap scene, redirecting");
            SceneManager.LoadScene("BootStrap");
            return;
        }

        bootChannel.BootCreatedSignal(this);

        ui.Init(this);
        playersFactory.Init(this);
        buildingsFactory.Init(this);
        toolsFactory.Init(this);
        cameraShaker.Init(this);
        debugGameplayUI.Init(this);

        // The handler runs on every client connection state change, and AsyncInit ignores every
        // state except Connected.
        netManager.onClientConnectionState += (state) => AsyncInit(state);
    }

    void AsyncInit(ConnectionState state)
    {
        if (state != ConnectionState.Connected)
            return;

        if(netManager.isHost)
        {
            HostAsyncInit();
        }
        else
        {
            ClientAsyncInit();
        }
    }

    public void HostAsyncInit()
    {
        map = Instantiate(mapPrefab, transform);

        buildingsFactory.SpawnMap();
        toolsFactory.SpawnMap();

        if (localTestMode)
            return;

        _root.loadingUI.OnStartButtonPress();
    }

    public void ClientAsyncInit()
    {
        // A client whose local player already exists skips the delayed start.
        if (playersFactory.myPlayer)
            return;
        
        StartCoroutine(DelayedLaunch());
    }

    IEnumerator DelayedLaunch()
    {
        yield return new WaitForSeconds(3);
        // Local test mode has no Root, as in HostAsyncInit.
        if (localTestMode)
            yield break;
        _root.loadingUI.OnStartButtonPress();
    }

    public void Init(Root root)
    {
        // Outside local test mode this must run before the client connects, because HostAsyncInit
        // and DelayedLaunch read _root.loadingUI.
        _root = root;
    }

    private void Update()
    {
        playersFactory.ManualUpdate(Time.deltaTime);
    }

    private void FixedUpdate()
    {
        playersFactory.ManualFixedUpdate(Time.fixedDeltaTime);
        toolsFactory.ManualFixedUpdate(Time.fixedDeltaTime);
        cameraShaker.ManualFixedUpdate(Time.fixedDeltaTime);
    }
}
