/*
 * Wraps an Animator hash of a state or transition name, made with Animator.StringToHash, and
 * converts implicitly to int. Instances built by a constructor hash right away. Instances
 * deserialized by Unity carry only _name and hash it the first time Value is read.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimatorHash
{
    [Tooltip("Имя перехода дожно соотвествовать форме: x -> y")]
    [SerializeField]
    private string _name;

    public string Name
    {
        get { return _name; }
    }

    [SerializeField]
    [ReadonlyInspector]
    private int _hash;

    public int Value
    {
        get
        {
            if (!initialized)
            {
                _hash = Animator.StringToHash(_name);
                initialized = true;
            }

            return _hash;
        }
    }

    private bool initialized;

    public AnimatorHash(string animationName)
    {
        _hash = Animator.StringToHash(animationName);
        initialized = true;
    }
    
    public AnimatorHash(string transitionStartState, string transitionEndState)
    {
        // Joins the two state names as "start -> end" before hashing.
        _hash = Animator.StringToHash(transitionStartState + " -> " + transitionEndState);
        initialized = true;
    }

    public static implicit operator int(AnimatorHash animatorHash)
    {
        return animatorHash.Value;
    }
}
