using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses dropped pickups instead of instantiating and destroying one per drop. Each prefab has its
/// own queue of inactive copies; a copy that is picked up comes back through PoolablePickableItem.
/// </summary>
public class ItemDropPool : MonoBehaviour
{
    private static ItemDropPool _instance;

    private readonly Dictionary<GameObject, Queue<GameObject>> _pools = new Dictionary<GameObject, Queue<GameObject>>();
    private readonly HashSet<GameObject> _pooledInstances = new HashSet<GameObject>();

    /// <summary>
    /// The pool of the loaded scene. Callers never check for null, so when no pool was placed in the
    /// scene one is created on first use; it belongs to the scene and goes with it.
    /// </summary>
    public static ItemDropPool Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ItemDropPool>();
            }

            if (_instance == null)
            {
                _instance = new GameObject("ItemDropPool").AddComponent<ItemDropPool>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        // A second pool gives way to the first one, so every drop shares the same queues.
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }

        _instance = this;
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// Takes a waiting copy of the prefab, or a new one when none waits, places it and turns it on.
    /// The copy is bound to this pool, so picking it up returns it. Quantities are left to the caller.
    /// </summary>
    public GameObject Get(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject instance = TakeFromQueue(prefab);
        if (instance == null)
        {
            instance = Instantiate(prefab, position, rotation);
            instance.transform.localScale = prefab.transform.localScale;
        }
        else
        {
            instance.transform.position = position;
            instance.transform.rotation = rotation;
            instance.SetActive(true);
        }

        PoolablePickableItem poolable = instance.GetComponent<PoolablePickableItem>();
        if (poolable == null)
        {
            poolable = instance.AddComponent<PoolablePickableItem>();
        }

        poolable.Initialize(this, prefab);
        return instance;
    }

    /// <summary>
    /// Turns the copy off and queues it for the next drop of the same prefab. A copy returned twice
    /// is queued once; one without a prefab cannot be reused and is destroyed.
    /// </summary>
    public void Return(GameObject prefab, GameObject instance)
    {
        if (instance == null)
        {
            return;
        }

        if (prefab == null)
        {
            Destroy(instance);
            return;
        }

        instance.SetActive(false);
        if (!_pooledInstances.Add(instance))
        {
            return;
        }

        if (!_pools.TryGetValue(prefab, out Queue<GameObject> queue))
        {
            queue = new Queue<GameObject>();
            _pools.Add(prefab, queue);
        }

        queue.Enqueue(instance);
    }

    /// <summary>
    /// Skips copies destroyed while they waited (a scene unload, or a pickup that destroys itself).
    /// A waiting copy still counts as picked; turning it on again makes it pickable again.
    /// </summary>
    private GameObject TakeFromQueue(GameObject prefab)
    {
        if (!_pools.TryGetValue(prefab, out Queue<GameObject> queue))
        {
            return null;
        }

        while (queue.Count > 0)
        {
            GameObject candidate = queue.Dequeue();
            _pooledInstances.Remove(candidate);
            if (candidate == null)
            {
                continue;
            }

            return candidate;
        }

        return null;
    }
}
