/*
 * Implements a unit skill that places an object on the ground where the player clicks.
 * ActivateSKill toggles placement mode, and Dragging and DragCompleted move a pooled preview
 * object that shows whether the spot is valid. WorldClick snaps the click to a free square on the
 * hero grid. If the spot can be used, it spawns the success object, optionally sends the hero
 * through intro, perform and exit actions, and starts the base skill; if not, it spawns the
 * failure object. ObjectSkill levels overwrite the timings and spawn templates through Upgrade.
 */
using System;
using UnityEngine;
using Assets.Scripts.System.Common;

/// <summary>
/// 物品技能，spawn一個obj
/// </summary>
public class JETDUnitObjectSkill : JETDUnitSkill
{
	/// <summary>
	/// 開始做這個技能的動作
	/// </summary>
	public JETDUnit.JETDUnitActions introAction = null;

	/// <summary>
	/// 執行Skill的時候表演的動作
	/// </summary>
	public JETDUnit.JETDUnitActions performAction = null;

	/// <summary>
	/// 做完skill之後的動作
	/// </summary>
	public JETDUnit.JETDUnitActions exitAction = null;

	/// <summary>
	/// 當Hero準備做Skill被放到地上的效果
	/// </summary>
	public JETDUnitSkillSpawnObject visualDraggingObject = null;
	/// <summary>
	/// Live preview instance made from visualDraggingObject; it is reused across drags until
	/// Upgrade clears it.
	/// </summary>
	private JETDUnitSkillSpawnObject createdVisualDraggingObject = null;

	/// <summary>
	/// 當Placement確認OK的時候spawn的obj
	/// </summary>
	public JETDUnitSkillSpawnObject spawnObjectOnPlacementOk = null;
	/// <summary>
	/// Object from the last successful WorldClick; DeActivateSkill finishes it.
	/// </summary>
	private JETDUnitSkillSpawnObject spawnedOk = null;

	/// <summary>
	/// 當Placement確認失敗的時候spawn的obj
	/// </summary>
	public JETDUnitSkillSpawnObject spawnObjectOnPlacementFailed = null;

	/// <summary>
	/// When false, WorldClick skips the blocked-square test and accepts any snapped position.
	/// </summary>
	public bool checkGridOk = true;
	/// <summary>
	/// Passed to GetClosestFreeSquareAround as the search range used to shift the click onto a free
	/// square.
	/// </summary>
	public int checkFreeSquaresAround = 2;

	/// <summary>
	/// 是否使用模型的動作，false的話就不做動作然後馬上施工
	/// </summary>
	public bool useActions = true;

	[ShowOnly]
	public float introTime = 1f;//開始做這個技能的時間
	[ShowOnly]
	public float introAnimationSpeed = 1f;//開始做這個技能的動畫Speed，如果有使用動作
	/// <summary>
	/// Unlike the intro and exit values, Upgrade does not copy this one, so the inspector value
	/// stays in use at every level.
	/// </summary>
	public float actionAnimationSpeed = 1f;//施工時的動作的動畫，如果有使用動作
	[ShowOnly]
	public float exitTime = 1f;//做完skill之後等待多久的時間	
	[ShowOnly]
	public float exitAnimationSpeed = 1f;//做完skill之後的動作的動畫，如果有使用動作

	/// <summary>
	/// 是否英雄要先轉向目標面向才開始施工
	/// </summary>
	public bool lookAtTargetLocation = true;

	/// <summary>
	/// visualDraggingObject是否等於spawnObjectOnPlacementOk
	/// </summary>
	public bool useSameVisualAsSkillLevel = true;

	/// <summary>
	/// 目前是否已經按下「施工」鈕，這時再按取消「施工」模式，並且停止模型動作
	/// </summary>
	private bool clicked = false;

	public JETDUnitObjectSkill() : base()
	{
		
	}

	public virtual void ResetValues()
	{
		base.ResetValues();
	}


	/// <summary>
	/// 等級
	/// </summary>
	[Serializable]
	public class ObjectSkill : SkillLevel
	{
		/// <summary>
		/// Per-level values that Upgrade copies onto the owning skill.
		/// </summary>
		public JETDUnitSkillSpawnObject spawnObjectOnPlacementOk = null;
		public JETDUnitSkillSpawnObject spawnObjectOnPlacementFailed = null;
		public float introTime = 1f;//開始做這個技能的時間
		public float introAnimationSpeed = 1f;//開始做這個技能的動畫Speed，如果有使用動作
		public float exitTime = 1f;//做完skill之後等待多久的時間	
		public float exitAnimationSpeed = 1f;//做完skill之後的動作的動畫，如果有使用動作

