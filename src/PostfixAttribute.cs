/*
 * Property attribute that carries one value of its nested Id enum, set through the constructor.
 */
using UnityEngine;

[System.Serializable]
public class PostfixAttribute : PropertyAttribute
{
    public Id id;

    public enum Id
    {
        Percents,
        Seconds,
        Minutes,
        Hours,
        PBI,
        PBS,
        Milliseconds,
        Coins,
    }

    public PostfixAttribute(Id id)
    {
        this.id = id;
    }
}
