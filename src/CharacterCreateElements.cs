/*
 * Ability that spawns a set number of copies of a prefab under a parent transform, one at a time
 * with a delay, and tracks how many have died. CreateElements clears the previous batch and starts
 * a coroutine. Each spawned copy carrying Health is listed and hooked to its death event.
 * ElementsDestroyed reports whether the batch has finished spawning and every counted element has
 * died, which callers can poll.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.TopDownEngine;
using UnityEngine;

public class CharacterCreateElements : CharacterAbility
{
    [Header("CreateAreaCollider"), SerializeField]
    protected Transform areaCreateCollider;

    [Header("Settings"), SerializeField]
    protected float timeCreating;

    [SerializeField]
    protected float creationRadius;

    [SerializeField]
    protected int maxCreationElement;

    [SerializeField]
    protected Transform elementToCreate;

    [SerializeField]
    protected CreatingKindType positionType;

    [SerializeField]
    protected Color gizmosColor;

    /// <summary>
    /// Only elements with a Health component are listed and counted.
    /// </summary>
    protected List<Health> _elementsCreated;
    /// <summary>
    /// Deaths in the current batch, clamped to _elementCounts.
    /// </summary>
    protected int _destroyedCounted;
    protected int _elementCounts;
    protected bool _isCreating;

    public List<Health> ElementsCreated => GetElementsCreated();

    public virtual void SetMaxCreationElement(int countCreation)
    {
        maxCreationElement = countCreation;
    }

    public virtual void SetElementToSpawn(Transform elementToSpawn)
    {
        elementToCreate = elementToSpawn;
    }

    public virtual void SetElementParent(Transform elementParent)
    {
        areaCreateCollider = elementParent;
    }

    public virtual void SetTimeElementSpawn(float timeCreating)
    {
        this.timeCreating = timeCreating;
    }

    public virtual void CreateElements()
    {
        // Calls made while a batch is running are ignored.
        if (_isCreating) return;

        if (_elementsCreated == null)
        {
            _elementsCreated = new List<Health>();
        }
        _elementsCreated.Clear();
        RestartElementDestroyed();
        _isCreating = true;
        // Every element is instantiated under areaCreateCollider, so destroying its children
        // removes the previous batch; Destroy takes effect at the end of the frame.
        ClearElementParent();
        StartCoroutine(SubCreatingElement());
    }

    public virtual void CharacterRespawned()
    {
        // Clearing the flag lets the next CreateElements call start a batch.
        _isCreating = false;
        ClearElementParent();
    }

    protected virtual void ClearElementParent()
    {
        foreach (Transform item in areaCreateCollider)
        {
            Destroy(item.gameObject);
        }
    }


    protected virtual IEnumerator SubCreatingElement()
    {
        // The count is captured at the start, so SetMaxCreationElement during a batch affects only
        // the next one.
        var elementsToCreate = maxCreationElement;
        var countCreating = 0;
        while (countCreating < elementsToCreate)
        {
            // The predicate spawns one element and returns true, so it runs once per iteration.
            // The loop then waits timeCreating seconds, so 3 elements at 0.5 s spacing finish
            // about 1.5 s after the start.
            yield return new WaitUntil(() => CreateElement(countCreating));
            // Updated after each spawn, so the death clamp and ElementsDestroyed compare against
            // the elements spawned so far.
            _elementCounts = _elementsCreated.Count;
            yield return new WaitForSeconds(timeCreating);
            countCreating += 1;
        }

        _isCreating = false;
    }

    protected virtual bool CreateElement(int elementReference)
    {
        var state = true;
        if (MaxElementsCreated(elementReference)) return state;

        var elementCreatePosition = Vector2.zero;
        // Instantiated as a child of the area so ClearElementParent can remove it later.
        var elementInstanced = Instantiate(elementToCreate, areaCreateCollider);
        AddToList(elementInstanced);

        switch (positionType)
        {
            case CreatingKindType.RandomInArea:
                // Casting insideUnitSphere to Vector2 drops z and leaves a point inside the unit
                // disk, so the offset stays within creationRadius in x and y.
                elementCreatePosition = (Vector2)areaCreateCollider.transform.position +
                                        (Vector2)Random.insideUnitSphere * creationRadius;
                break;
            case CreatingKindType.SinglePoint:
                elementCreatePosition = areaCreateCollider.transform.position;
                break;
        }

        // z comes from the area. Any positionType other than the two handled leaves x and y at the
        // world origin.
        elementInstanced.position =new Vector3(elementCreatePosition.x,elementCreatePosition.y,areaCreateCollider.position.z);
        PlayAbilityStartFeedbacks();
        return state;
    }

    protected virtual void AddToList(Transform elementCreated)
    {
        if (elementCreated.TryGetComponent<Health>(out var health))
        {
            // Each registered Health increments the death counter when it dies.
            health.OnDeath += ElementDestroyed;
            _elementsCreated.Add(health);
        }
    }


    protected virtual void ElementDestroyed()
    {
        _destroyedCounted++;
        // For example, with 2 counted elements a third death report still leaves the counter at 2.
        _destroyedCounted = Mathf.Clamp(_destroyedCounted, 0, _elementCounts);
    }

    protected virtual bool MaxElementsCreated(int elementCount)
    {
        return elementCount > maxCreationElement;
    }


    protected virtual List<Health> GetElementsCreated()
    {
        if (_elementsCreated == null)
        {
            _elementsCreated = new List<Health>();
        }

        return _elementsCreated;
    }

    public virtual void RestartElementDestroyed()
    {
        _destroyedCounted = 0;
        _elementCounts = 0;
    }

    /// <summary>
    /// When no run is in progress, also true when nothing was counted, either after a restart or
    /// when no element had Health.
    /// </summary>
    public virtual bool ElementsDestroyed()
    {
        // For example, 3 counted and 3 dead with no batch running gives true. While the coroutine
        // runs it is false, even if every element spawned so far is dead.
        var elementsDestroying = !_isCreating && _destroyedCounted >= _elementCounts;
        return elementsDestroying;
    }

    protected virtual void OnDrawGizmos()
    {
        Gizmos.color = gizmosColor;
        // The sphere shows the RandomInArea spawn area at the same radius.
        if (areaCreateCollider != null)
            Gizmos.DrawSphere(areaCreateCollider.position, creationRadius);
    }
}
