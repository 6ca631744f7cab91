/*
 * Puts a character model into a seated pose, places it on a chair and keeps turning its head
 * toward something at the table. AvatarSpawner adds this component, which runs Awake at once to
 * find the bones by name, bend the legs and halve the scale, and then calls Seat. Once play
 * starts, the HeadMover coroutine picks a new look target from GameController every 2 to 4
 * seconds. Update eases the head toward that target each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Avatar : MonoBehaviour
{
    public Transform Head
    {
        get; private set;
    }

    Quaternion headTarget;

    public List<Avatar> avatars;
    private int playerIndex;

    private void Awake()
    {
        // If any of these bone names is absent, Find returns null and the SetParent or Rotate call
        // below throws a NullReferenceException.
        var footL = Find(transform, "Foot.L");
        var footR = Find(transform, "Foot.R");
        var upperLegL = Find(transform, "UpperLeg.L");
        var upperLegR = Find(transform, "UpperLeg.R");
        Head = Find(transform, "Head");

        // The feet become children of the upper legs, so rotating the legs below carries the feet
        // along; passing true keeps their current world placement.
        footL.SetParent(upperLegL, true);
        footR.SetParent(upperLegR, true);

        // A 50 degree turn about the avatar's own left axis, given in world space, swings both
        // legs forward into a sitting pose.
        upperLegL.Rotate(transform.TransformDirection(Vector3.left), 50, Space.World);
        upperLegR.Rotate(transform.TransformDirection(Vector3.left), 50, Space.World);

        transform.localScale = Vector3.one * 0.5f;
    }

    /// <summary>
    /// Searches depth first, including t itself, and returns the first match or null when no
    /// transform in the subtree has that name.
    /// </summary>
    private Transform Find(Transform t, string name)
    {
        if (t.gameObject.name == name) return t;
        foreach(Transform child in t)
        {
            Transform result = Find(child, name);
            if (result != null) return result;
        }
        return null;
    }

    public void Seat(Transform seat, int i)
    {
        // Keeps the avatar's own pitch and roll and takes only the chair's yaw, so it faces the
        // way the chair faces.
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, seat.transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
        transform.position = seat.transform.position + Vector3.up * 0.2f;
        transform.SetParent(seat, true);

        // The spawner passes 1, 2 and 3, which line up with the game's player numbers, where
        // player 0 is the human.
        playerIndex = i;
    }

    private void Start()
    {
        StartCoroutine(HeadMover());
    }

    private void Update()
    {
        // The blend factor is deltaTime, so the head covers a share of the remaining angle each
        // frame and slows as it nears the target.
        Head.rotation = Quaternion.Lerp(Head.rotation, headTarget, 1.0f * Time.deltaTime);
    }

    public void LookAt(Transform target)
    {
        if (target == null) return;
        // The head is turned only to read the wanted rotation and is then restored, so Update can
        // blend toward it instead of snapping.
        var oldRotation = Head.rotation;
        Head.LookAt(target);
        headTarget = Head.rotation;
        Head.rotation = oldRotation;
    }

    IEnumerator HeadMover()
    {
        // GetLookTarget returns null until a game exists, and LookAt ignores null.
        yield return new WaitUntil(() => GameController.i.CurrentState == GameController.gameState.Playing);
        while (true)
        {
            LookAt(GameController.i.GetLookTarget(playerIndex));
            yield return new WaitForSeconds(Random.Range(2f, 4f));
        }
    }
}
