using UnityEngine;

/// <summary>
/// A component to easily map an effect as the timeline constructor has no easy way of doing this.
/// </summary>
public class ApplyIndividualEffect : MonoBehaviour {
	/// <summary>
	/// The targets that an effect should be played on.
	/// </summary>
	public enum TargetTypes
	{
		/// <summary>
		/// No effect will be placed on anything.
		/// </summary>
		None = 0,
 		/// <summary>
		/// Effect will be placed on the red squad character.
		/// </summary>
		SquadRED = 1 << 0,
		/// <summary>
		/// Effect will be placed on the green squad character.
		/// </summary>
		SquadGREEN = 1 << 1,
		/// <summary>
		/// Effect will be placed on the blue squad character.
		/// </summary>
		SquadBLUE = 1 << 2,
		/// <summary>
		/// Effect will be placed on the yellow squad character.
		/// </summary>
		SquadYELLOW = 1 << 3,
		/// <summary>
		/// Effect will be placed on the purple squad character.
		/// </summary>
		SquadPURPLE = 1 << 4,
		/// <summary>
		/// Effect will be placed on all squad characters.
		/// </summary>
		SquadALL = SquadRED | SquadGREEN | SquadBLUE | SquadYELLOW | SquadPURPLE,
		/// <summary>
		/// The red enemy.
		/// </summary>
		EnemyRED = 1 << 5,
		/// <summary>
		/// The green enemy.
		/// </summary>
		EnemyGREEN = 1 << 6,
		/// <summary>
		/// The blue enemy.
		/// </summary>
		EnemyBLUE = 1 << 7,
		/// <summary>
		/// The yellow enemy.
		/// </summary>
		EnemyYELLOW = 1 << 8,
		/// <summary>
		/// The purple enemy.
		/// </summary>
		EnemyPURPLE = 1 << 9,
		/// <summary>
		/// The red, green, blue, yellow and purple enemy.
		/// </summary>
		EnemyALL = EnemyRED | EnemyGREEN | EnemyBLUE | EnemyYELLOW | EnemyPURPLE,
		/// <summary>
		/// The squad and enemies.
		/// </summary>
		SquadEnemyALL = SquadALL | EnemyALL
	}
	
	private EquippedSkill skill;
	/// <summary>
	///	The desired targets which the effect should be based on. 
	/// </summary>
	public TargetTypes targetTypes;
	/// <summary>
	/// The particle to place on the character
	/// </summary>
	public GameObject individualEffect;
	
	/// <summary>
	/// Init this instance.
	/// </summary>
    void Start()
    {
    }

	/// <summary>
	/// Sets the colour of the effect - not supported any more.
	/// </summary>
	/// <param name='colourStr'>
	/// If set to string.Empty then the default color at initialisation will be used, for set colours
	/// you can specify the colour by specifiying colors like this: "#RRGGBB/#RRGGBB"
	/// </param>
	public void SetColour(string colourStr)
	{
        // no longer supported
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	void OnEnable()
    {
        // The effect is built every time the object is enabled, so each enable adds another set of
        // effects to the targets.
        this.skill = SquadSkillManager.Instance.TimelineToSkill (this.gameObject);
        if (skill != null) {
            var fx = skill.GetTargetList();

            foreach (var theTarget in fx)
            {
				// One copy per target, parented and zeroed so it sits on the target's pivot. It is
				// added to the skill's effects.
				if (individualEffect != null)
				{
					var obj = GameObject.Instantiate (individualEffect);
					obj.transform.parent = theTarget.transform;
					obj.transform.localPosition = Vector3.zero;
					obj.transform.localRotation = Quaternion.identity;
					skill.AddEffect(obj);
					// Use loop by default
					var tc = obj.GetComponent<ZALVATIA.TimelineController>();
					if(tc != null) {
						// Starts the effect on its "Loop" range.
						tc.PlayRange("Loop",false);
					}
					var colorComp = obj.GetComponentInChildren<MaterialColorTintMessage>();
					// Tints the effect to match the skill's damage element.
					if(colorComp != null && skill != null && skill.def != null) {
						colorComp.SetElement(skill.def.damageElement);
					}
				}
                
				// Check if repeat damage should be attached too
                if(skill.def.repeatDamageCount > 0)
                {
                    var charController = theTarget.GetComponent<CharController>();
                    if(charController != null)
                    {
                        RepeatAttacker.AddRepeatAttacker(charController, skill, skill.def.repeatDamageInterval, skill.def.repeatDamageCount);
                    }
                }
			}
		}
	}
}
