using System.Text;
using UnityEngine;

/// <summary>
/// In-game debug menu. This build opens no debug menu; the class keeps the shared logging helpers
/// the game uses for coloured console messages.
/// </summary>
public class GUIDebugMenuManager : MonoBehaviour
{
	bool _isMenuOpen;

	public bool IsMenuOpen()
	{
		return _isMenuOpen;
	}

	/// <summary>
	/// Logs the message wrapped in a rich-text colour tag, e.g. LogColor("green", "Saved").
	/// </summary>
	public static void LogColor(string color, string message)
	{
		Debug.Log("<color=" + color + ">" + message + "</color>");
	}

	/// <summary>
	/// An empty builder for composing a log message. Each call gets its own builder, since callers
	/// may log (or build another message) while still holding one.
	/// </summary>
	public static StringBuilder GetStringBuilder()
	{
		return new StringBuilder();
	}
}
