// Stand-in for the Tiny Giant Studio Modular 3D Text asset pack: a 3D text with its material.
using UnityEngine;

namespace TinyGiantStudio.Text
{
    public class Modular3DText : MonoBehaviour
    {
        public string Text = "";
        public Material Material;
    }
}