		public ObjectSkill()
		{
		}

		public override void Upgrade(JETDUnitSkill skill)
		{
			base.Upgrade(skill);
			// Expects the skill to be a JETDUnitObjectSkill, since its fields are written
			// directly.
			JETDUnitObjectSkill objectSkill = skill as JETDUnitObjectSkill;
			objectSkill.introTime = introTime;
			objectSkill.introAnimationSpeed = introAnimationSpeed;
			objectSkill.exitTime = exitTime;
			objectSkill.exitAnimationSpeed = exitAnimationSpeed;

			objectSkill.spawnObjectOnPlacementOk = spawnObjectOnPlacementOk;
			if (objectSkill.useSameVisualAsSkillLevel)
			{
				// Clearing the created preview makes the next CreateDragObject spawn a fresh
				// instance from the new template.
				objectSkill.visualDraggingObject = spawnObjectOnPlacementOk;
				objectSkill.createdVisualDraggingObject = null;
			}
			objectSkill.spawnObjectOnPlacementFailed = spawnObjectOnPlacementFailed;
		}
	}

	//讓他可以寫class
	public ObjectSkill[] objectlevels;

	/// <summary>
	/// Exposes objectlevels as the base level array, so the base upgrade logic walks ObjectSkill
	/// entries.
	/// </summary>
	public override JETDUnitSkill.SkillLevel[] levels
	{
		get
		{
			return objectlevels;
		}
	}

	public override JETDUnitSkill.SkillType skillType
	{
		get
		{
			return SkillType.CreateObject;
		}
	}

	public override bool ActivateSKill()
	{
		//如果已經被殺死，不做任何動作
		if (unitToControl.GetHealth().IsDead)
			return false;

		if (CurrentState != SkillState.Charged)
			return false;
		// Toggles placement mode: the first call while charged returns true and enters it, the
		// next returns false and cancels it.
		clicked = !clicked;
		return clicked;
	}

	public override void LostFocus()
	{
		clicked = false;
		// Leaving focus ends placement mode and hides any preview.
		if (createdVisualDraggingObject != null) createdVisualDraggingObject.onFinished.Trigger();
	}

	public override bool DeActivateSkill()
	{
		clicked = false;
		// Ends the object spawned by the last successful placement before the base deactivation
		// runs.
		spawnedOk.onFinished.Trigger();
		return base.DeActivateSkill();
	}

	// Update is called once per frame
	private void Update()
	{
		//set enable == false的時候會呼叫OnDisable，然後update會收到OnDisabled就呼叫InternalDisable()
		BaseUpdate();

		//已經被殺死了停止做skill。
		if (unitToControl.GetHealth().IsDead)
		{
			// Hides the preview once the unit dies, even if no drag event arrives.
			if (createdVisualDraggingObject != null) createdVisualDraggingObject.onFinished.Trigger();
		}

	}

	/// <summary>
	/// 產生拖拉時候，看起來就像真的擺東西的地方
	/// </summary>
	private bool CreateDragObject(Vector3 position)
	{
		// Returns false only when no preview exists and there is no template to create one from.
		if (createdVisualDraggingObject == null)
		{
			//已經被銷毀了或是沒有指定東西且沒有手動揮出來，那表示改pool揮了。
			if (visualDraggingObject == null)
				return false;
			createdVisualDraggingObject = JERecyclePool.Create(visualDraggingObject.gameObject, position, Quaternion.identity).GetComponent<JETDUnitSkillSpawnObject>();
		}
		return true;
	}

	//物品跟著你動
	public override void Dragging(bool ok, Vector3 position)
	{
		base.Dragging(ok, position);

		// Without a preview, dragging has no visual to update, so it exits after the base call.
		if (!CreateDragObject(position)) return;

		//1.如果被鎖定、已經完成、已經死亡
		if (locked || CurrentState != SkillState.Charged || unitToControl.GetHealth().IsDead)
		{
			createdVisualDraggingObject.onFinished.Trigger();
			return;
		}
		else
		{
			Globals.UpdateHeight(ref position, 0f);
			// The preview follows the cursor; the ok flag then chooses its activated look or its
			// finished look.
			createdVisualDraggingObject.transform.position = position;

			//2.這邊ok代表可以放置，不然代表不能放置
			if (ok)
				createdVisualDraggingObject.onActivated.Trigger();
			else
				createdVisualDraggingObject.onFinished.Trigger(); ;
		}

	}

