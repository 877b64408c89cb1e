// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): the on-screen keyboard of a phone.
// Open shows one; the host types into the open keyboard and closes it as a user would:
// TouchScreenKeyboard.TypeText(text), Submit() or Cancel().
namespace UnityEngine
{
	public sealed class TouchScreenKeyboard
	{
		// The keyboard on screen, if any.
		static TouchScreenKeyboard shown;

		bool isActive;

		public string text { get; set; }
		public bool done { get; private set; }
		public bool wasCanceled { get; private set; }

		TouchScreenKeyboard(string text)
		{
			this.text = text ?? string.Empty;
		}

		public bool active {
			get { return isActive; }
			set {
				isActive = value;
				if (value) {
					shown = this;
				} else if (shown == this) {
					shown = null;
				}
			}
		}

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			TouchScreenKeyboard keyboard = new TouchScreenKeyboard(text);
			keyboard.active = true;
			return keyboard;
		}

		// Host calls: a user typing on the shown keyboard. Each returns false when none is shown.

		// Replaces the keyboard's text, as the user's edits do.
		public static bool TypeText(string text)
		{
			if (shown == null) {
				return false;
			}
			shown.text = text ?? string.Empty;
			return true;
		}

		public static bool Submit()
		{
			return Close(false);
		}

		public static bool Cancel()
		{
			return Close(true);
		}

		static bool Close(bool canceled)
		{
			TouchScreenKeyboard keyboard = shown;
			if (keyboard == null) {
				return false;
			}
			keyboard.done = !canceled;
			keyboard.wasCanceled = canceled;
			keyboard.active = false;
			return true;
		}

		internal static void Reset()
		{
			shown = null;
		}
	}

	public enum TouchScreenKeyboardType
	{
		Default
	}
}
