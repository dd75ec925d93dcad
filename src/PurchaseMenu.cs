/*
 * Shows a modal dialog that asks the user to confirm a test purchase. CreatePurchaseMenu makes a
 * hidden GameObject and adds this component, then Init stores the product and listener. The first
 * OnGUI call lays out the rectangles from the screen size. After that the window is drawn each GUI
 * pass until a button is pressed. Each button reports to the listener and then destroys the
 * object.
 */
using System;
using FenleNix;
using FenleNix.Default;
using FenleNix.IAP;
using UnityEngine;
using FenleNix.Default.IAP;

internal class PurchaseMenu : MonoBehaviour {
    /// <summary>
    /// This is the id passed to GUI.ModalWindow; it must not clash with other windows drawn in the
    /// same pass.
    /// </summary>
    private const int WindowId = 142284;
    private const string WindowTitle = "Confirm Test In-App Purchase"; 
    private IProduct _product;
    private IPurchaseMenuListener _listener;
    private bool _closed;
    private bool _inited;
    
    // GUI 
    private Rect _windowRect;
    private Rect _titleRect;
    private Rect _labelRect;
    private Rect _buyRect;
    private Rect _cancelRect;


    public void Start() {
        Log.D("Purchase menu started");
    }

    public void OnGUI() {
        // Layout waits for the first GUI pass because the style getters read GUI.skin there.
        if (!_inited) {
            SetupRectAndStyle();
            _inited = true;
        }

        if (!_closed) {
            GUI.ModalWindow(WindowId, _windowRect, DoWindow, "", GuiHelper.WindowStyle);
        }
    }

    public static void CreatePurchaseMenu(IProduct product, IPurchaseMenuListener listener) {
        var menuObject = new GameObject("FenleNix.PurchaseMenu");
        // The object is hidden from the hierarchy and not saved with the scene, so CloseWindow's
        // Destroy is what removes it.
        menuObject.hideFlags = HideFlags.HideAndDontSave;
        var menu = menuObject.AddComponent<PurchaseMenu>();
        menu.Init(product, listener);
    }

    private void Init(IProduct product, IPurchaseMenuListener listener) {
        _product = product;
        _listener = listener;
    }

    /// <summary>
    /// The 320x200 window is centred on the screen, and every other rect is relative to the window.
    /// Each button is 156 by 48 and sits at y 150; Cancel is at x 2 and Buy at x 162, which leaves
    /// a 4-pixel gap between them.
    /// </summary>
    private void SetupRectAndStyle() {
        _windowRect = new Rect {
            width = 320,
            height = 200,
            center = new Vector2(Screen.width / 2f, Screen.height / 2f)
        };
        _titleRect = new Rect {
            width = _windowRect.width,
            height = _windowRect.height
       };
        _labelRect = new Rect {
            width = _windowRect.width * 0.9f,
            height = _windowRect.height * 0.9f,
            center = new Vector2(_windowRect.width / 2f, _windowRect.height / 2f)
	    };
        _cancelRect = new Rect {
		    width = _windowRect.width / 2f - 4,
		    height = _windowRect.height / 4f - 2,
		    x = 2,
		    y = _windowRect.height * 3f / 4f
       };
        _buyRect = new Rect {
		    width = _windowRect.width / 2f - 4,
		    height = _windowRect.height / 4f - 2,
		    x = _windowRect.width / 2f + 2,
		    y = _windowRect.height * 3f / 4f
        };
    }

    private void DoWindow(int windowId) {
        GUI.Label(_titleRect, WindowTitle, GuiHelper.TitleStyle);

        var labelText = String.Format("Do you want to buy one {0} for {1}?", _product.Title, _product.LocalPrice);
        GUI.Label(_labelRect, labelText, GuiHelper.LabelStyle);

        // Only a pressed button returns true, so the listener gets exactly one of the two calls
        // for that click.
        if (GUI.Button(_cancelRect, "Cancel", GuiHelper.ButtonStyle)) {
            _listener.PurchaseCancelled(_product);
            CloseWindow();
        }

        if (GUI.Button(_buyRect, "Buy", GuiHelper.ButtonStyle)) {
            _listener.PurchaseSucceeded(_product);
            CloseWindow();
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, and _closed stops any further drawing before
    /// then.
    /// </summary>
    private void CloseWindow() {
        _closed = true;
        Destroy(gameObject);
    }
}
