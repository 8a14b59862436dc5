/*
 * Shows the frame rate on a label, refreshed every updateInterval seconds and coloured by
 * threshold. When a GridManager singleton exists, it also copies that manager's average search
 * time to a second label.
 */
using UnityEngine;

public class JEFPSCounter : MonoBehaviour
{
	public float updateInterval = 0.5f;
	public UILabel displayText;
	public UILabel averageSearchTime;
	public UILabel memoryUsed;
	private float accum;
	private int frames;
	private float timeleft;
	private int count;

	private void Start()
	{
		this.timeleft = this.updateInterval;
	}

	/// <summary>
	/// Averages 1/unscaledDeltaTime over each interval: frames per second, also while paused.
	/// </summary>
	private void Update()
	{
		this.timeleft -= Time.unscaledDeltaTime;
		this.accum += 1f / Time.unscaledDeltaTime;
		this.frames++;
		if (this.timeleft <= 0f)
		{
			float fps = this.accum / this.frames;
			this.displayText.text = string.Format("{0:F2}", fps);
			if (GridManager.Singleton != null)
			{
				this.averageSearchTime.text = GridManager.Singleton.averageSearchTime.ToString();
			}
			// Bands work like this: below 10 is red, 10 up to just under 30 is yellow, and 30 or
			// more is green. For example, an average of 25 is yellow, exactly 10 is yellow and
			// exactly 30 is green.
			if (fps < 10f)
			{
				this.displayText.color = Color.red;
			}
			else
			{
				if (fps < 30f)
				{
					this.displayText.color = Color.yellow;
				}
				else
				{
					this.displayText.color = Color.green;
				}
			}
			// The reset starts a fresh window from zero. Any time by which timeleft overshot below
			// zero is dropped, not carried into the next window.
			this.timeleft = this.updateInterval;
			this.accum = 0f;
			this.frames = 0;
		}
	}
}
