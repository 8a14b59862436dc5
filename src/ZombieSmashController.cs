/*
 * Turns screen taps into zombie smashes. It registers RallyPointSelection on the builder menu's
 * rtsControls.inputBlock and keeps trying to connect each frame until that succeeds. The first
 * frame of a press kills every nearby target except the fat one. A fat target must stay under the
 * held touch for killTimeForPush seconds before it dies.
 */
using Assets.Scripts.System.Common;
using UnityEngine;

public class ZombieSmashController : MonoBehaviour
{
	public GameObject prefabAtLocation;
	public JETDUnit fatZombiePrefab;
	string fatDetectionName;
	GameObject detectionObject;
	[ShowOnly]
	public float cPushTime;
	public float tapDetectionSize = 3;
	public int tapBonus;
	public float killTimeForPush = 3;

	MouseRts rtsControls;
	BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

	bool connected;

	GridManager.SphereObject pushedTarget;
	bool wasPushed;
	bool pushStarted;

	void OnEnable()
    {
		fatDetectionName = fatZombiePrefab.DisplayName;
		// Leaves connected false, so Update keeps calling OnEnable each frame until a builder menu
		// exists.
		if (JEBuilderMenu.Active == null)
		{
			return;
		}
		this.rtsControls = JEBuilderMenu.Active.rtsControls;
        //connect to the mouseRTS script so we know when we've tapped the screen
        if (rtsControls != null)
        {
            rtsControls.inputBlock += RallyPointSelection;
			if (detectionObject == null)
            {
				// This probe object is moved to each touch's grid position, since FindAllInRange
				// measures distance from it. It is created once and reused across re-enables.
				detectionObject = new GameObject("smashDetectionObject");
            }
            connected = true;
        }
    }

	private void Update()
	{
		if (!connected)
		{
			OnEnable();
		}
	}

	void OnDisable()
	{
        if (rtsControls != null)
        {
            rtsControls.inputBlock -= RallyPointSelection;
        }
		connected = false;
	}

	public bool RallyPointSelection(JEMultiTouchArea clicked)
	{
		if (clicked == null || clicked.currentTouch == null)
		{
			return false;
		}
		bool canTouch = true;

		var whereClicked = rtsControls.ConvertScreenPosToGridPos(clicked.currentTouch.pos);
		detectionObject.transform.position = whereClicked;
		// wasPushed makes this branch run only on the frame a press begins, not on every frame it
		// is held.
		if (clicked.isPushed && !wasPushed)
		{
			if (prefabAtLocation != null)
			{
				JERecyclePool.Create(prefabAtLocation, whereClicked, Quaternion.identity);
			}
			targets.Clear();
			//get all targets matching the filter.

			int verifyFilter = 16383;
			GridManager.BetterTargets(verifyFilter, targets);
			BetterList<GridManager.SphereObject> result = GridManager.FindAllInRange(targets, detectionObject, tapDetectionSize, false, 25);

			if (result.size > 0)
			{
				tapBonus++;
			}
			else
			{
				tapBonus = 0;
			}

			for (int i = 0; i < result.size; i++)
			{
				var t = result[i];
				ActionBase actions = t.GetActions();
				if (actions != null && actions.health != null)
				{
					// A unit whose DisplayName matches the fat prefab's is not killed. The last
					// such unit in result becomes pushedTarget, and its timer restarts.
					if (actions.GetComponent<JETDUnit>() != null && actions.GetComponent<JETDUnit>().DisplayName == fatDetectionName)
					{
						cPushTime = 0;
						pushedTarget = t;
					}
					else
					{
						actions.health.DoDamage(actions.health.MaxHealth * 10, Globals.DamageType.Normal);
					}
				}
			}
			wasPushed = true;
		}
		else if (!clicked.isPushed && wasPushed)
		{
			pushedTarget = null;
			wasPushed = false;
		}
		if (clicked.isPushed)
		{
			pushStarted = true;
			if (pushedTarget != null)
			{
				targets.Clear();
				targets.Add(pushedTarget);
				// Only the held target is checked against the current touch point. cPushTime grows
				// just on frames when it is in range, so with killTimeForPush 3 it needs over 3
				// seconds of such frames.
				BetterList<GridManager.SphereObject> result = GridManager.FindAllInRange(targets, detectionObject, tapDetectionSize, false, 25);
				if (result.size > 0)
				{
					cPushTime += Time.deltaTime;
					if (cPushTime > killTimeForPush)
					{
						ActionBase actions = pushedTarget.GetActions();
						if (actions != null && actions.health != null)
						{
							actions.health.DoDamage(actions.health.MaxHealth * 10, Globals.DamageType.Headshot);
							pushedTarget = null;
							cPushTime = 0;
						}
					}
				}
			}


			// Returns true while the touch is held, and otherwise canTouch, which stays true.
			return true;
		}
		if (pushStarted)
		{
			pushStarted = false;
		}


		//don't allow any other controls to be tapped while we are in this state

		return canTouch;
	}

}
