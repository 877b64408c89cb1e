using UnityEngine;

/// <summary>
/// The daily "make it rain" bonus game: for the day's number of seconds each swipe across the
/// screen banks cash, worth more as the streak multiplier grows, and may turn up a special
/// reward; when time runs out the result is sent through DailyLoginManager.
/// </summary>
public sealed class CashSwipe : MonoSingletonAuto<CashSwipe>
{
	private const float minSwipePixels = 40f;
	private const float multiplierStep = 0.1f;

	private MakeItRainData data;
	private bool running;
	private float timeLeft;
	private float multiplier;
	private int cash;
	private int special;
	private bool swiping;
	private Vector3 swipeStart;

	public void Initialise(MakeItRainData rainData)
	{
		data = rainData;
		running = data != null && data.seconds > 0;
		timeLeft = data != null ? data.seconds : 0f;
		multiplier = 1f;
		cash = 0;
		special = 0;
		swiping = false;
	}

	private void Update()
	{
		if (!running)
		{
			return;
		}

		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0f)
		{
			Finish();
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			swiping = true;
			swipeStart = Input.mousePosition;
		}
		else if (swiping && !Input.GetMouseButton(0))
		{
			swiping = false;
			if ((Input.mousePosition - swipeStart).magnitude >= minSwipePixels)
			{
				OnSwipe();
			}
		}
	}

	/// <summary>
	/// One note flicked away: cash at the current multiplier (up to the cap), a roll for the
	/// special reward, and a bigger multiplier for the next one.
	/// </summary>
	private void OnSwipe()
	{
		int value = Mathf.FloorToInt(data.cashValue * multiplier);
		cash = data.cashCap > 0 ? Mathf.Min(cash + value, data.cashCap) : cash + value;

		if (special < data.specialCap && Random.Range(0f, 1f) < data.specialChance)
		{
			special++;
		}

		if (data.maxMultiplier > 0f)
		{
			multiplier = Mathf.Min(multiplier + multiplierStep, data.maxMultiplier);
		}
	}

	private void Finish()
	{
		running = false;
		MonoSingletonAuto<DailyLoginManager>.Instance.RequestEndMakeItRain(data.day, cash, special, delegate(bool error)
		{
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
			}
		});
	}
}
