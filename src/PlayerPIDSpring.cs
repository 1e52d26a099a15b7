/*
 * Moves a grabbed building toward a hook transform, and handles dropping and throwing buildings
 * and tools. StartSpring pins an anchor to the building at the grabbed point and places the hook
 * in front of the player. On the host, each fixed step pushes the anchor toward the hook with a
 * clamped PID force and turns the building toward the hook's rotation with a clamped PD torque.
 * Input for rotation, grab distance and drop runs on every peer. How long drop is held sets the
 * throw speed: the host applies drops directly, while clients clear their local state and delegate
 * the drop through the player's net identity.
 */
using UnityEngine;
using PurrNet;
using System;

public class PlayerPIDSpring : MonoBehaviour
{
    Boot _boot;
    Player _player;
    public NetworkTransform hook;
    public Transform anchor;
    [HideInInspector] public BuildingItem hookedBuilding;
    /// <summary>
    /// Running sum of error, decayed each step and reset to zero on each StartSpring(Vector3,
    /// BuildingItem).
    /// </summary>
    Vector3 integralSum;
    public float proportionalRigidity = 1;
    public float integralRigidity;
    public float integralDecay = 0.99f;
    Vector3 prevLinearError;
    public float differentialRigidity;
    public float forceMax = 100f;
    public float torqueRegidity = 1;
    Quaternion savedRotation;
    public float torqueDifferentialRigidity = 1;
    public float torqueMax = 100f;
    Quaternion savedPlayerRotation;
    public float minGrabDist = 0.1f;
    public float maxGrabDist = 3;
    public float grabStep = 0.1f;
    public float rotationSens = 1;
    public Transform toolDropPivot;
    public float dropVelocityMax = 10;
    public float dropHoldTimeMax = 1;
    /// <summary>
    /// Starts at infinity, so a release with no earlier press gives a negative infinite hold time;
    /// Lerp then clamps to zero speed.
    /// </summary>
    private float dropHoldStartTime = float.PositiveInfinity;
    public float DropHoldStartTime => dropHoldStartTime;
    public event Action OnStartThrowing;
    public event Action OnThrowAway;
    public event Action OnThrowAwayTool;

    public void Init(Boot boot, Player player)
    {
        _boot = boot;
        _player = player;
    }

    public void OwnerInit()
    {
        // The hook is moved by this player's input, so ownership of its NetworkTransform is given
        // to the local player.
        hook.GetComponent<NetworkTransform>().GiveOwnership(_player.netIdentity.localPlayer, false);
    }

    public void StartSpring(RaycastHit hit, BuildingItem building)
    {
        _player.netIdentity.isGrabbingBuilding.value = true;
        var localAnchorPoint = building.transform.InverseTransformPoint(hit.point);
        StartSpring(localAnchorPoint, building);
        // Places the hook along its parent's forward axis at the camera-to-hit distance. This is
        // not clamped here: a hit 5 units away gives z 5, which is beyond maxGrabDist 3 until
        // ChangeGrabDistance next runs.
        hook.transform.localPosition = Vector3.forward * Vector3.Distance(_boot.mainCameraTransform.position, hit.point);
    }

    public void SetLocalAnchor(RaycastHit hit, BuildingItem building)
    {
        var localAnchorPoint = building.transform.InverseTransformPoint(hit.point);
        SetLocalAnchor(building, localAnchorPoint, hit.normal);
    }

    /// <summary>
    /// Attaches the anchor facing the surface normal. Unlike StartSpring, it leaves the grabbing
    /// flag, hook rotation and integral sum untouched.
    /// </summary>
    public void SetLocalAnchor(BuildingItem building, Vector3 localPoint, Vector3 normal)
    {
        anchor.rotation = Quaternion.LookRotation(normal);
        anchor.SetParent(building.buildingCollider.transform);
        building.connectedAncors.Add(anchor);
        anchor.position = building.transform.TransformPoint(localPoint);
        anchor.gameObject.SetActive(true);
        hookedBuilding = building;
    }

    public void StartSpring(Vector3 localAnchorPoint, BuildingItem building)
    {
        _player.netIdentity.isGrabbingBuilding.value = true;
        // The anchor is parented before its world position is set, so it then rides along with the
        // building collider.
        anchor.SetParent(building.buildingCollider.transform);
        building.connectedAncors.Add(anchor);
        anchor.position = building.transform.TransformPoint(localAnchorPoint);
        // Matching the hook to the building's rotation makes the rotational error start at zero,
        // so the grab does not begin with a twist.
        hook.transform.rotation = building.transform.rotation;

        hookedBuilding = building;
        anchor.gameObject.SetActive(true);
        integralSum = Vector3.zero;
        savedRotation = hookedBuilding.transform.rotation;
        savedPlayerRotation = _player.movement.cameraHolderTransform.rotation;
    }

