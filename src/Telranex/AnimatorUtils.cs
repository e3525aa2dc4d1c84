/*
 * Holds the animator state name used to refer to any state.
 */
using UnityEngine;

namespace Telranex
{
    public class AnimatorUtils
    {
        public const string AnyStateName = "AnyState";
    }
}
