/*
 * Gives each chair a randomly chosen character model and records the avatars in order. Awake sets
 * the static instance, shuffles the prefabs, then instantiates, seats and lists one avatar per
 * chair.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AvatarSpawner : MonoBehaviour
{
    public static AvatarSpawner i;

    public GameObject[] prefabs;
    public Transform[] chairs;

    public List<Avatar> spawnedAvatars = new List<Avatar>();

    void Awake()
    {
        i = this;
        // Prefabs are shuffled by a random sort key and cut to one per chair; with fewer prefabs
        // than chairs, Pop throws on the empty stack.
        Stack <GameObject> available = new Stack<GameObject>(prefabs.OrderBy(p => Random.Range(0f, 1f)).Take(chairs.Length));
        foreach (var chair in chairs)
        {
            var prefab = available.Pop();
            var clone = Instantiate(prefab);
            clone.name = prefab.name;
            var avatar = clone.AddComponent<Avatar>();
            // Count + 1 numbers the avatars from 1, so spawnedAvatars[p - 1] is player p.
            avatar.Seat(chair, spawnedAvatars.Count + 1);
            spawnedAvatars.Add(avatar);
            // Every avatar holds the same list object, so later additions are visible to all of
            // them.
            avatar.avatars = spawnedAvatars;
        }
    }

    void Start()
    {

    }

    void Update()
    {

    }
}
