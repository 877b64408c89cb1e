/*
 * Shows or hides its own GameObject as cover points start and end, reacting only to the cover
 * point names in displayOnActiveCoverPoint. Start subscribes three delegates to EventManager by
 * event name. OnDestroy removes those same delegates, so they are kept in fields. Both start
 * events go to OnNewCoverPoint, which activates the object when the name is listed.
 */
using System;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public sealed class CoverPointDisplay : MonoBehaviour
{
	private EventSet.EventDelegate onNewCoverPointCameraDelegate;
	private EventSet.EventDelegate onNewCoverPointDelegate;
	private EventSet.EventDelegate onEndCoverPointDelegate;
	public List<string> displayOnActiveCoverPoint = new List<string>();

	public void Start()
	{
		onNewCoverPointCameraDelegate = delegate(MonoBehaviour obj, EventArgs args)
		{
			OnNewCoverPoint(args as CoverPointEventArgs);
		};
		EventManager.AddListener("OnNewCoverPointCamera", onNewCoverPointCameraDelegate);
		onNewCoverPointDelegate = delegate(MonoBehaviour obj, EventArgs args)
		{
			OnNewCoverPoint(args as CoverPointEventArgs);
		};
		EventManager.AddListener("OnNewCoverPoint", onNewCoverPointDelegate);
		onEndCoverPointDelegate = delegate(MonoBehaviour obj, EventArgs args)
		{
			OnEndCoverPoint(args as CoverPointEventArgs);
		};
		EventManager.AddListener("OnEndCoverPoint", onEndCoverPointDelegate);
		// Deactivating the object hides the display until a listed cover point starts. The
		// listeners stay registered because OnDestroy removes them, and OnDisable does not.
		base.gameObject.SetActive(false);
	}

	public void OnDestroy()
	{
		EventManager.RemoveListener("OnNewCoverPointCamera", onNewCoverPointCameraDelegate);
		EventManager.RemoveListener("OnNewCoverPoint", onNewCoverPointDelegate);
		EventManager.RemoveListener("OnEndCoverPoint", onEndCoverPointDelegate);
	}

	private void OnNewCoverPoint(CoverPointEventArgs args)
	{
		if (displayOnActiveCoverPoint.Contains(args.coverPointIn.name))
		{
			base.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Hides when a listed cover point ends, unless the point that has already started after it is
	/// listed too.
	/// </summary>
	private void OnEndCoverPoint(CoverPointEventArgs args)
	{
		CoverPoint active = MissionManager.ActiveCoverPoint;
		// The check against args.coverPointIn stops the ending point from counting as its own
		// successor while it is still reported as active.
		bool nextIsListed = active != null && active != args.coverPointIn && displayOnActiveCoverPoint.Contains(active.name);
		if (displayOnActiveCoverPoint.Contains(args.coverPointIn.name) && !nextIsListed)
		{
			base.gameObject.SetActive(false);
		}
	}
}
