using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pier of an island that a squad can land at: its id, the number shown for it, the hero level
/// that unlocks it, and the feedback when it is picked (its jetty flashes, the pier pulses).
/// </summary>
public sealed class UIIndexer : UISelectable
{
	public int pierID;
	public int pierNumberUI;
	[SerializeField] int unlocksAtLevel;
	[SerializeField] Color flashColour = new Color(1f, 1f, 0.5f, 1f);
	/// <summary>Flashes per second.</summary>
	[SerializeField] float flashRate = 2f;
	[SerializeField] float pulseDuration = 0.3f;
	[SerializeField] float pulseScale = 1.2f;

	bool flashing;
	float flashTimer;
	Dictionary<Renderer, Color> originalColours = new Dictionary<Renderer, Color>();
	float pulseTimer = -1f;
	Vector3 restScale;

	/// <summary>
	/// The renderers of the jetty, inactive ones included.
	/// </summary>
	public List<Renderer> JettyRenderers()
	{
		return new List<Renderer>(GetComponentsInChildren<Renderer>(true));
	}

	public int UnlocksAtLevel()
	{
		return unlocksAtLevel;
	}

	/// <summary>
	/// Starts or stops the jetty's flashing; stopping gives the renderers their colours back.
	/// </summary>
	public void Flash(bool on)
	{
		if (on && !flashing)
		{
			originalColours.Clear();
			foreach (Renderer r in JettyRenderers())
			{
				if (r.material != null)
				{
					originalColours[r] = r.material.color;
				}
			}
			flashTimer = 0f;
		}
		else if (!on && flashing)
		{
			foreach (KeyValuePair<Renderer, Color> pair in originalColours)
			{
				if (pair.Key != null && pair.Key.material != null)
				{
					pair.Key.material.color = pair.Value;
				}
			}
			originalColours.Clear();
		}
		flashing = on;
	}

	/// <summary>
	/// Grows the pier and shrinks it back once.
	/// </summary>
	public void Pulse()
	{
		if (pulseTimer < 0f)
		{
			restScale = transform.localScale;
		}
		pulseTimer = 0f;
	}

	void Update()
	{
		if (flashing)
		{
			flashTimer += Time.deltaTime;
			float t = 0.5f - 0.5f * Mathf.Cos(flashTimer * flashRate * 2f * Mathf.PI);
			foreach (KeyValuePair<Renderer, Color> pair in originalColours)
			{
				if (pair.Key != null && pair.Key.material != null)
				{
					pair.Key.material.color = Color.Lerp(pair.Value, flashColour, t);
				}
			}
		}
		if (pulseTimer >= 0f)
		{
			pulseTimer += Time.deltaTime;
			if (pulseTimer >= pulseDuration)
			{
				transform.localScale = restScale;
				pulseTimer = -1f;
			}
			else
			{
				float s = Mathf.Lerp(1f, pulseScale, Mathf.Sin(pulseTimer / pulseDuration * Mathf.PI));
				transform.localScale = restScale * s;
			}
		}
	}
}
