/*
 * Inspector-tunable player settings that PlayerMovement reads for speed, look, gravity and
 * jumping.
 */
using Telranex;
using UnityEngine;

public class PlayerConfig : MonoBehaviour
{
    public LayerMask groundLayerMask;
    
    public float walkSpeed = 3.0f;
    public float runSpeed = 5.0f;

    public Vector2 rotationSpeedModifier = new Vector2(1f, 1f);
    public FloatRange pitchSector = new FloatRange(-89f, 89f);

    /// <summary>
    /// PlayerMovement uses only the magnitude, so either sign pulls downward.
    /// </summary>
    public float gravity = -9.8f;

    public float jumpHeight = 1f;
    public float jumpCooldown = 0.2f;
}
