/*
 * Logic mode that holds references to the owning brain, action, animator and enemy controller.
 */
using UnityEngine;

public class AIActionLogicMode : LogicMode
{
	public AIBrain ownerBrain;

	public AIAction ownerAction;

	public Animator ownerAnim;

	public EnemyBaseController ownerEnemyController;
}