	public override void DragCompleted(bool ok, Vector3 position)
	{
		base.DragCompleted(ok, position);

		// Finishes the preview at the drop point; the actual placement happens in WorldClick.
		if (!CreateDragObject(position)) return;

		//1.如果被鎖定、已經完成、已經死亡
		if (locked || CurrentState != SkillState.Charged || unitToControl.GetHealth().IsDead)
		{
			createdVisualDraggingObject.onFinished.Trigger();
			return;
		}
		else
		{
			Globals.UpdateHeight(ref position, 0f);
			createdVisualDraggingObject.transform.position = position;
			createdVisualDraggingObject.onFinished.Trigger(); ;
		}
	}

	/**
	World -(第一次)-> intro(action::introAction) -t-> actions(action:performAction) -introTime-> exit(action:exitAction) -exitTime-> End
	*/
	/// <summary>
	/// 英雄被指揮之後要做動作，對目標對象作用
	/// 
	/// 第一次被指揮「來放這個東西」：對地面點擊位置。
	/// 1.檢查放置位置有無被擋住。
	/// 2.若被擋住或是沒有可以放到的位置，退出。
	/// 3.若沒被擋住，去放置的位置然後開始放。
	/// 4.放置完第一個，變成可以重複指揮。
	/// 
	/// 已經是重複指揮:
	/// 1.對應位置放「已經放好了效果」
	/// 2.停止_curSkillAction，也就是停止上一個放置的建築物技能。
	/// 3.重新放下一個建築物
	/// 
	/// </summary>
	/// <param name="position"></param>
	public override bool WorldClick(Vector3 position)
	{
		if (cState != SkillState.Charged)
			return false;

		if (locked)
		{
			// A locked skill skips placement and hands the click to the base class.
			return base.WorldClick(position);
		}

		Globals.UpdateHeight(ref position, 0f);

		JETDUnit hero = unitToControl;
		JETDFindClosestPath astarPath = hero.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();

		bool hasfreeSquaresAround;
		//这里对坐标进行偏移，用于查找空闲方格
		position = GridManager.GetClosestFreeSquareAround(position, checkFreeSquaresAround, GridManager.GetGrid(GridManager.GridSquareType.HeroGrid), out hasfreeSquaresAround);
		// The checks run in order, so ChangeCurrentPath is read only for a living hero and an
		// unblocked (or unchecked) spot.
		if (!unitToControl.GetHealth().IsDead &&
				(!checkGridOk || GridManager.IsLocationBlocked(position, GridManager.GetGrid(GridManager.GridSquareType.HeroGrid)) == false) && //建物目標位置沒被擋住
				astarPath.ChangeCurrentPath) //我可以路徑行走
		{
			spawnedOk = JERecyclePool.Create(spawnObjectOnPlacementOk.gameObject, position, Quaternion.identity).GetComponent<JETDUnitSkillSpawnObject>();
			// The same effectDuration also times the perform phase passed to SetAction, so the
			// object lasts about as long as the hero's action.
			spawnedOk.SetActiveDuration(effectDuration);
			spawnedOk.onActivated.Trigger();
			spawnedOk.onExecuted.Trigger();

			// If useActions is false, the hero does not move and the skill starts at once.
			if (useActions)
			{
				hero.ForceFollowPath(true);//強迫要你移動
				astarPath.SetAction(position - unitToControl.transform.position, introAction, performAction, exitAction,
					introTime, effectDuration, exitTime,
					introAnimationSpeed, actionAnimationSpeed, exitAnimationSpeed);
			} //else 沒有動作，馬上做!

			//你所有設定都做完了，真的打開skill!
			base.ActivateSKill();

			// A successful placement returns here and never reaches base.WorldClick.
			return true;
		}
		else
		{
			//顯示失敗的效果。
			JETDUnitSkillSpawnObject spawnedNotOk = JERecyclePool.Create(spawnObjectOnPlacementFailed.gameObject, position, Quaternion.identity).GetComponent<JETDUnitSkillSpawnObject>();
			// The failure marker is activated at the snapped position, and the click then falls
			// through to base.WorldClick.
			spawnedNotOk.onActivated.Trigger();
		}

		//讀取外框，如果沒有找到路徑，不會做任何事情
		return base.WorldClick(position);
	}
}