    public void ManualFixedUpdate(float fixedDeltaTime)
    {
        // Drop and distance input are read before the grabbing check, so a held tool can still be
        // thrown when no building is grabbed.
        if(_player.input.dropWasPressedThisFrame)
            DropHoldStart();
        if(_player.input.dropWasReleasedThisFrame)
            TryDrop();

        if (_player.input.grabDistanceChange != 0)
            ChangeGrabDistance(_player.input.grabDistanceChange);

        if (!_player.netIdentity.isGrabbingBuilding)
            return;

        LinearFixedUpdate(fixedDeltaTime);
        RotationalFixedUpdate(fixedDeltaTime);
        // On a client hookedBuilding can already be null after LocalBuildingDropNonServer, so the
        // arc is only refreshed while something is hooked.
        if(hookedBuilding)
            _player.forceArc.RefreshArc();
    }

    /// <summary>
    /// Runs only on the host. The force is -Kp*error - Ki*integral - Kd*(change in error per
    /// second), where error is anchor minus hook. Example: with the anchor 1 unit past the hook on
    /// x, Kp 1 and the other gains 0, the force is (-1,0,0). It is applied at the hook position and
    /// clamped to forceMax, so 150 becomes 100 in the same direction.
    /// </summary>
    private void LinearFixedUpdate(float fixedDeltaTime)
    {
        if (!_boot.netManager.isHost)
            return;

        if (hookedBuilding == false)
            return;

        var error = anchor.position - hook.transform.position;
        var force = -proportionalRigidity * error;
        // Decay comes before adding, so with decay 0.99 older error fades by one percent each
        // step.
        integralSum = integralSum * integralDecay + error * fixedDeltaTime;
        force -= integralRigidity * integralSum;

        var damping = (error - prevLinearError) / fixedDeltaTime;
        prevLinearError = error;
        force -= differentialRigidity * damping;

        if (force.magnitude > forceMax)
            force = forceMax * force.normalized;

        hookedBuilding.buildingRigidbody.AddForceAtPosition(force, hook.transform.position);
    }

    private void RotationalFixedUpdate(float fixedDeltaTime)
    {
        LocalRotationFixedUpdate();

        if(_boot.netManager.isHost)
            ServerRotationFixedUpdate();
    }

    /// <summary>
    /// Rotates the hook about the player's right, up and forward axes in world space, each scaled
    /// by rotationSens. This runs on every peer and only moves the hook, not the building.
    /// </summary>
    private void LocalRotationFixedUpdate()
    {
        if (_player.input.rotateButtonIsPressed)
        {
            var angleX = _player.transform.right;
            var angleY = _player.transform.up;
            var angleZ = _player.transform.forward;

            hook.transform.Rotate(angleX, _player.input.rotationBuffer.x * rotationSens, Space.World);
            hook.transform.Rotate(angleY, _player.input.rotationBuffer.y * rotationSens, Space.World);
            hook.transform.Rotate(angleZ, _player.input.rotationBuffer.z * rotationSens, Space.World);
        }
    }

    private void ServerRotationFixedUpdate()
    {
        if (hookedBuilding == false)
            return;

        // This is the world rotation that carries the building onto the hook. ToAngleAxis returns
        // 0 to 360 degrees, so angles above 180 are wrapped to take the shorter way, e.g. 270
        // becomes -90.
        var diffRotation = hook.transform.rotation * Quaternion.Inverse(hookedBuilding.transform.rotation);
        diffRotation.ToAngleAxis(out float angle, out Vector3 axis);
        if (angle > 180)
            angle -= 360;

        Vector3 error = axis * (angle * Mathf.Deg2Rad);
        // Inertia is approximated as mass times the squared half-diagonal of the collider bounds.
        // Example: mass 10 with extents (1,1,1) gives 10*3 = 30. This scales both the spring and
        // the damping terms so heavier, larger buildings get proportionally more torque before the
        // torqueMax clamp.
        var angMag = hookedBuilding.boxCollider.bounds.extents.magnitude;
        var inertia = hookedBuilding.buildingRigidbody.mass * angMag * angMag;
        var torque = torqueRegidity * error * inertia;
        torque -= torqueDifferentialRigidity * hookedBuilding.buildingRigidbody.angularVelocity * inertia;

        if (torque.magnitude > torqueMax)
            torque = torqueMax * torque.normalized;

        hookedBuilding.buildingRigidbody.AddTorque(torque);
    }

    /// <summary>
    /// A grabbed building takes priority over an equipped tool; with neither, the release does
    /// nothing.
    /// </summary>
    private void TryDrop()
    {
        if (_player.netIdentity.isGrabbingBuilding.value)
        {
            TryDropBuilding();
            return;
        }

        if (_player.inventory.equiptedTool)
        {
            TryDropTool();
            return;
        }
    }

    public void TryDropBuilding()
    {
        _player.playerGrab.grabMarker.SetActive(true);
        // Lerp clamps its factor to 0..1, so speed grows linearly with hold time up to the cap.
        // Example: held 0.5 s with dropHoldTimeMax 1 and dropVelocityMax 10 gives 5.
        var velocity = Mathf.Clamp(Mathf.Lerp(0, dropVelocityMax, (Time.time - dropHoldStartTime) / dropHoldTimeMax), 0, dropVelocityMax);
        if (_boot.netManager.isHost)
        {
            DropBuilding(velocity);
            _player.netIdentity.StopGrabObservers();
            OnThrowAway?.Invoke();
            return;
        }

        // A client only clears its own anchor and arc, then asks the server through
        // DropDelegatedSpring to perform the actual drop with the same velocity.
        LocalBuildingDropNonServer();
        _player.netIdentity.DropDelegatedSpring(velocity);
        _player.netIdentity.StopGrabObservers();
        OnThrowAway?.Invoke();
    }

