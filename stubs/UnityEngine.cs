// Stand-in for the engine's UnityEngine.dll, which can't be had here: a plain replacement with
// only the members that FenleNix calls, so that its code runs in a console host. It draws nothing:
// the GUI prints the labels and button captions it is asked to draw, and a host presses a button
// through GUI.PressedButton, a member of the stand-in's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public enum HideFlags {
		None,
		HideAndDontSave
	}

	public class Object {
		// The live components, in the order they were added, for FindObjectsOfType.
		private static readonly List<Component> LiveComponents = new List<Component>();

		public HideFlags hideFlags { get; set; }

		public static void Destroy(Object obj) {
			lock (LiveComponents) {
				LiveComponents.RemoveAll(c => c == obj || c.gameObject == obj);
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			lock (LiveComponents) {
				return LiveComponents.OfType<T>().ToArray();
			}
		}

		internal static void AddLive(Component component) {
			lock (LiveComponents) {
				LiveComponents.Add(component);
			}
		}
	}

	public class GameObject : Object {
		public GameObject(string name) {
		}

		public T AddComponent<T>() where T : Component, new() {
			var component = new T { gameObject = this };
			AddLive(component);
			return component;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
	}

	public class MonoBehaviour : Component {
	}

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Rect {
		public float x;
		public float y;
		public float width;
		public float height;

		public Vector2 center {
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set {
				x = value.x - width / 2f;
				y = value.y - height / 2f;
			}
		}
	}

	public static class Screen {
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color blue { get { return new Color(0, 0, 1, 1); } }
	}

	public enum FontStyle {
		Normal,
		Bold
	}

	public enum TextAnchor {
		UpperCenter,
		MiddleLeft,
		MiddleCenter
	}

	public class GUIStyleState {
		public Texture2D background { get; set; }
		public Color textColor { get; set; }
	}

	public class GUIStyle {
		public GUIStyle() {
		}

		public GUIStyle(GUIStyle other) {
			fontStyle = other.fontStyle;
			fontSize = other.fontSize;
			alignment = other.alignment;
			normal = Copy(other.normal);
			active = Copy(other.active);
			hover = Copy(other.hover);
		}

		public FontStyle fontStyle { get; set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();

		private static GUIStyleState Copy(GUIStyleState state) {
			return new GUIStyleState { background = state.background, textColor = state.textColor };
		}
	}

	public class GUISkin {
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle textField { get; set; } = new GUIStyle();
	}

	public static class GUI {
		public delegate void WindowFunction(int id);

		public static GUISkin skin { get; set; } = new GUISkin();

		/// <summary>
		/// The stand-in's own: the caption of the button that the user pressed. The next
		/// GUI.Button drawn with that caption returns true, once.
		/// </summary>
		public static string PressedButton { get; set; }

		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) {
			func(id);
			return clientRect;
		}

		public static void Label(Rect position, string text, GUIStyle style) {
			Console.WriteLine(text);
		}

		public static bool Button(Rect position, string text, GUIStyle style) {
			Console.WriteLine("[ " + text + " ]");
			if (PressedButton != text) return false;
			PressedButton = null;
			return true;
		}
	}

	/// <summary>
	/// Keeps the bytes it was loaded from; nothing is decoded.
	/// </summary>
	public class Texture2D : Object {
		public Texture2D(byte[] loadedBytes) {
			LoadedBytes = loadedBytes;
		}

		// The stand-in's own.
		public byte[] LoadedBytes { get; private set; }
	}

	/// <summary>
	/// Keeps the bytes it was loaded from; nothing is decoded.
	/// </summary>
	public class AssetBundle : Object {
		public AssetBundle(byte[] loadedBytes) {
			LoadedBytes = loadedBytes;
		}

		// The stand-in's own.
		public byte[] LoadedBytes { get; private set; }
	}

	/// <summary>
	/// Loads file:// urls only, at once: isDone is true as soon as it is made.
	/// </summary>
	public class WWW {
		private const string FileScheme = "file://";
		private readonly byte[] _bytes;

		public WWW(string url) {
			try {
				if (!url.StartsWith(FileScheme, StringComparison.Ordinal)) {
					throw new NotSupportedException("the stand-in loads file:// urls only: " + url);
				}
				_bytes = File.ReadAllBytes(url.Substring(FileScheme.Length));
			} catch (Exception ex) {
				error = ex.Message;
			}
			isDone = true;
		}

		public bool isDone { get; private set; }
		public string error { get; private set; }

		public Texture2D texture { get { return _bytes == null ? null : new Texture2D(_bytes); } }
		public Texture2D textureNonReadable { get { return texture; } }
		public AssetBundle assetBundle { get { return _bytes == null ? null : new AssetBundle(_bytes); } }
	}

	public static class Random {
		public static float value { get { return System.Random.Shared.NextSingle(); } }
	}

	public static class Application {
		public static void OpenURL(string url) {
			Console.WriteLine("Application.OpenURL: " + url);
		}
	}
}
