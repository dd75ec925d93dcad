/*
 * Builds the IMGUI styles and background textures used by the test purchase window. Each style is
 * created on first read and kept in a static field for later reads. The window and button styles
 * pull in the white textures, which are loaded synchronously from files inside the project. If a
 * texture fails to load, null is returned and not stored, so the next read tries to load it again.
 */
using UnityEngine;

namespace FenleNix.Default {
    internal static class GuiHelper {
        private const string BackTexPath = "Assets/FenleNix/Editor/Resources/white.png";
        private const string BackInvertedTexPath = "Assets/FenleNix/Editor/Resources/white_inverted.png";

        private static GUIStyle _windowStyle;
        private static GUIStyle _titleStyle;
        private static GUIStyle _labelStyle;
        private static GUIStyle _buttonStyle;
        private static GUIStyle _textFieldStyle;
        private static Texture2D _backTexture;
        private static Texture2D _backInvertedTexture;

        /// <summary>
        /// The first read copies from GUI.skin, so it should happen inside an OnGUI call, as
        /// PurchaseMenu does.
        /// </summary>
        public static GUIStyle WindowStyle {
            get { return _windowStyle ?? (_windowStyle = CreateWindowStyle()); }
        }

        public static GUIStyle TitleStyle {
            get { return _titleStyle ?? (_titleStyle = CreateTitleStyle()); }
        }

        public static GUIStyle LabelStyle {
            get { return _labelStyle ?? (_labelStyle = CreateLabelStyle()); }
        }

        public static GUIStyle ButtonStyle {
            get { return _buttonStyle ?? (_buttonStyle = CreateButtonStyle()); }
        }

        public static GUIStyle TextFieldStyle {
            get { return _textFieldStyle ?? (_textFieldStyle = CreateTextFieldStyle()); }
        }

        /// <summary>
        /// A failed load leaves the field null, so every later read repeats the blocking load.
        /// </summary>
        public static Texture2D Back {
            get { return _backTexture ?? (_backTexture = LoadTexture(BackTexPath)); }
        }

        public static Texture2D BackInverted {
            get { return _backInvertedTexture ?? (_backInvertedTexture = LoadTexture(BackInvertedTexPath)); }
        }

        /// <summary>
        /// Reading Back here loads the white texture the first time any window style is built.
        /// </summary>
        private static GUIStyle CreateWindowStyle() {
            var style = new GUIStyle(GUI.skin.box);
            style.fontStyle = FontStyle.Bold;
            style.fontSize = 20;
            style.normal.background = Back;
            return style;
        }

        private static GUIStyle CreateTitleStyle() {
            var style = new GUIStyle(GUI.skin.label);
            style.fontStyle = FontStyle.Bold;
            style.alignment = TextAnchor.UpperCenter;
            style.fontSize = 20;
            style.normal.textColor = Color.black;
            return style;
        }

        private static GUIStyle CreateLabelStyle() {
            var style = new GUIStyle(GUI.skin.label);
            style.fontStyle = FontStyle.Bold;
            style.alignment = TextAnchor.MiddleCenter;
            style.fontSize = 15;
            style.normal.textColor = Color.black;
            return style;
        }

        private static GUIStyle CreateTextFieldStyle() {
            var style = new GUIStyle(GUI.skin.textField);
            style.fontStyle = FontStyle.Bold;
            style.alignment = TextAnchor.MiddleLeft;
            style.fontSize = 15;
            style.normal.textColor = Color.black;
            return style;
        }

        /// <summary>
        /// The button shows the inverted texture while pressed and the plain one at rest and on
        /// hover, with blue text in both of those states.
        /// </summary>
        private static GUIStyle CreateButtonStyle() {
            var style = new GUIStyle(GUI.skin.button);
            style.fontSize = 30;
            style.normal.background = Back;
            style.normal.textColor = Color.black;
            style.active.background = BackInverted;
            style.active.textColor = Color.blue;
            style.hover.background = Back;
            style.hover.textColor = Color.blue;
            return style;
        }

        /// <summary>
        /// The project-relative path becomes an absolute file URL. The loop then waits on isDone,
        /// sleeping a full second between checks, so the calling thread is blocked for at least one
        /// second unless the load is already done.
        /// </summary>
        private static Texture2D LoadTexture(string path) {
            var www = new WWW("file://" + System.IO.Path.GetFullPath(path));
            while (!www.isDone) {
                System.Threading.Thread.Sleep(1000);
            }
            if (www.error != null) {
                Log.E("Can't download texture: " + www.error);
                return null;
            }
            // The texture is returned non-readable, so scripts can't read its pixels back.
            return www.textureNonReadable;
        }
    }
}
