using UnityEngine;

/// <summary>
/// An action scene that completes after a number of its enemies have been killed; until then
/// each kill re-enables its spawners so that they spawn again. In PvP the number is the size of
/// the opponent's deck named by pvpDeckName.
/// </summary>
public class ActionSceneCounter : ActionScene
{
	public int numCompletionsRequired = 1;

	private int numCompletions = 0;

	public override void EnableScene()
	{
		numCompletions = 0;
		ResetActionSceneCompleteStatus();
		SetChildElementsEnabled(true);
		base.EnableScene();
	}

	/// <summary>
	/// One of the scene's enemies has died.
	/// </summary>
	public void OnEnemyKilled()
	{
		if (Complete)
		{
			return;
		}

		numCompletions++;
		if (numCompletions >= numCompletionsRequired)
		{
			SetChildElementsEnabled(false);
			OnComplete();
		}
		else
		{
			SetChildElementsEnabled(true);
		}
	}

	private void SetChildElementsEnabled(bool enable)
	{
		foreach (ActionElement element in childElements)
		{
			if (element != null && !(element is ActionScene))
			{
				element.ElementEnabled = enable;
			}
		}
	}
}
