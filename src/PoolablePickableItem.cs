/*
 * Returns this pickup to its ItemDropPool when the PickableItem reports a pick, listening only
 * while enabled. Without a prior Initialize call the pool is null and the return is skipped.
 */
using MoreMountains.TopDownEngine;
using UnityEngine;

[RequireComponent(typeof(PickableItem))]
public class PoolablePickableItem : MonoBehaviour
{
  private ItemDropPool _pool;
  private GameObject _prefab;
  private PickableItem _pickableItem;
  private Collider2D _collider2D;

  private void Awake()
  {
    _pickableItem = GetComponent<PickableItem>();
    _collider2D = GetComponent<Collider2D>();
  }

  public void Initialize(ItemDropPool pool, GameObject prefab)
  {
    _pool = pool;
    _prefab = prefab;
  }

  private void OnEnable()
  {
    if (_pickableItem != null)
    {
      _pickableItem.OnItemPicked += ReturnToPool;
    }

    // Re-enable collider
    if (_collider2D != null)
    {
      _collider2D.enabled = true;
    }
  }

  private void OnDisable()
  {
    if (_pickableItem != null)
    {
      // Unsubscribing here pairs with OnEnable so that each reuse from the pool holds only one
      // handler.
      _pickableItem.OnItemPicked -= ReturnToPool;
    }
  }

  private void ReturnToPool()
  {
    _pool?.Return(_prefab, gameObject);
  }
}
