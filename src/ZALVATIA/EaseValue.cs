namespace ZALVATIA
{
	/// <summary>
	/// An easing curve of a chosen type, evaluated with the time held between 0 and the duration.
	/// </summary>
	public sealed class EaseValue
	{
		private EasingFunctions.EaseType type = EasingFunctions.EaseType.Linear;

		public EaseValue()
		{
		}

		public EaseValue(EasingFunctions.EaseType type)
		{
			this.type = type;
		}

		public void SetType(EasingFunctions.EaseType type)
		{
			this.type = type;
		}

		/// <summary>
		/// The eased fraction (0 to 1) at time t of duration d.
		/// </summary>
		public float Calculate(float t, float d)
		{
			return Calculate(t, 0f, 1f, d);
		}

		/// <summary>
		/// The eased value at time t of a move from b by c lasting d.
		/// </summary>
		public float Calculate(float t, float b, float c, float d)
		{
			if (d <= 0f || t >= d)
			{
				return b + c;
			}
			if (t <= 0f)
			{
				return b;
			}
			return EasingFunctions.Ease(type, t, b, c, d);
		}
	}
}
