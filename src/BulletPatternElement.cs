/*
 * Serializable integer settings for one element of a bullet pattern. Its constructor copies an Id
 * plus optional values, several of which default to -1 or 1. A parameterless constructor lets
 * serializers build an instance and fill the public fields directly.
 */
using System;

[Serializable]
public class BulletPatternElement
{
    /// <summary>
    /// Only the Id is required. Each other parameter has a default and is copied unchanged into the
    /// field of the same name.
    /// </summary>
    public BulletPatternElement(int _Id, int _count = 1, int _angle = 0, int _angleInc = 0, int _angleIncRand = 0, int _offset = 0, int _offsetInc = 0, int _rofDelay = -1, int _pause = 0, int _stopAudio = -1, int _killWeapon = -1, int _iterations = 1, int _synch = -1, int _playAudio = 1, int _pauseInitial = -1)
    {
        this.Id = _Id;
		this.count = _count;
		this.angle = _angle;
		this.angleInc = _angleInc;
		this.angleIncRand = _angleIncRand;
		this.offset = _offset;
		this.offsetInc = _offsetInc;
		this.rofDelay = _rofDelay;

		this.pause = _pause;
		this.stopAudio = _stopAudio;
		this.killWeapon = _killWeapon;
		this.iterations = _iterations;
		this.synch= _synch;

		this.playAudio = _playAudio;

		this.pauseInitial = _pauseInitial;
	}

	/// <summary>
	/// Leaves fields at their initialisers, for use by serializers.
	/// </summary>
	public BulletPatternElement() {}
	public int Id;
	public int count = 1;
	public int angle;
	public int angleInc;
	public int angleIncRand;
	public int offset;
	public int offsetInc;
	public int rofDelay = -1;
	public int pause;
	public int stopAudio = -1;
	public int killWeapon = -1;
	public int iterations = 1;
	public int synch;
	public int playAudio = 1;
	public int pauseInitial = -1;
}
