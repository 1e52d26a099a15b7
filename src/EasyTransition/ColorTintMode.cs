/*
 * Lists the two ways a color tint is combined: multiplied or added.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EasyTransition
{
    public enum ColorTintMode
    {
        Multiply,
        Add
    }
}
