/*
 * Makes a unit wander in flight. Each time the unit completes a path, a new spline path of random
 * curved hops is built around a center object and sent to its JETDFindClosestPath. A new walk
 * speed is also drawn, and Update eases the unit toward it.
 */
using UnityEngine;
using System.Collections.Generic;

public class JETDUnitFlightController : MonoBehaviour
{
	private JETDUnit unit;
	public bool createPathWhenAttacking = true;
	public GameObject center;
	public float radius = 2;
	public int splineNodesPerCubic = 6;
	public float maxDirectionChange = 90;
	public float minimumDistance = 1;
	public float maxDistance = 1;
	
	public float randomHeightAdditonMin = 0;
	public float randomHeightAdditonMax = 0;
	
	public float minimumHeight = 1;
	public float maxHeight = 3;
	
	public float modifySpeedMin = 0.5f;
	public float modifySpeedMax = 2f;
	
	public float randomDirectionFactorX = 1;
	public float randomDirectionFactorY = 1;
	
	public float maxSlerpPerFrame = 0.5f;
	
	public bool keepStartRotation = false;
	private Vector3 startRotation;
	
	private float originalSpeed = 1.0f;
	private float newSpeed = 1.0f;
	private bool readOriginalSpeed = false;
	private BetterList<float> speedFactor = new BetterList<float>();
	
	void OnEnable()
	{
		unit = gameObject.GetComponent<JETDUnit>();
		
		if (center == null)
		{
			center = gameObject;
		}
		// Removing the handler before adding it keeps repeated enables from subscribing twice.
		unit.OnPathCompletion -= PathCompleted;
		unit.OnPathCompletion += PathCompleted;
		
		if (unit.lane == null)
		{
			JETDFindClosestPath f = unit.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
			f.GotoLocation(transform.position, transform.forward, 0, true);
		}
	}
	
	void PathCompleted(JETDUnit u, JETDPath.OnCompletion s)
	{
		// The first speed read is kept as the base, so each new random factor scales the original
		// speed rather than the last one.
		if (!readOriginalSpeed)
		{
			originalSpeed = unit.walkSpeed;
			readOriginalSpeed = true;
		}
		
		newSpeed = originalSpeed * Random.Range(modifySpeedMin, modifySpeedMax);
		
		JETDFindClosestPath f = unit.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
		if (f != null)
		{
			if (unit.lane != null)
			{
				List<Vector3> flightPath = new List<Vector3>();
				BetterList<Vector3> flightPathSplineNodes = new BetterList<Vector3>();
				startRotation = transform.forward;
				
				// The first two control points continue the current heading: one just ahead of the
				// unit, then one a random hop of at least minimumDistance ahead.
				flightPath.Add(transform.forward * 0.05f + transform.position);
				
				flightPath.Add(transform.forward * Random.Range(minimumDistance, Mathf.Max(minimumDistance, maxDistance)) + transform.position);
				
				// Adds six more points, for eight control points in all.
				for (int i = 2;i < 8;i++)
				{
					Vector3 addition = Vector3.zero;
					if (i > 1)
					{
						addition = flightPath[i - 1] - flightPath[i - 2];
						float randomDirectionChange = Random.Range(-maxDirectionChange * 0.5f, maxDirectionChange * 0.5f);
						
						float distanceToCenter = Vector3.Distance(flightPath[i - 1], center.transform.position);
						// The pull toward the center grows with distance and is capped. For
						// example, with radius 2, a point 1 away gives 0.5; a point 4 away gives
						// 2, capped to maxSlerpPerFrame (0.5 by default).
						float slerp = Mathf.Min((1.0f * distanceToCenter) / radius, maxSlerpPerFrame);	
						
						// The random offset has a magnitude of at most half of maxDirectionChange.
						// Its x becomes pitch and its y becomes yaw, scaled by the direction
						// factors.
						Vector2 fd = Random.insideUnitCircle;
						fd *= randomDirectionChange;
						Quaternion orientation = 
							Quaternion.Slerp ( 
					                 Quaternion.LookRotation(addition.normalized,Vector3.up) * Quaternion.Euler (fd.x * randomDirectionFactorX,fd.y * randomDirectionFactorY,0),
					                 Quaternion.LookRotation(center.transform.position - flightPath[i - 1], Vector3.up),
					                 slerp);
						
						Vector3 dir = orientation * Vector3.forward;
						
						addition = flightPath[i - 1] + dir.normalized * Random.Range(minimumDistance, Mathf.Max(minimumDistance, maxDistance));
					}
					else
					{
						addition = (Random.insideUnitSphere + new Vector3(0, 1, 0)) * radius;
						addition.y *= 0.5f;
						
						addition += center.transform.position;
						
					}
					
					// Clamps each point to between minimumHeight and maxHeight above the ground
					// height plus a random addition.
					Vector3 height = Globals.UpdateHeight(addition, 0);
					height.y += Random.Range(randomHeightAdditonMin, randomHeightAdditonMax);
					if (height.y + minimumHeight > addition.y)
					{
						addition.y = height.y + minimumHeight;
					}
					
					if (addition.y > height.y + maxHeight)
					{
						addition.y = height.y + maxHeight; 
					}
					
					flightPath.Add(addition);
				}
				
				// Eight points give seven cubics. Each cubic is sampled splineNodesPerCubic times
				// from progress 0 up to (n-1)/n, so the default of 6 yields 42 nodes.
				CubicSpline.Cubic[] cubics = CubicSpline.Calculate(flightPath.Count - 1, flightPath.ToArray());
				float spacing = 1f / Mathf.Max(splineNodesPerCubic, 0);
				foreach (CubicSpline.Cubic cubic in cubics)
				{
					float progress = 0f;
					for (int i = 0; i < splineNodesPerCubic; i++)
					{
						Vector3 pos = cubic.GetPointOnSpline(progress);
						flightPathSplineNodes.Add(pos);
						progress += spacing;	
					}
				}

				f.GotoLocation(flightPathSplineNodes);
			}
		}
	}
	
	void Update()
	{
		// Closes the gap to newSpeed by a fraction of min(1, deltaTime) each frame. For example,
		// going from 1 to 2 at a deltaTime of 0.02 adds 0.02 to the speed.
		if (readOriginalSpeed)
		{
			float diff = newSpeed - unit.walkSpeed;
			unit.walkSpeed += (diff * Mathf.Min(1.0f, Time.deltaTime));
		}
	}
}
