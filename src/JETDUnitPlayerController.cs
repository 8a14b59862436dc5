/*
 * Drives one player-commanded unit around a rally point: clicks or drags move the rally to a
 * nearby standable grid square, and the rest of the group is spread around it. Each frame the
 * controller chases or drops targets and returns the unit to the rally when it strays too far.
 * Pathing goes through the nested Searcher, which queues an A* search on a shared threaded worker
 * and turns the finished square path into a funnel-smoothed point list. Update hands that list to
 * the unit's JETDFindClosestPath finder. The attack system calls TargetLimits, OnTargetOutOfRange
 * and OnTargetKilled, which only set goals and queue searches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Algorithm;

/// <summary>
/// lastGotoLocation is the shared goal written by the attack callbacks, the rally setters and
/// Update, while pathSearched and internalGridSearcher hold the one search in flight; a search
/// result is applied to the unit only in Update.
/// </summary>
public class JETDUnitPlayerController : JETDCommonSelectionObject {

  // Test (may not be needed)
  public Vector3 defaultLookDirection = new Vector3(0.5f,0,-0.5f);

  /// <summary>
  /// Array of controllers that act as a 'group' together. Used for giving orders to the whole group.
  /// </summary>
  public JETDUnitPlayerController[] group;
  /// <summary>
  /// This is the location (Usually a separate child GameObject) that is what the 'chatbubble' will appear above.
  /// </summary>
  public GameObject chatBubbleLocation;
  /// <summary>
  /// Optional projected shadow to update the rotation of.
  /// </summary>
  public GameObject shadow;

  /// <summary>
  /// Distance that a targeted enemy has to get from the rally point before we say forget it and return. 
  /// </summary>
  public float allowedDistanceFromRallyPoint = 8f;
  /// <summary>
  /// The 'unit' (TestDude) that attacks the target.
  /// </summary>
  public JETDUnit unitToControl;
  /// <summary>
  /// Time to return after killing a target, to allow the unit to 'celebrate' before returning. Set to 0 for no delay.
  /// </summary>
  public float returnTimeAfterKill = 3f;
  /// <summary>
  /// Set to returnTimeAfterKill when the unit is sent back to the rally, passed to
  /// AddExtraNodeRotation when the next search result is applied, then reset to 0 once that result
  /// is consumed.
  /// </summary>
  public float returnTime;
  /// <summary>
  /// Offset from the ground to follow.
  /// </summary>
  public float groundOffset;
  /// <summary>
  /// Does this dude follow ground height?
  /// </summary>
  public bool followGround = true;

  /// <summary>
  /// Ensures the rallyPoint reference is cloned once; CreateRallyFlag is called from OnEnable,
  /// Update and SetRallyPoint.
  /// </summary>
  bool createdRally = false;

  JEBuilderObject builderObject;
  //Used by simple A* algorithm before we figured out how to use the funnel path correctly. Retained as a fallback system, if no funnel path is calculated.
  bool forcedPath = false, lastForced = false;
  /// <summary>
  /// Set when ReCalculatePath re-targets the finder while a grid search is still pending, so Update
  /// drops that search's result instead of applying it over the new move.
  /// </summary>
  bool discardSearch = false;

  /// <summary>
  /// Re-entrancy guard set around the OnTargetDestroyed calls in OnTargetOutOfRange, so a nested
  /// call into OnTargetOutOfRange during them returns at once.
  /// </summary>
  bool alreadyEntered = false;

  /// <summary>
  /// When non-null, this target is removed from the list TargetLimits returns.
  /// </summary>
  GridManager.SphereObject outOfRangeTarget = null;
  bool hasFocus = false;
  /// <summary>
  /// True from the moment this controller queues a search until Update consumes its result; every
  /// caller checks it before SearchPath, so only one search is pending at a time.
  /// </summary>
  bool pathSearched = false;

  /// <summary>
  /// When true, a found path whose end could not be set to the requested point
  /// (GotoLocationChanged) makes the end square's centre the new lastGotoLocation.
  /// </summary>
  public bool useFix = true;
  public Vector3 lastGotoLocation = Vector3.zero;

  /// <summary>
  /// Per-controller searcher; its worker and solver are static and shared by all controllers.
  /// </summary>
  private Searcher internalGridSearcher = new Searcher();

  BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();


  /// <summary>
  /// Stamped with the UTC time when OnTargetOutOfRange gives up on a target.
  /// </summary>
  private DateTime noTargetTime = System.DateTime.MinValue;
  /// <summary>
  /// Latest position of this object that was unblocked and standable; Update starts searches from
  /// it and falls back to it when a search for the current goal fails.
  /// </summary>
  private Vector3 lastSafeLocation = Vector3.zero;

  /// <summary>
  /// False after a drag or click that could not use a standable square; UpdateRallyFlag keeps the
  /// flag hidden while it is false. Selection and a valid rally reset it to true.
  /// </summary>
  private bool draggedOk = true;

  /// <summary>
  /// unitToControl must be assigned, since its events and attack system are dereferenced here
  /// without a null check.
  /// </summary>
  void Start() {
    if ( chatBubbleLocation == null ) {
      chatBubbleLocation = gameObject;
    }

    builderObject = GetComponent<JEBuilderObject>();

    unitToControl.OnDeathAlways += Death;
    unitToControl.attackSystem.OnTargetOutOfRange = OnTargetOutOfRange;
    unitToControl.attackSystem.OnTargetKilled = OnTargetKilled;
    //Calculates the attack range limitations of this unit.
    unitToControl.attackSystem.LimitingTargets = TargetLimits;
    // When the unit finishes a path, its arrival point becomes the new rally through SetRally,
    // which also re-spreads the group.
    unitToControl.OnPathCompletion += new Action<JETDUnit, JETDPath.OnCompletion>( PathCompleted );

    onRecalculatePath = ReCalculatePath;
    ConnectRecalculation();
  }

  Vector3 rallyPointDirection = Vector3.zero;
  /// <summary>
  /// Unity runs OnEnable before Start, so the callbacks here are guarded by a null check. Every
  /// re-enable resets the rally flag and the goal to the current position and clears the
  /// pending-search flag.
  /// </summary>
  void OnEnable() {
    pathSearched = false;
    CreateRallyFlag();
    rallyPoint.transform.position = gameObject.transform.position;
    lastGotoLocation = gameObject.transform.position;

    if ( unitToControl != null ) {
      unitToControl.attackSystem.OnTargetOutOfRange = OnTargetOutOfRange;
      unitToControl.attackSystem.OnTargetKilled = OnTargetKilled;
      //Calculates the attack range limitations of this unit.
      unitToControl.attackSystem.LimitingTargets = TargetLimits;
    }
  }

  public void PathCompleted(JETDUnit unit, JETDPath.OnCompletion c) {
    SetRally( unit.transform.position );
  }

  /// <summary>
  /// Clears the builder menu selection only when this object's JEBuilderObject is the selected one.
  /// </summary>
  public void Death(JETDUnit unit) {
    //Could also subscribe to this method to death instead.
    if ( builderObject != null && builderObject.isSelected ) {
      JEBuilderMenu.Active.DestroyCurrentSelection();
    }
  }

  /// <summary>
  /// Marks any pending grid search for discard, then sends the finder to the unit's current
  /// position and facing.
  /// </summary>
  public void ReCalculatePath() {
    if ( pathSearched ) {
      discardSearch = true;
    }
    GetFinder().GotoLocation( transform.position, transform.forward, 0 );
  }

  JETDFindClosestPath GetFinder() {
    // The component is looked up under the unit's object, not this controller's.
    return unitToControl.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
  }

  //Called when a target is killed. Used to force the dude to face the rally point for a while, to simulate them cheering.
  public void OnTargetKilled(JETDUnit unit) {
    // Walk-and-attack units keep their own movement, so neither this nor OnTargetOutOfRange
    // redirects them.
    if ( unit.attackSystem != null && unit.attackSystem.walkAndAttack ) {
      return;
    }

    returnTime = returnTimeAfterKill;
    // If a search is already pending, only the goal changes here; Update searches toward the rally
    // later if the destination still differs.
    if ( !pathSearched ) {
      forcedPath = false;
      internalGridSearcher.SearchPath( transform.position, rallyPoint.transform.position );
      pathSearched = true;
    }

    lastForced = false;
    lastGotoLocation = rallyPoint.transform.position;
  }

  //Find the targets that can be attacked.
  BetterList<GridManager.SphereObject> TargetLimits(int targetTypes, float attackRange) {
    targets.Clear();
    GridManager.BetterTargets( targetTypes, targets );
    float radius = 0;
    if ( unitToControl.attackSystem != null ) {
      radius = unitToControl.attackSystem.calculatedAttackRange;
    }
    // Only targets near the rally count, not targets near the unit. With the default
    // allowedDistanceFromRallyPoint of 8 and a calculated range of 2, the search radius is 8 + 2 -
    // 0.1 = 9.9 around the rally. The list is rebuilt in the shared targets buffer on each call.
    BetterList<GridManager.SphereObject> enemies = GridManager.FindAllInRange( targets, rallyPoint, allowedDistanceFromRallyPoint + radius - 0.1f, false, 25 );

    if ( outOfRangeTarget != null ) {
      enemies.Remove( outOfRangeTarget );
    }
    return enemies;
  }

  /// <summary>
  /// Runs when the attack target is beyond reach. It returns early for walk-and-attack units, for
  /// re-entrant calls and for alwaysAttack units, which only drop the target. Otherwise it either
  /// abandons a target that has left the rally's leash, or moves the goal beside the target,
  /// queueing a search only when none is pending.
  /// </summary>
  public void OnTargetOutOfRange(Vector3 targetPos, JETDUnit unit) {
    if ( unit.attackSystem != null && unit.attackSystem.walkAndAttack ) {
      return;
    }

    if ( alreadyEntered ) {
      return;
    }

    if ( unit.attackSystem != null && unit.attackSystem.alwaysAttack ) {
      unit.attackSystem.OnTargetDestroyed();
      return;
    }
    float attackRange = 0;
    if ( unit.attackSystem != null ) {
      attackRange = unit.attackSystem.calculatedAttackRange;
    }

    // With the default 8 and an attack range of 2, a target more than 10 units (XZ) from the rally
    // is abandoned; a path home is searched only when the unit is more than one grid step from the
    // rally.
    if ( targetPos.DistanceXZ( rallyPoint.transform.position ) > (allowedDistanceFromRallyPoint + attackRange) ) {
      returnTime = returnTimeAfterKill;
      lastGotoLocation = rallyPoint.transform.position;
      alreadyEntered = true;
      unit.attackSystem.OnTargetDestroyed();
      alreadyEntered = false;
      if ( !pathSearched && transform.position.DistanceXZ( rallyPoint.transform.position ) > Globals.GridSpacing ) {
        forcedPath = false;
        internalGridSearcher.SearchPath( transform.position, rallyPoint.transform.position );
        pathSearched = true;
      }
    }
    else {
      bool res = false;
      // A target that moved less than 0.05 from the current goal leaves the plan unchanged.
      if ( targetPos.DistanceXZ( lastGotoLocation ) > 0.05f ) {
        forcedPath = false;

        // Snaps the chase point to a free square near the target before the leash test below.
        targetPos = internalGridSearcher.GetClosestFreeSquareAround( targetPos, out res );

        if ( targetPos.DistanceXZ( rallyPoint.transform.position ) < (allowedDistanceFromRallyPoint + attackRange) && targetPos.DistanceXZ( lastGotoLocation ) > 0.05f ) {

          if ( !pathSearched ) {
            internalGridSearcher.SearchPath( transform.position, targetPos );
            pathSearched = true;
          }
        }
        else if ( unitToControl.attackSystem != null && unitToControl.attackSystem.forcedTarget != null ) {
          unitToControl.attackSystem.SetForcedTarget( null );
        }
        else {
          // Leash exceeded with no forced target: the goal returns to the rally if it is over a
          // grid step away, the target is dropped, and the method returns early.
          if ( lastGotoLocation.DistanceXZ( rallyPoint.transform.position ) > Globals.GridSpacing ) {
            lastGotoLocation = rallyPoint.transform.position;
            if ( !pathSearched ) {
              lastForced = false;
              internalGridSearcher.SearchPath( transform.position, lastGotoLocation );
              pathSearched = true;
            }
          }

          alreadyEntered = true;

          if ( unitToControl.attackSystem != null ) {
            unit.attackSystem.OnTargetDestroyed();
          }
          alreadyEntered = false;
          noTargetTime = DateTime.UtcNow;
          return;
        }

        lastForced = false;
        lastGotoLocation = targetPos;
      }
    }
  }

  /// <summary>
  /// Replaces the rallyPoint reference with an inactive clone named after this object. createdRally
  /// is set before SetRallyPoint, so that method's own CreateRallyFlag call returns without cloning
  /// again.
  /// </summary>
  void CreateRallyFlag() {
    if ( rallyPoint != null && !createdRally ) {
      rallyPoint = Instantiate( rallyPoint, Vector3.zero, Quaternion.identity ) as GameObject;
      rallyPoint.name = gameObject.name + "RallyPoint";
      rallyPoint.transform.position = gameObject.transform.position;
      rallyPoint.SetActive( false );
      createdRally = true;
      bool showResponse;
      SetRallyPoint( rallyPoint.transform.position, out showResponse, true );
    }
  }

  public override bool RallyClickedFromStart() {
    return true;
  }

  /// <summary>
  /// draggedOk is reset so a flag hidden by a failed drag shows again on the next selection.
  /// </summary>
  public override void OnSelected(bool focus) {
    draggedOk = true;
    hasFocus = focus;
    UpdateRallyFlag();
    base.OnSelected( focus );
  }

  /// <summary>
  /// The flag shows only while this unit has focus, the last placement succeeded, and the rally is
  /// more than one grid step (XZ) from the unit; activeSelf is checked so SetActive runs only on a
  /// change.
  /// </summary>
  void UpdateRallyFlag() {
    if ( rallyPoint != null ) {
      if ( hasFocus ) {

        float dist = rallyPoint.transform.position.DistanceXZ( unitToControl.transform.position );
        if ( dist > Globals.GridSpacing && draggedOk ) {
          if ( !rallyPoint.activeSelf ) {
            rallyPoint.SetActive( true );
          }
        }
        else {
          if ( rallyPoint.activeSelf ) {
            rallyPoint.SetActive( false );
          }
        }
      }
      else {
        if ( rallyPoint.activeSelf ) {
          rallyPoint.SetActive( false );
        }
      }
    }
  }

  /// <summary>
  /// Seconds without an available target, counted only past Update's early exits. After more than 2
  /// seconds with the unit already at its goal, Update moves the rally to the closest beacon.
  /// </summary>
  private float outOfTargetDetectionTime;
  /// <summary>
  /// Each frame, in order: exit if the game is inactive, the unit is playing an action, or the
  /// finder will not change path; record the safe position; consume a finished search; pin the goal
  /// to a forced target; then, if no search is pending, clamp the goal to the leash and standable
  /// ground and search again when the destination is over a quarter grid step away.
  /// </summary>
  void Update() {
    if ( !JESniperAdditiveGameLoading.gameIsActive ) {
      return;
    }
    JETDUnit unit = unitToControl;

    //-- No idea why this doesn't listen to the death or destroy events for the unit.
    if ( unit.GetHealth().IsDead && hasFocus ) {
      JEBuilderMenu.Active.DestroyCurrentSelection();
    }

    if ( unit.IsPlayingAction || !GetFinder().ChangeCurrentPath ) {
      return;
    }

    if ( !unit.attackSystem.HasAvailableTarget ) {
      outOfTargetDetectionTime += Time.deltaTime;
    }
    else {
      outOfTargetDetectionTime = 0;
    }

    CreateRallyFlag();

    //Update where the valid safe location to be are.
    if ( !GridManager.IsLocationBlocked( transform.position, GridManager.Singleton.pathGrid ) && GridManager.CanStay( transform.position, GridManager.Singleton.pathGrid ) ) {
      lastSafeLocation = transform.position;
    }

    UpdateRallyFlag();

    // CompletedSearch also returns true with foundPath false when SearchPath rejected a blocked
    // start or goal. That lands in the failure branch if lastGotoLocation matches the GoalLocation
    // left from an earlier search.
    if ( pathSearched && internalGridSearcher.CompletedSearch( transform.position ) ) {
      pathSearched = false;

      if ( !discardSearch ) {
        // A failed search for the current goal (within 0.1) cancels any forced target and
        // retargets the unit to its last safe position.
        if ( !internalGridSearcher.foundPath && lastGotoLocation.DistanceXZ( internalGridSearcher.GoalLocation ) < 0.1f ) {
          if ( unitToControl.attackSystem != null && unitToControl.attackSystem.forcedTarget != null ) {
            unitToControl.attackSystem.SetForcedTarget( null );
          }
          lastGotoLocation = lastSafeLocation;
        }
        else {
          GetFinder().GotoLocation( internalGridSearcher.funnelPath );
          // A direct rally order makes the unit follow the funnel path strictly; otherwise the
          // finder gets an extra end rotation toward defaultLookDirection with returnTime.
          if ( forcedPath ) {
            unit.ForceFollowPath( forcedPath );
          }
          else {
            GetFinder().AddExtraNodeRotation( defaultLookDirection, returnTime );
          }
        }

        if ( useFix && internalGridSearcher.foundPath && internalGridSearcher.GotoLocationChanged ) {
          lastGotoLocation = internalGridSearcher.GoalLocation;
        }
      }

      // returnTime applies only to the first result consumed after it is set.
      returnTime = 0;
      discardSearch = false;
    }

    //Set the last position from the attack target.
    if ( unit.attackSystem != null && unit.attackSystem.forcedTarget != null ) {
      // A forced target pins the goal and the rally flag to a free square beside it every frame;
      // if GetClosestFreeSquareAround reports none at its default distance of 5, the target is
      // dropped.
      lastGotoLocation = unit.attackSystem.forcedTarget.gameObject.transform.position;
      bool res = false;
      lastGotoLocation = internalGridSearcher.GetClosestFreeSquareAround( lastGotoLocation, out res );

      if ( res ) {
        lastGotoLocation = Globals.UpdateHeight( lastGotoLocation );
        rallyPoint.transform.position = lastGotoLocation;
      }
      else {
        unit.attackSystem.SetForcedTarget( null );
      }
    }

    if ( !pathSearched ) {
      if ( unit.attackSystem == null || !unit.attackSystem.IsAttacking || unit.attackSystem.walkAndAttack ) {
        if ( GetFinder().FinderPathActive ) {
          // The goal snaps back to the rally only for a move that is not a direct order, and only
          // when both the goal and the unit are more than allowedDistanceFromRallyPoint (default
          // 8) from the rally.
          if ( !forcedPath && lastGotoLocation.DistanceXZ( rallyPoint.transform.position ) > allowedDistanceFromRallyPoint
             && transform.position.DistanceXZ( rallyPoint.transform.position ) > allowedDistanceFromRallyPoint ) {
            //-- Too far away, Returns them to original location. 
            lastGotoLocation = rallyPoint.transform.position;
          }

          if ( GridManager.IsLocationBlocked( lastGotoLocation, GridManager.Singleton.pathGrid )
             || !GridManager.CanStay( lastGotoLocation, GridManager.Singleton.pathGrid ) ) {
            lastGotoLocation = rallyPoint.transform.position;
          }

          // A walk-and-attack unit attacking a forced target holds its current position.
          if ( unit.attackSystem != null && unit.attackSystem.IsAttacking && unit.attackSystem.walkAndAttack && unitToControl.attackSystem.forcedTarget != null ) {
            lastGotoLocation = transform.position;
          }

          // Copying the destination's height makes the comparison below depend only on XZ.
          lastGotoLocation.y = unit.Destination().y;

          // With a grid spacing of 1, a destination 0.3 from the goal triggers a search from
          // lastSafeLocation, while 0.2 does not.
          if ( unit.Destination().DistanceXZ( lastGotoLocation ) > Globals.GridSpacing * 0.25f ) {
            forcedPath = lastForced;
            internalGridSearcher.SearchPath( lastSafeLocation, lastGotoLocation );
            pathSearched = true;
          }
          else if ( outOfTargetDetectionTime > 2f ) {
            outOfTargetDetectionTime = 0f;
            JETDUnitBeacon b = GridManager.FindClosestBeacon( unit );
            if ( b != null ) {
              bool res = false;
              SetRallyPoint( b.locationToGoto.transform.position, out res, true );
              lastForced = false;
              forcedPath = false;
            }
          }

          // Once a direct order gets within a quarter grid step, strict following is switched off
          // and the unit turns toward defaultLookDirection.
          if ( forcedPath && transform.position.DistanceXZ( lastGotoLocation ) <= Globals.GridSpacing * 0.25f ) {
            //-- We reached destination and no forced target...
            forcedPath = false;
            GetFinder().AddExtraNodeRotation( defaultLookDirection, returnTime );
            unit.ForceFollowPath( forcedPath );
            returnTime = 0;
          }
        }
      }
    }
  }

  /// <summary>
  /// Updates the height offset.
  /// </summary>
  void LateUpdate() {
    // Runs after Update each frame, so the unit ends the frame groundOffset above the sampled
    // ground. The shadow is turned by the rotation that takes its current up vector onto the
    // ground normal.
    if ( followGround ) {
      Vector3 pos = unitToControl.transform.position;

      Vector3 normal;
      float height = Globals.SampleHeight( pos, out normal ) + groundOffset;
      pos.y = height;

      unitToControl.transform.position = pos;

      if ( shadow != null ) {
        Vector3 fromTo = Vector3.Cross( -normal, shadow.transform.right );
        fromTo = fromTo.y < 0 ? -fromTo : fromTo;
        shadow.transform.rotation = Quaternion.FromToRotation( shadow.transform.up, normal ) * shadow.transform.rotation;
      }
    }
  }

  /// <summary>
  /// Returns true only when a target was found near pos, and a drag never finds one.
  /// SetForcedTarget is called in every case where an attack system exists, so a click on empty
  /// ground or any drag clears the forced target. SetRallyPoint shows response graphics only when
  /// this returns false.
  /// </summary>
  bool AttackTargetAtLocation( Vector3 pos, bool dragging ) {
    if ( unitToControl.attackSystem != null ) {
      GridManager.SphereObject obj = null;

      if ( !dragging ) {
        obj = unitToControl.attackSystem.FindClosestTargetAroundPosition( pos );
      }

      if ( obj != null ) {
        //Remove any paths.
        lastForced = false;
        forcedPath = false;
        unitToControl.ForceFollowPath( forcedPath );
      }

      unitToControl.attackSystem.SetForcedTarget( obj, ForcedAttackTargetDead );

      return ( obj != null );
    }
    return false;
  }

  /// <summary>
  /// Makes the unit's current spot the rally and goal for this unit only, not the group, then
  /// clears both forced flags, overriding the lastForced = true set by InternalRallyUpdate.
  /// </summary>
  void ForcedAttackTargetDead() {
    rallyPoint.transform.position = lastGotoLocation = unitToControl.transform.position;
    InternalRallyUpdate( lastGotoLocation );

    lastForced = forcedPath = false;
  }

  /// <summary>
  /// Uses location when its square is unblocked and standable. Otherwise it scans offsets of -10
  /// through 9 grid steps on each axis around the snapped location and takes the closest standable
  /// square. Returns false when nothing was found, or when a drag ended on an invalid spot; in the
  /// latter case the nearest square still becomes the rally, but the flag stays hidden.
  /// </summary>
  public override bool SetRallyPoint( Vector3 location, out bool showResponseGraphics, bool updateTroops = true, bool dragging = false ) {
    showResponseGraphics = true;
    // While the game is inactive it reports success without doing anything.
    if ( !JESniperAdditiveGameLoading.gameIsActive ) {
      return true;
    }

    CreateRallyFlag();
    Globals.UpdateHeight( ref location, 0f );

    if ( !GridManager.IsLocationBlocked( location, GridManager.Singleton.pathGrid ) && GridManager.CanStay( location, GridManager.Singleton.pathGrid ) ) {
      draggedOk = true;
      SetRally( location );
      UpdateRallyFlag();
      // Clicking on a target starts an attack and suppresses the response graphics.
      showResponseGraphics = !AttackTargetAtLocation( location, dragging );
      return true;
    }

    if ( dragging ) {
      draggedOk = false;
      UpdateRallyFlag();
    }

    location = TileSelector.SnapPositionToGridCenter( location );


    //Look at the immediate area around the mouse.
    bool found = false;

    Vector3 closest = Vector3.zero;

    float closestValue = float.MaxValue;

    int delta = 10;
    for ( int i = -delta; i < delta; i++ ) {
      for ( int j = -delta; j < delta; j++ ) {
        Vector3 pos = location + new Vector3( j * Globals.GridSpacing, 0, i * Globals.GridSpacing );
        //determine if the location is blocked or not
        if ( !GridManager.IsLocationBlocked( pos, GridManager.Singleton.pathGrid ) && GridManager.CanStay( pos, GridManager.Singleton.pathGrid ) ) {
          // Squared distance is enough for the comparison; ties keep the first square in scan
          // order.
          float dist = (location - pos).sqrMagnitude;
          if ( closestValue > dist ) {
            closest = pos;
            closestValue = dist;
          }
          found = true;
        }
      }
    }

    if ( found ) {
      Globals.UpdateHeight( ref closest, 0f );
      SetRally( closest );
      if ( !dragging ) {

        showResponseGraphics = !AttackTargetAtLocation( closest, dragging );
        return true;
      }
    }
    draggedOk = false;
    UpdateRallyFlag();
    return false;
  }

  //Update the rally point and attempt to head to the location without requiring a search, unless that path can not be walked.
  void InternalRallyUpdate( Vector3 location ) {
    // A search is queued only when the destination is more than a quarter grid step away, no
    // action plays and none is pending. The goal and lastForced change regardless, so Update can
    // search later.
    rallyPoint.transform.position = location;

    if ( unitToControl.Destination().DistanceXZ( location ) > Globals.GridSpacing * 0.25f && !unitToControl.IsPlayingAction && !pathSearched ) {
      forcedPath = true;
      internalGridSearcher.SearchPath( transform.position, location );
      pathSearched = true;
    }
    lastForced = true;
    lastGotoLocation = location;
  }

  /// <summary>
  /// Each group member gets a spot about one grid step from the new location: Random.onUnitSphere's
  /// x and y, scaled by the spacing, become the XZ offset. If that spot is not standable, squares
  /// at offsets -1 and 0 around its snapped centre are tried, and a member with none standable
  /// keeps its old rally.
  /// </summary>
  private void SetRally( Vector3 newlocation ) {
    InternalRallyUpdate( newlocation );

    if ( group != null ) {
      foreach ( JETDUnitPlayerController p in group ) {
        Vector2 r = UnityEngine.Random.onUnitSphere * Globals.GridSpacing;
        Vector3 pos = newlocation + new Vector3( r.x, 0, r.y );

        if ( !GridManager.IsLocationBlocked( pos, GridManager.Singleton.pathGrid ) && GridManager.CanStay( pos, GridManager.Singleton.pathGrid ) ) {
          p.InternalRallyUpdate( pos );
        }
        else {
          pos = TileSelector.SnapPositionToGridCenter( pos );

          bool found = false;

          Vector3 closest = Vector3.zero;

          float closestValue = float.MaxValue;

          int delta = 1;
          for ( int i = -delta; i < delta; i++ ) {
            for ( int j = -delta; j < delta; j++ ) {
              Vector3 newpos = pos + new Vector3( j * Globals.GridSpacing, 0, i * Globals.GridSpacing );
              //determine if the location is blocked or not
              if ( !GridManager.IsLocationBlocked( newpos, GridManager.Singleton.pathGrid ) && GridManager.CanStay( newpos, GridManager.Singleton.pathGrid ) ) {
                float dist = (pos - newpos).sqrMagnitude;
                if ( closestValue > dist ) {
                  closest = newpos;
                  closestValue = dist;
                }
                found = true;
              }
            }
          }

          if ( found ) {
            Globals.UpdateHeight( ref closest, 0f );
            p.InternalRallyUpdate( closest );
          }
        }
      }
    }
  }

  public override GameObject GetRallyPoint() {
    return rallyPoint;
  }

  /// <summary>
  /// This is NOT an efficient algorithm, but is fairly robust. Future efforts could convert the module to something more efficient.
  /// Likely candidates for efficiency performance improvements:
  /// Clumping based on result, simpler unit graph (Giant square blockers instead of partial sections), more efficient A* algorithm, scan entire board after a change occurs, cache all results for future
  /// </summary>
  public class Searcher {

    // Since we handle all of the pathing and searching now and erase it, these 'Persistent' variables are used to maintain our current state.
    //These could actually be encapsulated to their own class instance instead, but at the current time this is fine. Although maybe it would be more 'correct' since with every new state, we may need to instantiate a new instance of this object to complete the search in perpetuity.
    protected JEThreadedSearchWorker.SearchObject currentSearch;
    /// <summary>
    /// World centre of the last square of the latest completed path; Update compares the goal
    /// against it.
    /// </summary>
    public Vector3 GoalLocation;
    private bool currentlyActive;
    /// <summary>
    /// True after a path whose end could not be set to the requested point; read through
    /// GotoLocationChanged.
    /// </summary>
    private bool locationChanged;
    public bool foundPath;
    /// <summary>
    /// World centres of the squares in path, rebuilt for each completed search.
    /// </summary>
    private Vector3[] pathPositions;


    protected BetterList<GridSquare> path = new BetterList<GridSquare>(); //List of squares that make a path from a given start to a goal location

    /// <summary>
    /// Corridor half-widths as fractions of the grid spacing; beside a wall the factor becomes 0.55
    /// × 0.7 = 0.385.
    /// </summary>
    private float objectSize = 0.55f;
    private float blockFactor = 0.7f;

    // Funnel Path stuff
    private BetterList<Vector3> funnelVertices = new BetterList<Vector3>();
    /// <summary>
    /// Result of the last completed search, with heights resampled; Update passes it to the finder.
    /// </summary>
    public BetterList<Vector3> funnelPath = new BetterList<Vector3>();

    /// <summary>
    /// Every Searcher queues its searches on this one worker.
    /// </summary>
    public static JEThreadedSearchWorker _searchWorker = new JEThreadedSearchWorker();

    static GridManager.MySolver _aStar = null;
    /// <summary>
    /// Rebuilt whenever GridManager's pathGrid instance changes, and the new solver is handed to
    /// the worker; reading aStar there returns the solver just built, because _aStar already
    /// matches.
    /// </summary>
    static GridManager.MySolver aStar {
      get {
        if ( _aStar == null || _aStar.SearchSpace != GridManager.Singleton.pathGrid ) {
          _aStar = new GridManager.MySolver( GridManager.Singleton.pathGrid );
          _searchWorker._aStar = aStar;
        }
        return _aStar;
      }
    }

    public bool SquareBlocked(Vector3 pos) {
      return GridManager.IsLocationBlocked( pos, aStar.SearchSpace );
    }

    public Vector3 GetClosestFreeSquareAround(Vector3 pos, out bool res, int dist = 5) {
      return GridManager.GetClosestFreeSquareAround( pos, dist, aStar.SearchSpace, out res );
    }

    //Search a path between the two points
    public void SearchPath(Vector3 from, Vector3 to, bool linearPath = false) {
      // A new search is refused while one is running, which stays in place. A rejected start or
      // goal leaves currentSearch null, which CompletedSearch reports as finished with no path.
      if (currentSearch != null && !currentSearch.completed) {
        Debug.Log("Searching prior to first search has completed!");
        return;
      }
      currentSearch = SearchPath( from, to, false, linearPath );
      currentlyActive = false;
    }

    /// <summary>
    /// A blocked start is first moved to a free square within 5 of it; if it is still blocked, or
    /// the goal is blocked or not standable, null is returned and nothing is queued.
    /// </summary>
    private JEThreadedSearchWorker.SearchObject SearchPath( Vector3 from, Vector3 to, bool respectWalls, bool linearSearch ) {
      if ( GridManager.IsLocationBlocked( from, aStar.SearchSpace ) ) {
        bool res = false;
        from = GridManager.GetClosestFreeSquareAround( from, 5, aStar.SearchSpace, out res );
      }

      if ( GridManager.IsLocationBlocked( from, aStar.SearchSpace ) || GridManager.IsLocationBlocked( to, aStar.SearchSpace ) || !GridManager.CanStay( to, GridManager.Singleton.pathGrid ) ) {
        return null;
      }

      return _searchWorker.AddSearch( from, to, respectWalls, linearSearch );
    }

    private bool SearchCompleted(JEThreadedSearchWorker.SearchObject obj, out IEnumerable<GridSquare> path) {
      path = null;
      return _searchWorker.IsSearchComplete( obj, out path );
    }

    public bool GotoLocationChanged {
      get { return locationChanged; }
    }

    /// <summary>
    /// Returns false while the search runs and when it ended with a null or empty path; clearing
    /// currentSearch then makes the next call return true with foundPath false. On success it
    /// builds corridor vertices from the squares, funnels from startPosition to the last square's
    /// centre, resamples heights and fits the end to the goal.
    /// </summary>
    public bool CompletedSearch(Vector3 startPosition) {
      if (currentSearch == null) {
        funnelPath.Clear();
        foundPath = false;
        return true;
      }
      if (!currentSearch.completed) {
        return false;
      }

      IEnumerable<GridSquare> pathFound = null;
      funnelPath.Clear();
      // funnelPath was cleared just above, so it stays empty while a search is pending.
      if ( !SearchCompleted( currentSearch, out pathFound ) ) {
        return false;
      }

      foundPath = false;
      Vector3 to = currentSearch.to;
      Vector3 from = currentSearch.from;

      // Cleared here so the next call treats the searcher as idle, whatever happens below.
      currentSearch = null;


      path.Clear();

      if ( pathFound == null ) {
        currentlyActive = false;
        return false;
      }

      foreach ( GridSquare square in pathFound ) {
        path.Add( square );
      }

      if ( path.size < 1 ) {
        currentlyActive = false;
        return false;
      }

      pathPositions = new Vector3[path.size];
      funnelVertices.Clear();

      //First Generate all of the vertices so we can create the funnel path, this information can likely be cache-ed as well.
      bool onBlockingWall = false;
      for ( int i = 0; i < path.size; i++ ) {
        pathPositions[i] = TileSelector.GridPositionToWorldPosition( path[i].X, path[i].Y );

        // The first and last squares add no vertices; only inner squares shape the corridor.
        if ( i == path.size - 1 || i == 0 ) {
          continue;
        }

        float factor = objectSize;
        Vector2 newspot = new Vector2( path[i].X, path[i].Y );

        // A square right after a wall-adjacent one also uses the narrow factor, even with no wall
        // beside it.
        if ( onBlockingWall ) {
          factor = objectSize * blockFactor;
          onBlockingWall = false;
        }

        GridSquare square = null;
        if ( GridManager.TryGetSquare( newspot + Vector2.right, out square ) && square.IsWall ) {
          factor = objectSize * blockFactor;
          onBlockingWall = true;
        }
        if ( GridManager.TryGetSquare( newspot - Vector2.right, out square ) && square.IsWall ) {
          factor = objectSize * blockFactor;
          onBlockingWall = true;
        }
        if ( GridManager.TryGetSquare( newspot - Vector2.up, out square ) && square.IsWall ) {
          factor = objectSize * blockFactor;
          onBlockingWall = true;
        }
        if ( GridManager.TryGetSquare( newspot + Vector2.up, out square ) && square.IsWall ) {
          factor = objectSize * blockFactor;
          onBlockingWall = true;
        }


        // Each move adds the two corners of the square's widened cell on the side it leaves
        // through. Leaving (x, z) toward larger X with factor 0.55 and spacing 1 adds (x+0.55,
        // z+0.55), then (x+0.55, z-0.55). A diagonal step adds both an X pair and a Y pair.
        if ( path[i + 1].X > path[i].X ) {
          funnelVertices.Add( new Vector3( pathPositions[i].x + Globals.GridSpacing * factor, 0, pathPositions[i].z + Globals.GridSpacing * factor ) );
          funnelVertices.Add( new Vector3( pathPositions[i].x + Globals.GridSpacing * factor, 0, pathPositions[i].z - Globals.GridSpacing * factor ) );
        }
        else if ( path[i + 1].X < path[i].X ) {
          funnelVertices.Add( new Vector3( pathPositions[i].x - Globals.GridSpacing * factor, 0, pathPositions[i].z - Globals.GridSpacing * factor ) );
          funnelVertices.Add( new Vector3( pathPositions[i].x - Globals.GridSpacing * factor, 0, pathPositions[i].z + Globals.GridSpacing * factor ) );
        }
        if ( path[i + 1].Y > path[i].Y ) {
          funnelVertices.Add( new Vector3( pathPositions[i].x - Globals.GridSpacing * factor, 0, pathPositions[i].z + Globals.GridSpacing * factor ) );
          funnelVertices.Add( new Vector3( pathPositions[i].x + Globals.GridSpacing * factor, 0, pathPositions[i].z + Globals.GridSpacing * factor ) );
        }
        else if ( path[i + 1].Y < path[i].Y ) {
          funnelVertices.Add( new Vector3( pathPositions[i].x + Globals.GridSpacing * factor, 0, pathPositions[i].z - Globals.GridSpacing * factor ) );
          funnelVertices.Add( new Vector3( pathPositions[i].x - Globals.GridSpacing * factor, 0, pathPositions[i].z - Globals.GridSpacing * factor ) );
        }
      }


      //Calculate the funnel path
      JEFunnelCalculator.Funnel( funnelVertices, startPosition, pathPositions[pathPositions.Length - 1], funnelPath );

      //Update height
      for ( int i = 0; i < funnelPath.size; i++ ) {
        // Vertices were built with y = 0, so heights are resampled from the ground.
        funnelPath[i] = Globals.UpdateHeight( funnelPath[i] );
      }

      locationChanged = true;
      to = Globals.UpdateHeight( to );

      foundPath = true;

      if ( funnelPath.size > 0 ) {
        // If the funnel's last point is in a different cell from the goal, the goal is appended
        // only within 1.25 grid steps: with spacing 1, 1.1 appends, while 1.3 does not and leaves
        // locationChanged true. In the same cell the goal replaces the last point.
        if ( !TileSelector.PositionCompareGrid( to, funnelPath[funnelPath.size - 1] ) ) {
          float dist = funnelPath[funnelPath.size - 1].DistanceXZ( to );
          if ( dist < Globals.GridSpacing * 1.25f ) {
            funnelPath.Add( to );
            locationChanged = false;
          }
        }
        else {
          funnelPath[funnelPath.size - 1] = to;
          locationChanged = false;
        }
      }
      else if ( TileSelector.PositionCompareGrid( to, pathPositions[path.size - 1] ) ) {
        funnelPath.Add( to );
        locationChanged = false;
      }
      else {
        foundPath = false;
      }

      // Set to the last square's centre even when foundPath ended false.
      GoalLocation = pathPositions[path.size - 1];
      currentlyActive = true;
      return true;
    }
  }

  /// <summary>
  /// A cubic Bezier curve from st to en, shaped by ctrl1 and ctrl2.
  /// </summary>
  public class CubicBez {
    public Vector3 st;
    public Vector3 en;
    public Vector3 ctrl1;
    public Vector3 ctrl2;

    public CubicBez(Vector3 st, Vector3 en, Vector3 ctrl1, Vector3 ctrl2) {
      this.st = st;
      this.en = en;
      this.ctrl1 = ctrl1;
      this.ctrl2 = ctrl2;
    }

    /// <summary>
    /// Bernstein form with t unclamped: t = 0 gives st and t = 1 gives en. At t = 0.5 the weights
    /// are 0.125, 0.375, 0.375 and 0.125.
    /// </summary>
    public Vector3 Interp(float t) {
      float tSqr = t * t;
      float tSqrN = (1.0f - t) * (1.0f - t);

      return (1.0f - t) * tSqrN * st + 3 * tSqrN * t * ctrl1 + 3 * (1.0f - t) * tSqr * ctrl2 + t * tSqr * en;
    }

    /// <summary>
    /// Derivative of Interp with respect to t, expanded in powers of t. It gives 3 × (ctrl1 - st)
    /// at t = 0 and 3 × (en - ctrl2) at t = 1.
    /// </summary>
    public Vector3 Velocity(float t) {
      return (-3 * st + 9 * ctrl1 - 9 * ctrl2 + 3 * en) * t * t + (6 * st - 12 * ctrl1 + 6 * ctrl2) * t + (-3 * st + 3 * ctrl1);
    }
  }
}
