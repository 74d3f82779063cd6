// Stand-in for Unity's UI components (UnityEngine.UI): Text, Image and Button keep the values the
// scripts set; the host prints them.
namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; } = string.Empty;
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; } = 14;
	}

	public class Image : Behaviour
	{
		float fill = 1;

		public Sprite sprite { get; set; }

		public float fillAmount {
			get => fill;
			set => fill = value < 0 ? 0 : value > 1 ? 1 : value;
		}
	}

	public class Button : Behaviour
	{
	}
}

namespace UnityEngine.SceneManagement
{
	/// <summary>Stand-in for Unity's SceneManager: the scripts only name its namespace.</summary>
	public class SceneManager
	{
	}
}
