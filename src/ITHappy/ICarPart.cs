/*
 * Contract for car parts moved by a time delta, with an isRender flag.
 */
using UnityEngine;

namespace ITHappy
{
    public interface ICarPart
    {
        void Move(float delta, bool isRender);
    }
}
