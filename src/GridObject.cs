/*
 * Registers its GameObject in GridManager under a target type and radius, and keeps the returned
 * sphere object. Registration runs in Start when autoAddToGrid is set, and OnDisable removes the
 * entry under ObjectType. AddToDisabled and RemoveFromDisabled do the same under NotAttackable
 * instead.
 */
using UnityEngine;

public class GridObject : MonoBehaviour {

	public bool doesNotCollide = false;
	public Globals.TargetType ObjectType;
	public GridManager.SphereObject sphereObject;
    public float sizeRadius = 1.5f;
    public bool autoAddToGrid = true;

    void Start()
    {
        if (autoAddToGrid)
            AddToGrid();
    }

	void OnDisable()
	{
		RemoveFromGrid();
	}

	public void AddToDisabled()
	{
		sphereObject = GridManager.AddObject(Globals.TargetType.NotAttackable, gameObject, sizeRadius);
	}
	
	public void RemoveFromDisabled()
	{
		GridManager.RemoveObject(Globals.TargetType.NotAttackable, gameObject);
	}
	
	public virtual void AddToGrid()
	{
		sphereObject = GridManager.AddObject(ObjectType, gameObject, sizeRadius);
	}

	public virtual void RemoveFromGrid()
	{
		GridManager.RemoveObject(ObjectType, gameObject);
	}
}
