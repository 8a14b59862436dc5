/*
 * Plays a zoom animation on the builder camera by sampling zoomCurve over elapsed time. It blocks
 * player zoom while enabled and gives it back when disabled.
 */
using UnityEngine;

public class JETDCameraZoomToLocation : MonoBehaviour 
{
	public AnimationCurve zoomCurve;
	public bool snapToZoomLevel = false;
	public bool disableOnCompleted = false;
	
	float t;
	void OnEnable()
	{
		t = 0.0f;
		
		if (JEBuilderMenu.Active != null)
		{
			JEBuilderMenu.Active.rtsControls.currentZoomLevel = zoomCurve.Evaluate(t);
			if (snapToZoomLevel == true)
			{
				JEBuilderMenu.Active.rtsControls.ForceCameraZoomLevel(JEBuilderMenu.Active.rtsControls.currentZoomLevel);
			}
			
			JEBuilderMenu.Active.rtsControls.AllowZoom = false;
		}
	}
	
	void OnDisable()
	{
		if (JEBuilderMenu.Active != null)
		{
			JEBuilderMenu.Active.rtsControls.AllowZoom = true;
		}
	}
	
	void Update()
	{
		if (JEBuilderMenu.Active != null)
		{
			JEBuilderMenu.Active.rtsControls.currentZoomLevel = zoomCurve.Evaluate(t);
			if (snapToZoomLevel == true)
			{
				JEBuilderMenu.Active.rtsControls.ForceCameraZoomLevel(JEBuilderMenu.Active.rtsControls.currentZoomLevel);
			}
			
			// Time advances after sampling, so the first frame shows the curve's start value.
			t += Time.deltaTime;
			
			JEBuilderMenu.Active.rtsControls.AllowZoom = false;
			// Disabling here runs OnDisable, which restores player zoom.
			if (disableOnCompleted == true && t > zoomCurve.AnimationCurveTotalTime())
			{
				enabled = false;
			}
		}
	}
}
