/*
 * Fires the "drop" trigger on every Animator in this object's children and logs each one. It then
 * destroys this component.
 */
using UnityEngine;
using PurrNet;

public class Test_DropConstruction : MonoBehaviour
{
    public void StartAnimation()
    {
        var anims = GetComponentsInChildren<Animator>();
        Debug.Log("Dropper ");
        foreach (var anim in anims)
        {
            Debug.Log("Drop " + anim.name);
            anim.SetTrigger("drop");
        }

        Destroy(this);
    }
}