    private void TryDropTool()
    {
        var tool = _player.inventory.equiptedTool;
        var velocity = Mathf.Clamp(Mathf.Lerp(0, dropVelocityMax, (Time.time - dropHoldStartTime) / dropHoldTimeMax), 0, dropVelocityMax);

        // DropToolLocal runs first on both paths; it clears equiptedTool, which is why the tool is
        // read into a local beforehand.
        DropToolLocal();
        if (_boot.netManager.isHost)
        {
            tool.toolRigidbody.linearVelocity = _boot.mainCameraTransform.forward * velocity;
            tool.toolNet.toolOwner.value = null;
            tool.toolNet.DropObservers(_player.netIdentity);
            var spinBase = UnityEngine.Random.Range(200f, 500f);
            // Each spin axis is a shared base of 200 to 500 times an independent factor of -1 to
            // 1, so spin direction and size vary per throw.
            var spin = new Vector3(spinBase * UnityEngine.Random.Range(-1f, 1f), spinBase * UnityEngine.Random.Range(-1f, 1f), spinBase * UnityEngine.Random.Range(-1f, 1f));
            tool.toolRigidbody.angularVelocity = spin;
            // This overrides the position in front of the camera set by DropToolLocal, so on the
            // host the tool leaves from toolDropPivot.
            tool.transform.position = toolDropPivot.position;
            OnThrowAwayTool?.Invoke();
            tool.throwabeDamager.Throw();
            return;
        }

        _player.netIdentity.DelegateDropTool(tool.toolNet, velocity);
        OnThrowAwayTool?.Invoke();
        tool.throwabeDamager.Throw();
    }

    /// <summary>
    /// Places the tool 0.1 units in front of the camera, then unparents it, keeping that world
    /// position. It clears the inventory slot, shows the view and starts the damage window. Each
    /// Throw call simply restarts that window.
    /// </summary>
    public void DropToolLocal()
    {
        var tool = _player.inventory.equiptedTool;
        var toolThrowDist = 0.1f;

        var pos = _boot.mainCameraTransform.position + _boot.mainCameraTransform.forward * toolThrowDist;
        tool.transform.position = pos;
        tool.transform.SetParent(null);
        tool.transform.rotation = Quaternion.identity;

        _player.inventory.equiptedTool = null;
        tool.view.SetActive(true);
        _player.inventory.DropToolViewObserver(tool);
        tool.throwabeDamager.Throw();
    }

    [Server]
    public void RevokeToolOwnership(ToolNet toolNet)
    {
        // Guards at runtime too, so a non-server call returns without changing ownership. On the
        // server, the owner is cleared and ownership goes to the boot's local player.
        if (NetworkManager.isServerStatic == false)
            return;

        toolNet.toolOwner.value = null;
        toolNet.GiveOwnership(_boot.netManager.localPlayer, false);
    }

    public void DropBuilding(float velocity)
    {
        // The grabbing flag is cleared before the null check, so grab state is released even if
        // nothing was hooked.
        _player.netIdentity.isGrabbingBuilding.value = false;

        if (hookedBuilding == false)
            return;

        anchor.SetParent(transform);
        hookedBuilding.connectedAncors.Remove(anchor);
        // The building is launched along the camera holder's forward direction, and Throw starts
        // its damage window.
        hookedBuilding.buildingRigidbody.linearVelocity = _player.movement.cameraHolderTransform.forward * velocity;
        hookedBuilding.throwabeDamager.Throw();
        hookedBuilding = null;
        anchor.gameObject.SetActive(false);
        _player.forceArc.Hide();
    }

    public void LocalBuildingDropNonServer()
    {
        // Clears only local visuals and references; the null-conditional allows a drop with
        // nothing hooked.
        hookedBuilding?.connectedAncors.Remove(anchor);
        anchor.SetParent(transform);
        anchor.gameObject.SetActive(false);
        hookedBuilding = null;

        _player.forceArc.Hide();
    }

    private void ChangeGrabDistance(float value)
    {
        // Example: z 1, scroll value 1, grabStep 0.1 gives 1.1. The result is then kept within
        // minGrabDist..maxGrabDist, and x and y are reset to 0.
        var newInnerDist = hook.transform.localPosition.z + value * grabStep;
        if (newInnerDist < minGrabDist)
            newInnerDist = minGrabDist;
        if (newInnerDist > maxGrabDist)
            newInnerDist = maxGrabDist;

        hook.transform.localPosition = new Vector3(0, 0, newInnerDist);
    }

    private void DropHoldStart()
    {
        dropHoldStartTime = Time.time;
        OnStartThrowing?.Invoke();
    }
}
