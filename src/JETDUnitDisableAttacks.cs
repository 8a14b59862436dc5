/*
 * While enabled, takes the unit out of the active grid, puts it in the disabled set and aborts any
 * attack in progress; disabling it reverses this only for a unit that is still alive.
 */
using UnityEngine;

public class JETDUnitDisableAttacks : MonoBehaviour
{
	public JETDUnit unit;
	public bool disableHealth = true;

	void OnEnable()
	{
		if (unit == null)
		{
			unit = gameObject.GetComponent<JETDUnit>();
		}
		
		if (unit != null)
		{
			unit.GetComponent<GridObject>().RemoveFromGrid();
			unit.GetComponent<GridObject>().AddToDisabled();
			if (unit.attackSystem != null)
			{
				unit.attackSystem.AbortAttack();
			}
		}
	}

	void OnDisable()
	{
		enabled = false;
		if (unit != null)
		{
			// A dead unit is left in the disabled set rather than returned to the grid.
			if (!unit.GetComponent<HealthBase>().IsDead)
			{
				unit.GetComponent<GridObject>().RemoveFromDisabled();
				unit.GetComponent<GridObject>().AddToGrid();
			}
		}
	}
}
