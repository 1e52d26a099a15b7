/*
 * Pushes this object's Rigidbody with a fixed force whenever it is clicked, then raises OnClick
 * for any listeners.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody))]
public class KickButton : MonoBehaviour
{
    private Rigidbody rb;
    [SerializeField] private Vector3 direction = Vector3.back;
    [SerializeField] private float Strentgh = 1000;
    public UnityEvent OnClick;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
    }
    private void OnMouseDown()
    {
        // The push has magnitude equal to direction's length times Strentgh, so Vector3.back with
        // 1000 gives 1000.
        rb.AddForce(direction * Strentgh);
        OnClick?.Invoke();
    }
}
