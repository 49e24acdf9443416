using UnityEngine;

/// <summary>
/// The ball. Its start velocity is set in Awake, so it is there right after Instantiate.
/// </summary>
public class SFBall : MonoBehaviour
{
    public static Vector3 pos;
    public static float spd = 1.0f;

    public Rigidbody2D rig;
    public float StartSpeed = 6.0f;

    void Awake()
    {
        rig = GetComponent<Rigidbody2D>();
        // Always toward the left half, the local player's, at a random slope.
        rig.velocity = new Vector2(-StartSpeed, Random.Range(-0.5f, 0.5f) * StartSpeed);
        // So that its first crossing, into the left half, starts the countdown there, even when
        // the last goal left the flag set on the left.
        SFSystem.ball_leftside = false;
    }

    // FixedUpdate runs for every object before any Update of the frame, so a ball destroyed in a
    // round's last frame cannot write its position over the next round's.
    void FixedUpdate()
    {
        pos = transform.position;
    }
}
