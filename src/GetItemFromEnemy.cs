/*
 * Makes every ItemPicker on this object pick its item when the object's Health is exactly zero.
 * Start replaces the serialized references with components found on the same object.
 */
using MoreMountains.InventoryEngine;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class GetItemFromEnemy : MonoBehaviour
{
    [SerializeField] protected ItemPicker[] _itemPickerList;
    [SerializeField] protected Health _health;

    protected virtual void Start()
    {
        _itemPickerList = GetComponents<ItemPicker>();
        _health = GetComponent<Health>();
    }

    void Update()
    {
        PickChestContents();
    }

    /// <summary>
    /// This is called every frame, so the pickers run again on each frame while health stays at
    /// zero.
    /// </summary>
    protected virtual void PickChestContents()
    {
        if (_health.CurrentHealth == 0)
        {
            foreach (ItemPicker t in _itemPickerList)
            {
                t.Pick();
            }
        }
    }
}
